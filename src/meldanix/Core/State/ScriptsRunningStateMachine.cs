/*
 * Holds a single flag for whether scripts are running and raises OnStateChanged only when an
 * assignment actually changes the flag.
 */
namespace meldanix.Core.State
{
    public class ScriptsRunningStateMachine : PelviMex.IStateMachine<bool>
    {
        private bool _areScriptsRunning;

        public bool State
        {
            get { return _areScriptsRunning; }
            set
            {
                if (_areScriptsRunning == value) return;
                _areScriptsRunning = value;
                OnStateChanged();
            }
        }

        public event PelviMex.ExecuteOperationDelegate OnStateChanged = () =>{};
    }
}
