/*
 * Declares the two stores the core exposes through ICore.Configuration and ICore.DataStore;
 * settings can only be read here, while stored values can be both read and written.
 */
namespace PelviMex.DataStore
{
    /// <summary>
    /// The application's settings.
    /// </summary>
    public interface IConfiguration
    {
        string Customer { get; }

        string Variant { get; }

        string GetSetting(string settingKey);

        string GetAlternateSetting(string resourceName, string key);
    }

    /// <summary>
    /// Stored values and the application's event history.
    /// </summary>
    public interface IDataStore
    {
        double GetOrCreateRandomNumberForName(string name);

        string GetValue(string key);

        /// <summary>
        /// Each query returns its results as one string rather than as typed records, so callers
        /// have to parse it themselves.
        /// </summary>
        string QueryAlerts(int daysToLook, string alertType, int maxNumber);

        string QueryScriptResults(int daysToLook, string applicationRunType, string scriptName, int maxNumber);

        string QueryActionItemStatusResults(int daysToLook, string actionItemCategory, string status, string username, int maxNumber);

        void WriteValue(string key, string value);
    }
}
