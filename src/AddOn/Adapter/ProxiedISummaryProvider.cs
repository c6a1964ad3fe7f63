/*
 * Exposes the wrapped implementation's MiniSummary, reading it again on every access instead of
 * keeping a copy.
 */
namespace PelviMex.AddOn.Adapter {

	internal class ProxiedISummaryProvider : ProxiedInterface<ISummaryProvider>, ISummaryProvider {

		public ProxiedISummaryProvider(ISummaryProvider implementation) : base(implementation) { }

		#region ISummaryProvider 

			public string MiniSummary { get { return Implementation.MiniSummary; } }
		#endregion // ISummaryProvider 
	}
}
