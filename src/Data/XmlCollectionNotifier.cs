using System;
using System.Collections.Generic;
using PelviMex.FlowControl;

namespace PelviMex.Data
{
    /// <summary>
    /// A CollectionNotifier that uses an internal filtered collection of XmlTransformer to notify observers.
    /// </summary>
    public class XmlCollectionNotifier : ICollectionNotifier, IAsyncTask
    {
        /// <summary>
        /// The inner notifier holds both the data and the filter. Its change events are relayed
        /// through CollectionNotifierObserver.
        /// </summary>
        private readonly CollectionNotifier _notifier = new CollectionNotifier();
        /// <summary>
        /// Any change sets this and FireOnUpdatesComplete clears it, so OnUpdatesComplete fires at
        /// most once per batch of changes.
        /// </summary>
        private bool _updatesPerformed = false;

        /// <summary>
        /// Fires when the task is determined to be complete.
        /// </summary>
        public event ExecuteOperationDelegate OnTaskComplete = delegate { };
        /// <summary>
        /// Fires when updates are performed.
        /// </summary>
        public event ExecuteOperationDelegate OnUpdatesComplete = delegate { };

        /// <summary>
        /// The empty-delegate default lets this event be raised without a null check.
        /// </summary>
        public event ExecuteOperationDelegate OnDataChanged = delegate { };

        /// <summary>
        /// Creates XmlCollectionNotifier with no given xmlTransformer.
        /// XmlTransformer is required to work
        /// </summary>
        public XmlCollectionNotifier()
        {
            _notifier.OnDataChanged += CollectionNotifierObserver;
        }

        /// <summary>
        /// Creates XmlCollectionNotifier using the given valid XmlTransformer
        /// </summary>
        /// <param name="xmlTransformer">The XmlTransformer encapusulating where the XML comes from and how it is parsed</param>
        public XmlCollectionNotifier(XmlTransformer<ICollection<string>> xmlTransformer)
        {
            _notifier.OnDataChanged += CollectionNotifierObserver;
            if (xmlTransformer != null)
            {
                this.XmlTransformer = xmlTransformer;
            }
        }

        /// <summary>
        /// Gets or sets the XmlTransformer that encapusulates where the XML comes from and how it is parsed
        /// </summary>
        public XmlTransformer<ICollection<string>> XmlTransformer { private get; set; }

        /// <summary>
        /// Retrieves the next CollectionData to use, then filters and notifies
        /// </summary>
        /// <returns>true when the filter holds any keys, false when it is empty or XmlTransformer is null</returns>
        public bool ApplyFilter()
        {
            // Without a transformer the filter stays as it was and no events fire.
            if (this.XmlTransformer == null)
            {
                return false;
            }

            // A null transform result becomes an empty filter, which rejects every key added
            // later.
            var keys = this.XmlTransformer.RetrieveAndTransform() ?? new List<string>();
            // Replacing the filter does not re-filter data already held. Only later Add calls and
            // CollectionData sets use it.
            _notifier.FilterKeys = keys;

            _updatesPerformed = true;
            // OnTaskComplete fires whether or not any keys were found.
            OnTaskComplete();
            return keys.Count > 0;
        }

        /// <summary>
        /// Notifies all OnUpdatesComplete subscribers when updates occurred since last firing
        /// </summary>
        public void FireOnUpdatesComplete()
        {
            if (!_updatesPerformed)
            {
                return;
            }

            _updatesPerformed = false;
            OnUpdatesComplete();
        }

        /// <inheritdoc>
        /// <cref>ICollectionNotifier.CollectionData</cref>
        /// </inheritdoc>
        /// Enforces that only valid data is returned and updated
        public ICollection<KeyValuePair<string, object>> CollectionData
        {
            get { return _notifier.CollectionData; }
            set { _notifier.CollectionData = value; }
        }
        /// <inheritdoc>
        /// <cref>ICollectionNotifier.Clear</cref>
        /// </inheritdoc>
        public void Clear()
        {
            _notifier.Clear();
        }                                                                         
        /// <inheritdoc>
        /// <cref>ICollectionNotifier.Add</cref>
        /// </inheritdoc>
        /// Enforces that only valid data is accepted and updated
        public void Add (KeyValuePair<string, object> data)
        {
            _notifier.Add(data);
        }
        /// <inheritdoc>
        /// <cref>ICollectionNotifier.ReNotifyDataChanged</cref>
        /// </inheritdoc>
        public void ReNotifyDataChanged()
        {
            // The flag is forced true just before the call, so OnUpdatesComplete always fires
            // after OnDataChanged.
            OnDataChanged();
            _updatesPerformed = true;
            FireOnUpdatesComplete();
        }

        /// <summary>
        /// Runs on the caller's thread while the inner notifier's lock is held.
        /// </summary>
        private void CollectionNotifierObserver()
        {
            _updatesPerformed = true;
            OnDataChanged();
        }

        /// <summary>
        /// Metadata object given to consumers of the collection
        /// </summary>
        public Object Metadata { get; set; }
    }
}
