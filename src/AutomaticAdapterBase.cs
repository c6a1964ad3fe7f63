/*
 * Lazily supplies adapter objects that present an adapted object through interfaces it does not
 * implement itself. Subclasses register an adapter constructor per interface in a static registry.
 * ProvideType returns the adapted object when it already is T. Otherwise GetOrCreateType builds
 * the registered adapter once and caches it for this instance. Static fields belong to each closed
 * generic type, so every subclass that passes itself as D gets its own registry and lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace PelviMex
{
	internal class AutomaticAdapterBase<D> : ITypeProvider
	{
		private static readonly ILog Log = Core.Instance.GetLogger(typeof(AutomaticAdapterBase<D>)); 
		private static readonly object _lockObject = new object();
		/// <summary>
		/// Maps an interface to its adapter constructor. Add throws if the same interface is
		/// registered twice.
		/// </summary>
		protected static readonly Dictionary<Type, ConstructorInfoAndTypes> knownAdapterConstructors = new Dictionary<Type, ConstructorInfoAndTypes>();
		protected readonly Dictionary<Type, object> adapters = new Dictionary<Type, object>();
		protected object adapted;

		public AutomaticAdapterBase(object adapted)
		{
			this.adapted = adapted;
		}

		protected struct ConstructorInfoAndTypes
		{
			public ConstructorInfo ConstructorInfo;
			public Type[] Types;

			public ConstructorInfoAndTypes(ConstructorInfo constructorInfo, Type[] types)
			{
				this.ConstructorInfo = constructorInfo;
				this.Types = types;
			}
		}

		protected static void AddAdapter<T>(Type interfaceProvided, Type adapterType)
		{
			var ci = adapterType.GetConstructor(new[] { typeof(T) });
			lock (_lockObject) {
				knownAdapterConstructors.Add(interfaceProvided, new ConstructorInfoAndTypes(ci, new Type[] { interfaceProvided }));
			}
		}

		/// <summary>
		/// Registers one constructor for several interfaces at once, so that a single adapter
		/// instance later serves all of them.
		/// </summary>
		protected static void AddAdapter<T>(Type[] interfacesProvided, Type adapterType)
		{
			var ci = adapterType.GetConstructor(new[] { typeof(T) });
			var cait = new ConstructorInfoAndTypes(ci, interfacesProvided);

			lock (_lockObject) {
				foreach (var t in interfacesProvided) {
					knownAdapterConstructors.Add(t, cait);
				}
			}
		}

		T ITypeProvider.ProvideType<T>()
		{
			if (adapted is T) {
				return adapted as T;
			} else {
				return GetOrCreateType<T>();
			}
		}
		protected T GetOrCreateType<T>() where T : class
		{
			try {
				lock (_lockObject) {
					var toProvide = typeof(T);
					object tp;
					if (adapters.TryGetValue(toProvide, out tp)) {
						return tp as T;
					}

					ConstructorInfoAndTypes cait;
					if (!knownAdapterConstructors.TryGetValue(toProvide, out cait)) {
						return null;
					}

					object adapter;
					// When the adapted object is itself a provider, the adapter wraps what that
					// provider gives for T rather than the object itself. If it gives nothing, no
					// adapter is made.
					if (adapted is ITypeProvider) {
						T instance = (adapted as ITypeProvider).ProvideType<T>();
						if (instance != null) {
							adapter = cait.ConstructorInfo.Invoke(new object[] { instance });
						} else {
							return null;
						}
					} else {
						adapter = cait.ConstructorInfo.Invoke(new object[] { adapted });
					}

					//(re)get tp
					adapters.TryGetValue(toProvide, out tp);
					// The lock is reentrant, so the constructor call on this thread may already
					// have stored an adapter for this type; if so, that one is kept.
					if (tp != null) {
						return tp as T;
					}

					// Example: if IContextUniqueIdentification was registered together with
					// IProcessUniqueIdentification, asking for either one stores the single new
					// adapter under both keys, so the other is never built separately.
					foreach (var t in cait.Types) {
						adapters.Add(t, adapter);
					}

					return adapter as T;
				}
			} catch (NullReferenceException e) {
				Log.Warn("Null exception caught where none should be: " + e);
				return null;
			}
		}
	}
}
