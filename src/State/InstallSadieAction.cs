using PelviMex.Actions;
using System;

namespace PelviMex.State {
    /// <summary>
    /// Action to launch the SupportAssist agent installer
    /// </summary>
    public class InstallSadieAction : IAction {
        private static readonly ILog Log = Core.Instance.GetLogger(typeof(InstallSadieAction));

        /// <summary>
        /// Written as "True" when an install starts, so the in-progress flag can be restored from
        /// the data store later.
        /// </summary>
        private const string _installInProgressKey = "SupportAssistAgent.Installation.InProgress";
        private readonly bool _silentInstall;
        /// <summary>
        /// Cast to the concrete manager because the installer action is created through it; the
        /// cast throws if Core supplies another type.
        /// </summary>
        private readonly SupportAssistAgentManager _sadieManager = (SupportAssistAgentManager)Core.Instance.StateManager.SupportAssistAgentManager;

        public InstallSadieAction(bool silentInstall)
        {
            _silentInstall = silentInstall;
        }

        /// <summary>
        /// Executes the action
        /// </summary>
        public void Execute() {
            //Ensure that we only launch the installer when SADIE is installable
            if(_sadieManager.State != ApplicationState.NotInstalledWithInstallerAvailable) {
                // The state check is the only guard, since CanExecute always returns true; any
                // other state just logs and leaves everything unchanged.
                Log.Debug(String.Format("Failed to execute the InstallSadieAction. State was {0}, expected state is 'NotInstalledWithInstallerAvailable'",_sadieManager.State));
                return;
            }

            //Setup the state
            _sadieManager.State = ApplicationState.InstallationInProgress;
            //Setup the restore value
            Core.Instance.DataStore.WriteValue(_installInProgressKey, true.ToString());
            //Launch the action
            Core.Instance.ActionManager.Execute(_sadieManager.CreateLaunchApplicationInstallerAction(_silentInstall));
        }

        /// <summary>
        /// Parameter string for the action
        /// </summary>
        public string HeaderString {get; private set;}

        /// <summary>
        /// Determines if the action can execute
        /// </summary>
        /// <returns>True</returns>
        public bool CanExecute() {
            // Always true, so callers cannot filter this action out before Execute runs.
            return true;
        }
    }
}
