using System.Collections.Generic;

namespace PelviMex.Data 
{
    /// <summary>
    /// Convenient way to allow notifiers of collection data to use filters to limit
    /// the information given to their observers
    /// </summary>
    public class CollectionNotifier : ICollectionNotifier
    {
        /// <summary>
        /// Holds only entries whose key was in FilterKeys at the moment they were added.
        /// </summary>
        private readonly List<KeyValuePair<string, object>> _collectionData = new List<KeyValuePair<string,object>>();
        private readonly object _syncObject = new object();

        public CollectionNotifier()
        {
            // The filter starts empty, so nothing is accepted until FilterKeys is set.
            FilterKeys = new List<string>();
        }

        /// <summary>
        /// Provides access to the filter used for collection data
        /// </summary>
        public ICollection<string> FilterKeys { private get; set; }
        /// <summary>
        /// Add subscriptions to this event to be notified when the collection data changes
        /// </summary>
        public event ExecuteOperationDelegate OnDataChanged;
        /// <inheritdoc>
        /// <cref>ICollectionNotifier.CollectionData</cref>
        /// </inheritdoc>
        /// Enforces that only valid data is returned and updated
        public ICollection<KeyValuePair<string, object>> CollectionData
        {
            // Returns a copy taken under the lock, so later changes do not reach a caller's copy.
            get { lock (_syncObject) { return new List<KeyValuePair<string, object>>(_collectionData); } }
            set
            {
                // Assigning null is ignored. It neither clears the data nor notifies observers.
                if (value == null)
                {
                    return;
                }

                lock (_syncObject)
                {
                    _collectionData.Clear();
                    foreach (var entry in value)
                    {
                        AddData(entry);
                    }
                    // Fires exactly once per set, even when no entry passes the filter, and does
                    // so while the lock is held.
                    FireOnDataChanged();
                }
            }
        }
        /// <inheritdoc>
        /// <cref>ICollectionNotifier.Clear</cref>
        /// </inheritdoc>
        public void Clear()
        {
            // Clearing goes through the setter, so observers get one change notification.
            CollectionData = new List<KeyValuePair<string, object>>();
        }
        /// <inheritdoc>
        /// <cref>ICollectionNotifier.Add</cref>
        /// </inheritdoc>
        public void Add(KeyValuePair<string, object> data)
        {
            lock (_syncObject)
            {
                // A rejected entry raises no event. Repeated entries with an allowed key are all
                // kept.
                if (!AddData(data))
                {
                    return;
                }
                FireOnDataChanged();
            }
        }
        /// <inheritdoc>
        /// <cref>ICollectionNotifier.ReNotifyDataChanged</cref>
        /// </inheritdoc>
        public void ReNotifyDataChanged()
        {
            FireOnDataChanged();
        }

        private bool AddData(KeyValuePair<string, object> data)
        {
            if (!FilterKeys.Contains(data.Key))
            {
                return false;
            }

            _collectionData.Add(data);
            return true;
        }
        private void FireOnDataChanged()
        {
            if (OnDataChanged != null)
            {
                OnDataChanged();
            }
        }
    }
}
