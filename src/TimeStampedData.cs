using System;

namespace PelviMex
{
	/// <summary>
	/// Data submitted to the data redistributor, with the time (UTC) it was submitted.
	/// </summary>
	public class TimeStampedData
	{
		public TimeStampedData(DateTime timeStamp, object data)
		{
			TimeStamp = timeStamp;
			Data = data;
		}

		public DateTime TimeStamp { get; private set; }

		public object Data { get; private set; }
	}
}
