/*
 * Implements the data store interface by handing each call to a static store: named random
 * numbers, key-value storage, and event queries that return their results as strings. No state is
 * kept here, so separate instances read and write through the same static calls.
 */
using meldanix.models.scriptlet.controller;
using meldanix.models.scriptlet.customproperties;
using PelviMex.Loader;

namespace PelviMex.DataStore
{
    sealed class DataStore : IDataStore
    {
        public double GetOrCreateRandomNumberForName(string name)
        {
            return NamedRandomNumbers.GetNamedRandomNumber(name);
        }

        public string GetValue(string key)
        {
            return Storage.GetValue(key);
        }

        public string QueryAlerts(int daysToLook, string alertType, int maxNumber)
        {
            return EventDataStoreQuery.QueryAlerts(daysToLook, alertType, maxNumber);
        }

        public string QueryScriptResults(int daysToLook, string applicationRunType, string scriptName, int maxNumber)
        {
            return EventDataStoreQuery.QueryScriptResults(daysToLook, applicationRunType, scriptName, maxNumber);
        }

        public string QueryActionItemStatusResults(int daysToLook, string actionItemCategory, string status, string username, int maxNumber)
        {
            // The action-item status query is served by the scriptlet status query, with the
            // arguments passed in the same order.
            return EventDataStoreQuery.QueryScriptletStatusResults(daysToLook, actionItemCategory, status, username, maxNumber);
        }

        public void WriteValue(string key, string value)
        {
            Storage.WriteValue(key, value);
        }
    }
}
