/*
 * Writes the summary by handing the dictionary of add-ons and their strings to the wrapped
 * implementation's Write unchanged.
 */
namespace PelviMex.AddOn.Adapter {
	using System.Collections.Generic;

	using PelviMex;

	internal class ProxiedISummaryFile : ProxiedInterface<ISummaryFile>, ISummaryFile {

		public ProxiedISummaryFile(ISummaryFile implementation) : base(implementation) { }

		#region ISummaryFile 

			public void Write(Dictionary<ITypeProvider, string> addOns) {
				Implementation.Write(addOns);
			}

		#endregion // ISummaryFile 
	}
}
