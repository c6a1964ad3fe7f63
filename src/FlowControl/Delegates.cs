using System;

namespace PelviMex.FlowControl
{
    ///<summary>
    ///Delegate definition that gets called upon completion of a PelviMexTask.
    ///</summary>
    ///<param name="result">The result produced by the task.</param>
    public delegate void TaskCompleteDelegate<T>(T result);

    /// <summary>
    /// Delegate that gets called for performing the assigned task.
    /// </summary>
    public delegate T TaskDelegate<T>(params Object[] args);

    /// <summary>
    /// Delegates that gets called for handling exceptions thrown by tasks.
    /// </summary>
    public delegate void ExceptionHandlingDelegate(Exception exception);
}
