using System;

namespace PelviMex.AddOn
{
    /// <summary>
    /// Provides the data that was reported as tracking information
    /// </summary>
    public class RawTrackingData : IRawTrackingData 
    {
        /// <summary>
        /// Constructs an instance of RawTrackingData representing the given XML string
        /// </summary>                       
        /// <param name="xmlData">The tracked XML string</param>
        public RawTrackingData(String xmlData)
        {
            // Stored as given. Nothing here parses the XML or checks it for null.
            this.XmlData = xmlData;
        }

        /// <summary>
        /// See IRawTrackingData.XmlData
        /// </summary>
        public String XmlData { get; private set; }
    }
}
