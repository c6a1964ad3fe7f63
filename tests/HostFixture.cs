using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelviMex.Tests
{
	/// <summary>
	/// Starts the host stand-in once for all tests (the core is one per process) on a thread of its
	/// own, which is its UI thread, with the test add-ons in AddOns/; ends its input at the end.
	/// </summary>
	public class HostFixture : IDisposable
	{
		private readonly EndableInput input = new EndableInput();
		private readonly Thread host;

		public HostFixture()
		{
			host = new Thread(() => meldanix.Program.Run(input)) {IsBackground = true};
			host.Start();
			if (!meldanix.Program.Started.WaitOne(TimeSpan.FromSeconds(60)))
			{
				throw new TimeoutException("The host did not start.");
			}
		}

		public ICore Core
		{
			get { return PelviMex.Core.Instance; }
		}

		public void Dispose()
		{
			input.End();
			host.Join(TimeSpan.FromSeconds(30));
		}

		private class EndableInput : TextReader
		{
			private readonly ManualResetEvent ended = new ManualResetEvent(false);

			public void End()
			{
				ended.Set();
			}

			public override string ReadLine()
			{
				ended.WaitOne();
				return null;
			}
		}
	}

	[CollectionDefinition("host")]
	public class HostCollection : ICollectionFixture<HostFixture>
	{
	}
}
