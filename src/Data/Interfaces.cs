using System.Collections.Generic;

namespace PelviMex.Data
{
    /// <summary>
    /// Holds collection data and tells its observers when it changes.
    /// </summary>
    public interface ICollectionNotifier
    {
        event ExecuteOperationDelegate OnDataChanged;

        ICollection<KeyValuePair<string, object>> CollectionData { get; set; }

        void Clear();

        void Add(KeyValuePair<string, object> data);

        void ReNotifyDataChanged();
    }
}
