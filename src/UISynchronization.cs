using PelviMex.View;

namespace PelviMex
{
    /// <summary>
    /// Routes plug-in UI work through the main view controller so it runs on the UI thread.
    /// </summary>
    sealed class UISynchronization : IUISynchronization
    {
        public bool IsCurrentThreadNotTheUIThread
        {
            get
            {
                return meldanix.controllers.MainController.Instance.ViewController.InvokeRequired();
            }
        }

        public void QueueTask(UITaskDelegate uitaskdelegate)
        {
            // The wrapper defers the call; it runs later on the UI thread, not before this method
            // returns.
            meldanix.controllers.MainController.Instance.ViewController.QueueAsynchronousProcess(delegate() 
            { 
                uitaskdelegate(); 
            });
        }
    }
}
