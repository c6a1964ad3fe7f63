using System.Threading;
using PelviMex;
using PelviMex.AddOn;

namespace BackgroundAddOn
{
	/// <summary>
	/// With the setting background.submit = true, submits the tracking data "bg#1#" to "bg#12#"
	/// when it is created, and "bg#13#" and "bg#14#" 10.5 seconds later.
	/// </summary>
	[Singleton]
	[Dependencies(typeof(ApplicationInitialized))]
	public class BackgroundAddOn : TestAddOns.PlainAddOn
	{
		public BackgroundAddOn()
		{
			if (Core.Instance.Configuration.GetSetting("background.submit") == "true")
			{
				Submit(1, 12);
				new Thread(() => { Thread.Sleep(10500); Submit(13, 14); }) {IsBackground = true}.Start();
			}
		}

		private static void Submit(int from, int to)
		{
			for (var i = from; i <= to; i++) Core.Instance.DataRedistributor.SubmitData("bg#" + i + "#");
		}
	}
}
