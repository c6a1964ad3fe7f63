/*
 * Pairs a data string with the Name of the given identification.
 */
using System;

namespace PelviMex.AddOn
{
    public class TrackingData : ITrackingData
    {
        public TrackingData(IContextUniqueIdentification addOnId, String data)
        {
            this.Data = data;
            // Only the name is kept; a null addOnId throws here.
            this.Id = addOnId.Name;
        }

        /// <inheritdoc/>
        public String Data { get; private set; }
        
        /// <inheritdoc/>
        public String Id { get; private set; }
    }
}
