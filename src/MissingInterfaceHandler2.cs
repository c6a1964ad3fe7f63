/*
 * Resolves an identity interface, or any other requested interface, for an object. It uses the
 * object itself when the object implements the interface, and otherwise the cached adapter from
 * TypeIsIdentityAdapterFactory. Results are null when that adapter has no registration for the
 * requested interface.
 */
using System;

namespace PelviMex
{
	public static class MissingInterfaceHandler2
	{
		/// <summary>
		/// For a Type, the id is that type's full name, so typeof(GUIDisplayed) and a GUIDisplayed
		/// instance give the same id.
		/// </summary>
		public static string GetProcessUniqueId(Type type)
		{
			var idProvider = GetType<IProcessUniqueIdentification>(type);
			return (idProvider == null) ? null : idProvider.Id;
		}
		public static string GetProcessUniqueId(object obj)
		{
			if (obj is IProcessUniqueIdentification) {
				return (obj as IProcessUniqueIdentification).Id;
			}
			var idProvider = GetType<IProcessUniqueIdentification>(obj);
			return (idProvider == null) ? null : idProvider.Id;
		}
		public static string GetProcessUniqueId(ITypeIsIdentity obj)
		{
			if (obj is IProcessUniqueIdentification) {
				return (obj as IProcessUniqueIdentification).Id;
			}
			var idProvider = GetType<IProcessUniqueIdentification>(obj);
			return (idProvider == null) ? null : idProvider.Id;
		}

		public static string GetContextUniqueName(ITypeIsIdentity obj)
		{
			if (obj is IContextUniqueIdentification) {
				return (obj as IContextUniqueIdentification).Name;
			}
			var idProvider = GetType<IContextUniqueIdentification>(obj);
			return (idProvider == null) ? null : idProvider.Name;
		}

		public static I Get<I>(object obj) where I : class
		{
			if (obj is I) {
				return obj as I;
			}
			return GetType<I>(obj);
		}
		public static I Get<I>(ITypeIsIdentity obj) where I : class
		{
			if (obj is I) {
				return obj as I;
			}
			return GetType<I>(obj);
		}

		/// <summary>
		/// Goes through the object overload of GetAdapter, which throws NotImplementedException for
		/// values that are neither ITypeProvider, ITypeIsIdentity nor Type.
		/// </summary>
		private static T GetType<T>(object obj) where T : class
		{
			var adapter = TypeIsIdentityAdapterFactory.GetAdapter(obj);
			if (adapter != null) {
				return adapter.ProvideType<T>();
			} else {
				return null;
			}
		}
	}
}
