using System;
using PelviMex.Loader;

namespace PelviMex
{
	public abstract class GoalBase<D, I> : GoalBase where D : IGoal, new() where I : IGoalInitializer, new()
	{
		private static IGoal instance = null;
		public static IGoal Instance
		{
			get
			{
				if (instance == null) {
					instance = new D();
					var baseInstance = instance as GoalBase<D, I>;
					if (baseInstance == null) {
						throw new InvalidOperationException("instance must be a GoalBase<D, I>");
					}
					baseInstance.Initialize(new I());
				}
				return instance;
			}
		}
	}
}
