/*
 * Immutable record of an event's id, the add-on identification, the previous event's id and its
 * ActionItemStatus; all four are stored exactly as passed, with no null checks.
 */
using System;

namespace PelviMex.AddOn
{
    public class EventTrackingData : IEventTrackingData
    {
        public EventTrackingData(string id, IProcessUniqueIdentification addOn, string previousEventId, ActionItemStatus status)
        {
            Id = id;
            this.AddOn = addOn;
            this.PreviousEventId = previousEventId;
            this.Status = status;
        }

        public IProcessUniqueIdentification AddOn { get; private set; }
        public String PreviousEventId { get; private set; }
        public ActionItemStatus Status { get; private set; }
        public String Id { get; private set; }
    }
}
