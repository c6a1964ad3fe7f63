/*
 * Serves only as a wrapper factory. ProvideType returns this object for IInstanceWrapper<object,
 * ITypeProvider> and throws for any other type. WrapInstance returns the provider already known
 * for an instance's id, or otherwise a new proxy for it.
 */
using System;
using PelviMex.AddOn.Adapter;

namespace PelviMex.Provider
{
	internal class Proxy : ITypeProvider, IInstanceWrapper<object, ITypeProvider>
	{
		public T ProvideType<T>() where T : class
		{
			if (typeof(T) != typeof(IInstanceWrapper<object, ITypeProvider>)) {
				throw new Exception("Only type IInstanceWrapper<object, ITypeProvider>) is provided");
			}
			return this as T;
		}

		[Obsolete]
		public ITypeProvider WrapInstance(object instanceToWrap)
		{
			var wrapperProvider = TypeIsIdentityAdapterFactory.GetAdapter(instanceToWrap);
			var id = wrapperProvider.ProvideType<IProcessUniqueIdentification>();
			var knownWrapper = Core.Instance.Providers.FindById(id);
			if (knownWrapper != null) {
				return knownWrapper;
			}
			return ProxiedAddOnAdapterFactory.GetProxy(wrapperProvider);
		}
	}
}
