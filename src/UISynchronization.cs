using System;
using System.Runtime.ExceptionServices;
using System.Threading;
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

        /// <summary>
        /// Runs the task on the UI thread and returns once it has run: at once when called on the
        /// UI thread, else through the view controller's queue. An exception the task throws is
        /// rethrown to the caller.
        /// </summary>
        public void Invoke(UITaskDelegate uitaskdelegate)
        {
            var viewController = meldanix.controllers.MainController.Instance.ViewController;
            if (!viewController.InvokeRequired())
            {
                uitaskdelegate();
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEvent(false))
            {
                viewController.QueueAsynchronousProcess(delegate()
                {
                    try
                    {
                        uitaskdelegate();
                    }
                    catch (Exception x)
                    {
                        error = ExceptionDispatchInfo.Capture(x);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.WaitOne();
            }

            if (error != null)
            {
                error.Throw();
            }
        }
    }
}
