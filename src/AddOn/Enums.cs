namespace PelviMex.AddOn
{
    /// <summary>
    /// Status of an action item, as reported by IActionItem.Status and recorded in
    /// EventTrackingData. The core names no value; it only hands statuses on.
    /// </summary>
    public enum ActionItemStatus
    {
    }

    /// <summary>
    /// Run state of a software diagnostic or of the diagnostic manager, passed with their
    /// RunStateChanged events. The core names no value; it only hands them on.
    /// </summary>
    public enum RunEventType
    {
    }

    /// <summary>
    /// State of the software diagnostic manager (ISoftwareDiagnosticManager.ManagerState). The core
    /// names no value; it only hands it on.
    /// </summary>
    public enum SoftwareDiagnosticState
    {
    }
}
