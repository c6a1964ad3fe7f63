/*
 * Registry of type providers keyed by process-unique id string, which also defers to the add-on
 * loader. Add throws when either one already knows the id, and FindById checks this registry first
 * and then the loaded add-ons.
 */
using System;
using System.Collections.Generic;
using PelviMex.Loader;

namespace PelviMex
{
	internal class Providers : IProviders
	{
		private readonly Dictionary<string, ITypeProvider> providerById = new Dictionary<string, ITypeProvider>();

		internal Providers()
		{
			// Keyed directly by its full type name, since Proxy's ProvideType throws when asked
			// for IProcessUniqueIdentification.
			ITypeProvider coreAsProvider = new PelviMex.Provider.Proxy();
			string type = coreAsProvider.GetType().FullName;
			providerById.Add(type, coreAsProvider);
		}

		public void Add(ITypeProvider provider)
		{
			var id = provider.ProvideType<IProcessUniqueIdentification>();
			string idString = id.Id;
			if (providerById.ContainsKey(idString) || AddOnLoader.Instance.HasAddOnInstanceForId(id)) {
				throw new Exception("Provider already known for process unique identifier: " + idString);
			} else {
				providerById.Add(idString, provider);
			}
		}

		public ITypeProvider FindById(IProcessUniqueIdentification id)
		{
			ITypeProvider provider;
			if (providerById.TryGetValue(id.Id, out provider)) {
				return provider;
			}
			return AddOnLoader.Instance.GetLoadedAddOnById(id);
		}
	}
}
