using System;
using System.Threading;

namespace PelviMex.FlowControl
{
    /// <summary>
    /// Packages a thread, the actions to Start and End it are both accessible consistently
    /// regardless of internal state.
    /// </summary>
    /// <typeparam name="T">The return Value when the task has completed</typeparam>
    public class SafeThread<T>
    {
        private readonly TaskDelegate<T> _task;
        private readonly object[] _taskArgs;

        private Thread _thread = null;

        /// <summary>
        /// This action is run when a running thread is aborted.
        /// Will be run on the thread that calls Abort.
        /// </summary>
        public ExecuteOperationDelegate OnAbort { get; protected set; }

        /// <summary>
        /// This action is run when the task completes without being aborted.
        /// Will be run on the same thread as the task executes on.
        /// </summary>
        public TaskCompleteDelegate<T> OnComplete { get; protected set; }

        /// <summary>
        /// This action is run when the task throws an exception.
        /// Will be run on the same thread as the task executes on.
        /// </summary>
        public ExceptionHandlingDelegate OnError { get; protected set; }

        /// <summary>
        /// Internal representation of the last given IsBackground value.
        /// </summary>
        public Boolean IsBackground { get; protected set; }

        /// <summary>
        /// Internal representation of the last given IsAborted state.
        /// </summary>
        public Boolean IsAborted { get; protected set; }

        /// <summary>
        /// Internal representation of the last given IsRunning state.
        /// </summary>
        public Boolean IsRunning { get; protected set; }

        /// <summary>
        /// Constructs a SafeThread other the given task to perform
        /// </summary>
        /// <param name="task">The task to perform</param>
        /// <param name="taskArgs">The arguments to pass to the task when called</param>
        public SafeThread(TaskDelegate<T> task, params Object[] taskArgs)
        {
            _task = task;
            _taskArgs = taskArgs;
            // Defaults to a background thread, which does not keep the process alive at exit.
            IsBackground = true;
        }

        /// <summary>
        /// Attempts to start executing the task.
        /// </summary>
        /// <returns>true if the task has been started, false if the task has already been started</returns>
        public Boolean Start()
        {
            // One-shot: once started, even if it later finished or was aborted, it cannot start
            // again.
            if (_thread != null)
            {
                return false;
            }
            // IsBackground is read only at this point. Later changes do not affect the running
            // thread.
            _thread = new Thread(Execute) { IsBackground = IsBackground };
            _thread.Start();
            return true;
        }

        /// <summary>
        /// Attempts to abort the task.
        /// </summary>
        public void Abort()
        {
            if (_thread == null)
            {
                return;
            }
            // Flags are set before aborting, so a task that returns right now sees IsAborted and
            // skips OnComplete.
            IsRunning = false;
            IsAborted = true;

            // If the thread has already ended, the flags are still set, but no abort happens and
            // OnAbort does not run.
            if (!_thread.IsAlive) return;

            // The task thread receives a ThreadAbortException, which the catch below hands to
            // OnError. The runtime then re-raises it at the end of that catch.
            _thread.Abort();
            if (OnAbort != null)
            {
                OnAbort();
            }
        }

        private void Execute()
        {
            try
            {
                // A null task ends the thread without setting IsRunning or calling any callback.
                if (_task == null)
                {
                    return;
                }

                IsRunning = true;
                var retVal = _task(_taskArgs);

                if (!IsAborted && OnComplete != null)
                {
                    OnComplete(retVal);
                }
                IsRunning = false;
            }
            catch (Exception e)
            {
                // Exceptions from both the task and OnComplete arrive here. With no handler they
                // go no further.
                IsRunning = false;
                if (OnError != null)
                {
                    OnError(e);
                }
            }
        }
    }
}
