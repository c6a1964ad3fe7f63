/*
 * Stores goals by process-unique id. A goal without its own id is keyed by its type's full name,
 * and a repeated id replaces the earlier goal.
 */
using System.Collections.Generic;

namespace PelviMex
{
	internal sealed class Goals : IGoals
	{
		readonly Dictionary<string, IGoal> goals = new Dictionary<string, IGoal>();
		
		IGoal IGoals.FindById(IProcessUniqueIdentification id)
		{
			IGoal goal = null;
			goals.TryGetValue(id.Id, out goal);
			return goal;
		}

		void IGoals.Add(IGoal goal)
		{
			var id = MissingInterfaceHandler2.GetProcessUniqueId((ITypeIsIdentity)goal);
			goals[id] = goal;
		}
	}
}
