using System;

namespace PelviMex.AddOn
{
    /// <summary>
    /// Provides the data that was reported as a user setting change
    /// </summary>
    public class UserSettingData : IUserSettingData
    {
        /// <summary>
        /// Constructs an instance of UserSettingData representing the given change from Key and Previous to Key and Value
        /// </summary>
        /// <param name="key">The key string</param>
        /// <param name="value">The new value string</param>
        /// <param name="previous">The previous value string</param>
        public UserSettingData(String key, String value, String previous)
        {
            // The Boolean overload passes Boolean.ToString results, so those values arrive as
            // "True" or "False".
            this.Key = key;
            this.Value = value;
            this.Previous = previous;
        }
                                    
        /// <summary>
        /// Provides UserSettingData with the boolean converted to a string
        /// </summary>
        public UserSettingData(String key, Boolean value, Boolean previous):this(key, value.ToString(), previous.ToString())
        {
        }
        
        /// <summary>
        /// The key of the user setting that is changing
        /// </summary>
        public String Key { get; private set; }
        
        /// <summary>
        /// The value to be set for the key
        /// </summary>
        public String Value { get; private set; }
        
        /// <summary>
        /// The previous setting for the key
        /// </summary>
        public String Previous { get; private set; }
    }
}
