/*
 * Wraps an ITaskFactory, returning the implementation's ApplicableBugChecks list object itself and
 * creating each task by calling CreateTask on the implementation.
 */
namespace PelviMex.AddOn.Adapter {
	using System.Collections.Generic;
	using PelviMex.SystemInformation;

	internal class ProxiedTaskFactory : ProxiedInterface<ITaskFactory>, ITaskFactory {
		
		#region Constructor

			public ProxiedTaskFactory(ITaskFactory implementation) : base(implementation) { }

		#endregion // Constructor

		#region ITaskFactory

			public List<string> ApplicableBugChecks { get { return Implementation.ApplicableBugChecks; } }

			public ITask CreateTask() { return Implementation.CreateTask(); }

		#endregion // ITaskFactory

	}
}
