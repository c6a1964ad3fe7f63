/*
 * Immutable record of a UTC timestamp, a device guid string and a test name, set once in the
 * constructor and readonly afterwards.
 */
using System;

namespace PelviMex.Data
{
    public class TestFailureSummary
    {
        public readonly DateTime UtcTimestamp;

        public readonly string DeviceGuid;     
        public readonly string TestName;      
        
        public TestFailureSummary(DateTime utcTimestamp, string deviceGuid, string testName)
        {
            this.UtcTimestamp = utcTimestamp;
            this.DeviceGuid = deviceGuid;
            this.TestName = testName;
        }
    }
}
