/*
 * Exposes the script-running state machine, created in the constructor, and an application manager
 * that is created on first read for one customer configuration only. The manager is built under a
 * lock, and its background flow is started right after creation.
 */
using PelviMex.State;

namespace meldanix.Core.State
{
    public class StateManager :  PelviMex.IStateManager
    {
        #region Constructor/Destructor

        public StateManager()
        {
            ScriptRunningStateMachine = new ScriptsRunningStateMachine();
        }

        #endregion Constructor/Destructor




        #region Data Members

        public PelviMex.IStateMachine<bool> ScriptRunningStateMachine { get; private set; }

        public PelviMex.IApplicationManager _supportAssistAgentManager;

        private readonly object lockObject = new object();
        public PelviMex.IApplicationManager SupportAssistAgentManager
        {

            get
            {
                // Only the torritix configuration gets a manager; for every other customer this
                // returns null.
                if(PelviMex.Core.Instance.Configuration.Customer == "torritix")
                {
                    // The lock and null check ensure that concurrent first readers create only one
                    // manager and start its background flow once.
                    lock (lockObject)
                    {
                        if (_supportAssistAgentManager != null)
                        {
                            return _supportAssistAgentManager;
                        }
                        _supportAssistAgentManager = new SupportAssistAgentManager();
                        
                        var sAAgentManager = _supportAssistAgentManager as SupportAssistAgentManager;
                        // The flow starts inside the lock, so a second reader waits until the call
                        // returns and then gets the same manager.
                        sAAgentManager.BeginBackgroundDownloadAndInstallFlow();
                    }
                    return _supportAssistAgentManager;
                }

                return null;
            }
            set
            {
                // A value set here is returned only for torritix; other customers still get null.
                _supportAssistAgentManager = value;
            }
        }

        #endregion Data Members
    }
}
