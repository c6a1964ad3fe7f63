using System;

namespace PelviMex.AddOn
{
    /// <summary>
    /// Contains information about a call to ITriggerable.Trigger(ITrigger)
    /// </summary>
    public class TriggerInfo : ITriggerInfo
    {
        /// <summary>
        /// Constructs an instance of TriggerInfo
        /// </summary>
        ///  <param name="id">The name of the addOn caller</param>
        /// <param name="reason">The reason it was triggered</param>
        ///<param name="triggers">Whether or not the call was caused by a trigger</param>
        public TriggerInfo(IContextUniqueIdentification id, string reason, bool triggers)
        {
            // Keeps the identification object itself, while TrackingData keeps only its Name.
            this.Id = id;
            this.Reason = reason;
            this.Triggers = triggers;
        }
        /// <inheritdoc>
        /// <cref>ITriggerInfo.Triggers</cref>
        /// </inheritdoc>
        public bool Triggers { get; private set; }
        /// <inheritdoc>
        /// <cref>ITriggerInfo.Reason</cref>
        /// </inheritdoc>
        public String Reason { get; private set; }
        /// <inheritdoc>
        /// <cref>ITriggerInfo.Id</cref>
        /// </inheritdoc>
        public IContextUniqueIdentification Id { get; private set; }
    }
}
