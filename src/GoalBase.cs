/*
 * Tracks whether one milestone has been reached and notifies subscribers once it is. Initialize,
 * called right after construction by the generic Instance helpers, either marks the goal complete
 * at once or subscribes OnComplete to the initializer. OnComplete sets the flag under the object's
 * lock and invokes the collected handlers outside it. The subscription methods take the same lock,
 * so a handler is either queued before completion or told the goal is already complete.
 */
using System;
using PelviMex.Loader;

namespace PelviMex
{
	public abstract class GoalBase : IGoal, ITypeIsIdentity
	{
		private IGoalInitializer initializer;
		private bool isComplete;
		private bool isAbandoned;

		static GoalBase() {
			ForceLoadAddons = Core.Instance.Configuration.GetSetting("force.load.addons").ToLowerInvariant() == "true";
		}

		private static bool ForceLoadAddons { get; set; }

		protected void Initialize(IGoalInitializer goalInitializer)
		{
			this.initializer = goalInitializer;
			// This reads as (CanBeForced && ForceLoadAddons) || IsAlreadyCompleted. With the
			// "force.load.addons" setting true, every goal whose constructor leaves CanBeForced
			// set counts as complete without waiting.
			if (CanBeForced && ForceLoadAddons ||  initializer.IsAlreadyCompleted) {
				isComplete = true;
			} else {
				initializer.Subscribe(OnComplete);
				// Completion between the check above and the subscription fired no event.
				if (initializer.IsAlreadyCompleted) OnComplete();
			}
		}
		bool IGoal.IsComplete {
			get { return isComplete;
			}
		}

		public virtual bool KeepAlive { get { return false; }}
		bool IGoal.IsAbandoned {
			get { return isAbandoned;
			}
		}

		public event GoalEventHandler Completed = (goal) => {};
		public event GoalEventHandler Abandoned = (goal) => {};

		protected bool CanBeForced = true;

		bool IGoal.IfNotCompleteSubscribe(GoalEventHandler completed, GoalEventHandler ignored)
		{
			return ((IGoal) this).IfNotCompleteSubscribe(completed);
		}
		/// <summary>
		/// Returns true when the goal is already complete, meaning the handler was not added and
		/// the caller must act itself.
		/// </summary>
		bool IGoal.IfNotCompleteSubscribe(GoalEventHandler completed)
		{
			lock (this) {
				if (!isComplete) {
					Completed += completed;
				}
				return isComplete;
			}
		}
		/// <summary>
		/// This has the opposite sense: it returns true only when the handlers were added.
		/// </summary>
		bool IGoal.IfNotCompleteAndNotAbandonedSubscribe(GoalEventHandler completed, GoalEventHandler abandoned)
		{
			lock (this) {
				if (isComplete || isAbandoned) {
					return false;
				} else {
					Completed += completed;
					Abandoned += abandoned;
					return true;
				}
			}
		}

		protected void OnComplete()
		{
			GoalEventHandler toInvoke = null;
			lock (this) {
				isComplete = true;
            
				//Clear the delegates for this goal so it can be garbage collected.  
				if (Completed != null) {
					toInvoke = Completed;
					if (!KeepAlive) {
						Completed = null;
					}
				}
			}
			//Invoke outside of the lock in case the delegate is long running or abandons this thread.
			if (toInvoke != null) {
				toInvoke(this);
			}
		}
	}
}
