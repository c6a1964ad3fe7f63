using meldanix.controllers;
using meldanix.helpers.externalinterfaces;
using meldanix.models.sysinfo;
using System.Diagnostics.CodeAnalysis;
using System;

namespace PelviMex.Goal
{
	/// <summary>
	/// Completes when system information has been enumerated and pre-enumerated. 
	/// This goal is reached after IAddOn#OnPreEnumerationCompleted and
	/// IAddon#OnSystemInformationGathered are called. 
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary>
	public class SystemInformationGatheredInitializer : IGoalInitializer 
	{
		/// <summary>
		/// Each initializer pairs an event subscription with an IsAlreadyCompleted check. Callers
		/// must check IsAlreadyCompleted too, because an event that has already fired will not fire
		/// again for a late subscriber.
		/// </summary>
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			// Fires on every enumeration finish, but completes only when the state is Success, as
			// IsAlreadyCompleted does.
			MainController.Instance.EnumerationManager.OnEnumerationFinished += delegate (object sender, EnumerationFinishedEventArgs e) {if (IsAlreadyCompleted) onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				// Checks only the full machine enumeration, even though the goal's summary also
				// names pre-enumeration.
				return MainController.Instance.EnumerationManager.MachineEnumeratedState == EnumerationState.Success;
			}
		}
	}

	/// <summary>
	/// Completes when PelviMex has been initialized.
	/// This goal is reached immediately after IAddon#OnAfterLoaded is called.
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary>
	public class ApplicationInitializedInitializer : IGoalInitializer 
	{
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			// The subscription cannot be removed, so onComplete stays referenced for as long as
			// the controller lives.
			MainController.Instance.InitializationManager.OnApplicationInitialized += delegate (object sender, EventArgs e) {onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				return MainController.Instance.InitializationManager.HasApplicationInitialized;
			}
		}
	}

	/// <summary>
	/// Completes when PelviMex program exit has been initiated. 
	/// This goal is reached immediately after MELDANIX calls IAddon#OnBeforePelviMexQuit. 
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary>
	public class ApplicationExitInitiatedInitializer : IGoalInitializer 
	{
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			// Unlike the others, this event carries no sender or event-args parameters.
			MainController.Instance.InitiatedExit += delegate () {onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				return MainController.Instance.ExitInitiated;
			}
		}
	}

	/// <summary>
	/// Completes when PelviMex's GUI has been initialized. 
	/// This goal is reached after IAddon#OnGuiInitialized is called. 
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary>
	public class GUIInitializedInitializer : IGoalInitializer 
	{
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			MainController.Instance.InitializationManager.OnGUIInitialized += delegate (object sender, EventArgs e) {onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				return MainController.Instance.InitializationManager.HasGUIInitialized;
			}
		}
	}

	/// <summary>
	/// Completes when PelviMex's GUI has been rendered. 
	/// This goal is reached immediately after IAddOn#OnFirstGUIFrameRendered is called. 
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary>
	public class GUIFrameRenderedAMomentAgoInitializer : IGoalInitializer 
	{
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			// This event and its flag mark the moment just after the first frame was rendered, not
			// the render itself.
			MainController.Instance.InitializationManager.OnGUIFrameRenderedAMomentAgo += delegate (object sender, EventArgs e) {onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				return MainController.Instance.InitializationManager.HasGUIFrameRenderedAMomentAgo;
			}
		}
	}

	/// <summary>
	/// Completes when PelviMex's GUI is displayed. 
	/// This goal is reached after IAddon#OnGUIDisplay is called. 
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary>
	public class GUIDisplayedInitializer : IGoalInitializer 
	{
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			MainController.Instance.InitializationManager.OnGUIDisplayed += delegate (object sender, EventArgs e) {onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				return MainController.Instance.InitializationManager.HasGUIDisplayed;
			}
		}
	}

	/// <summary>
	/// Completes when pre-enumeration has completed. 
	/// This goal is reached after IAddon#OnPreEnumerationCompleted is called.
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary> 
	public class PreEnumerationCompletedInitializer : IGoalInitializer 
	{
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			// Pre-enumeration comes before the full enumeration that
			// SystemInformationGatheredInitializer waits for.
			MainController.Instance.EnumerationManager.OnPreEnumerationFinished += delegate (object sender, EventArgs e) {onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				return MainController.Instance.EnumerationManager.HasPreEnumerationFinished;
			}
		}
	}

	/// <summary>
	/// Completes when the realtime monitors have been started.
	/// This goal is reached after IAddOn#OnRealTimeStarted is called.
	/// <p/>
	/// This may be accomplished by declaring this goal in the caller's Requires and Runs attributes, 
	/// or by waiting on this goal programatically (in which case this goal's dependencies must first be declared).
	/// </summary> 
	public class SystemInformationRealTimeStartedInitializer : IGoalInitializer 
	{
		public void Subscribe (OnCompleteEventHandler onComplete)
		{
			// Tracks when the realtime monitors start; that can happen separately from enumeration
			// finishing.
			MainController.Instance.EnumerationManager.OnRealTimeStarted += delegate (object sender, EventArgs e) {onComplete();};
		}

		public bool IsAlreadyCompleted 
		{
			get
			{
				return MainController.Instance.EnumerationManager.HasRealTimeStarted;
			}
		}
	}
}
