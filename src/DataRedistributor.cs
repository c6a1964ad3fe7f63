/*
 * Buffers submitted data with UTC timestamps and delivers it to DataCollated subscribers in
 * batches. SubmitData hands a batch to a new thread once the buffer reaches minCount items or ten
 * seconds have passed since the last batch. Those threads are tracked so that CollateData, which
 * runs when the application-exit goal completes, can join them and then deliver whatever remains
 * on its own thread. Each batch is a list swapped out under the lock, so every item is delivered
 * once.
 */
using System.Collections.Generic;
using System.Threading;

namespace PelviMex
{
    internal sealed class DataRedistributor : IDataRedistributor
    {
        private static readonly ILog Log = Core.Instance.GetLogger(typeof(DataRedistributor));

        private List<TimeStampedData> timeStampedDatas = new List<TimeStampedData>();
        private readonly List<Thread> threads = new List<Thread>();
        private System.DateTime lastDistribution = System.DateTime.Now;

        /// <summary>
        /// Batch threshold is 1 when the override setting reads "false" and 10 otherwise;
        /// CollateData lowers it to 1 for the rest of the run.
        /// </summary>
        private int minCount = Core.Instance.Configuration.GetAlternateSetting("pcdroverrides", "app.tracking.debugthreads").ToLower() ==
                               "false" ? 1 : 10;

        public DataRedistributor()
        {
            GoalEventHandler handler = goal =>
            {
                CollateData();
            };

            // A false return means the goal is not complete and the handler was subscribed.
            if (!ApplicationExitInitiated.Instance.IfNotCompleteSubscribe(handler))
            {
                return;
            }

            // Reaching here means the goal was already complete, so the handler is invoked at once
            // with a null goal.
            if (!ApplicationExitInitiated.Instance.IsComplete)
            {
                return;
            }

            handler(null);
        }

        private void CollateData()
        {
            Thread thread;

	        do
	        {
                // Joins the oldest tracked thread until none remain; each thread removes itself in
                // OnDataCollated, so the list shrinks as they finish.
                lock(threads) thread = threads.Count > 0 ? threads[0] : null;

		        if (thread != null)
		        {
		            Log.Debug("Waiting for data tracking thread to finish...");
                    thread.Join();
                    Log.Debug("Data tracking thread completed");
		        }
	        } while (thread != null);

            List<TimeStampedData> toDistribute;

            lock (this)
            {
                // From now on every submission is sent at once.
                minCount = 1;
                if (DataCollated == null || timeStampedDatas.Count == 0)
                {
                    return;
                }

                toDistribute = timeStampedDatas;
                timeStampedDatas = new List<TimeStampedData>();
            }

            DataCollated(toDistribute);
        }


        public event DataCollatedEventHandler DataCollated;

        public void SubmitData(object data)
        {
            List<TimeStampedData> toDistribute;

            lock (this)
            {
                timeStampedDatas.Add(new TimeStampedData(System.DateTime.UtcNow, data));

                // With minCount 10, a ninth item 3 seconds after the last batch waits, while the
                // tenth item, or any item after 10 seconds, sends the batch. Elapsed time is
                // checked only when data arrives.
                if (DataCollated == null || (timeStampedDatas.Count < minCount && (System.DateTime.Now - lastDistribution).TotalSeconds < 10))
                {
                    return;
                }

                toDistribute = timeStampedDatas;
                timeStampedDatas = new List<TimeStampedData>();
                lastDistribution = System.DateTime.Now;
            }

            lock(threads)
            {
                // The thread is registered under the threads lock before it starts, so CollateData
                // can always see it.
                var thread = new Thread(() => OnDataCollated(toDistribute));
                threads.Add(thread);
                thread.Start();
            }
        }

        private void OnDataCollated(IEnumerable<TimeStampedData> toDistribute)
		{
			try
			{
				DataCollated(toDistribute);
			}
			finally
			{
				// Runs in finally so the thread leaves the list even if a handler throws.
				lock(threads) threads.Remove(Thread.CurrentThread);
			}
		}
    }
}
