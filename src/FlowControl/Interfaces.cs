using System;
using System.Collections.Generic;
using PelviMex.Data;

namespace PelviMex.FlowControl
{
    /// <summary>
    /// A task that tells its observers when it completes.
    /// </summary>
    public interface IAsyncTask
    {
        event ExecuteOperationDelegate OnTaskComplete;

        event ExecuteOperationDelegate OnUpdatesComplete;

        XmlTransformer<ICollection<string>> XmlTransformer { set; }

        bool ApplyFilter();

        void FireOnUpdatesComplete();

        Object Metadata { get; set; }
    }
}
