/*
 * Exposes the wrapped implementation's SummaryLabel, reading it again on every access instead of
 * keeping a copy.
 */
namespace PelviMex.AddOn.Adapter {

	using PelviMex;

	internal class ProxiedISummaryLabeled : ProxiedInterface<ISummaryLabeled>, ISummaryLabeled {
	
		public ProxiedISummaryLabeled(ISummaryLabeled implementation) : base(implementation) { }

		#region ISummaryLabeled 

			public string SummaryLabel { get { return Implementation.SummaryLabel; } }

		#endregion // ISummaryLabeled 
	}
}
