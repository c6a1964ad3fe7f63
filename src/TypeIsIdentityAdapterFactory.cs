/*
 * Creates and caches one adapter per object or Type, so that its identity can be read as
 * IProcessUniqueIdentification or IContextUniqueIdentification. The adapter class registers a
 * single adapter type for both interfaces. Its static constructor runs before the first adapter is
 * created, so the registration exists before any lookup. Later calls for the same object reuse the
 * cached adapter.
 */
using System;
using System.Collections.Generic;

namespace PelviMex
{
	internal class TypeIsIdentityAutomaticAdapter : AutomaticAdapterBase<TypeIsIdentityAutomaticAdapter>
	{
		static TypeIsIdentityAutomaticAdapter()
		{
			// Example: for a GUIDisplayed instance, one adapter object reports the id
			// "PelviMex.GUIDisplayed" through both interfaces.
			AddAdapter<object>(new[] {typeof(IProcessUniqueIdentification), typeof(IContextUniqueIdentification)}, typeof(TypeIsIdentityToIContextUniqueIdentification));
		}

		public TypeIsIdentityAutomaticAdapter(object obj) : base(obj)
		{
		}
	}
	public static class TypeIsIdentityAdapterFactory
	{
		private static readonly Dictionary<object, ITypeProvider> adaptersByObj = new Dictionary<object, ITypeProvider>();

		private static ITypeProvider GetOrCreateAdapter(object obj)
		{
			ITypeProvider adapter;
			lock (adaptersByObj) {
				if (adaptersByObj.TryGetValue(obj, out adapter)) {
					return adapter;
				} else {
					adapter = new TypeIsIdentityAutomaticAdapter(obj);
					adaptersByObj[obj] = adapter;
					return adapter;
				}
			}
		}

		public static ITypeProvider GetAdapter(object toAdapt)
		{
			if (toAdapt is ITypeProvider) {
				return toAdapt as ITypeProvider;
			}
			if (toAdapt is ITypeIsIdentity || toAdapt is Type) {
				return GetOrCreateAdapter(toAdapt);
			} else {
				throw new NotImplementedException("Object is not a Type or an instance of ITypeIsIdentity.");
			}
		}
		/// <summary>
		/// Unlike the object overload, these two do no type check, so an ITypeIsIdentity that is
		/// also an ITypeProvider still gets wrapped.
		/// </summary>
		public static ITypeProvider GetAdapter(ITypeIsIdentity toAdapt)
		{
			return GetOrCreateAdapter(toAdapt);
		}
		public static ITypeProvider GetAdapter(Type toAdapt)
		{
			return GetOrCreateAdapter(toAdapt);
		}
	}
}
