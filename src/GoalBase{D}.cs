/*
 * Holds one instance per goal type D, created only by InitializeInstance with the caller's
 * initializer. Instance stays null until then, and a second InitializeInstance call throws.
 */
using System;
namespace PelviMex
{
	public abstract class GoalBase<D> : GoalBase where D : IGoal, new()
	{
		private static IGoal instance = null;
		public static IGoal Instance
		{
			get
			{
				return instance;
			}
		}
		public static IGoal InitializeInstance(IGoalInitializer initializer)
		{
			if (instance != null) {
				throw new InvalidOperationException("A goal should only have its instance set one time.");
			}
			instance = new D();
			var baseInstance = instance as GoalBase<D>;
			if (baseInstance == null) {
				throw new InvalidOperationException("instance must be a GoalBase<D>");
			}
			baseInstance.Initialize(initializer);
			return instance;
		}
	}
}
