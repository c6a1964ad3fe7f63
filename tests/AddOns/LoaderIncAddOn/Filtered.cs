using PelviMex;
using PelviMex.AddOn;

#if DSC
namespace LoaderDscAddOn
#elif LTT
namespace LoaderLttAddOn
#else
namespace LoaderIncAddOn
#endif
{
	/// <summary>
	/// Built into three DLLs whose file names hold inc, dsc or ltt: by customer, the loader leaves
	/// some of them out.
	/// </summary>
	[Singleton]
	public class Filtered : TestAddOns.PlainAddOn
	{
	}
}
