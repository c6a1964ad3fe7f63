using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Design;

namespace PelviMex.AddOn.Adapater
{
	/// <summary>
	/// Klasa automatyzujaca dodawanie Adapterow.
	/// </summary>
	class AutomaticAdapter : ITypeProvider
	{
		/// <summary>
		/// Inner Adapter instance.
		/// </summary>
		protected Object adapted;

		/// <summary>
		/// Known Adapers Types Cosntructors
		/// </summary>
		protected static Dictionary<Type, ConstructorInfo> knownAdapterConstructors = new Dictionary<Type,ConstructorInfo>();

		/// <summary>
		/// Statyczny konstruktor.
		/// </summary>
		static AutomaticAdapter()
		{
		}

		/// <summary>
		/// Dodaj Adapter Typ prowadzacy do konstruktora.
		/// </summary>
		/// <param name="interfaceProvided">Typ interfejsu.</param>
		/// <param name="adapterType">Typ adaptera.</param>
		internal static void AddAdapter(Type interfaceProvided, Type adapterType)
		{
			// The lookup wants a constructor taking exactly one ISingleton, public or not, because
			// the adapters keep theirs protected.
			ConstructorInfo ci = adapterType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new Type[] { typeof(ISingleton) }, null);
			// Add throws if an interface is registered twice, so each registration must run only
			// once.
			knownAdapterConstructors.Add(interfaceProvided, ci);
		}

		/// <summary>
		/// Cache.
		/// </summary>
		protected Dictionary<Type, Object> adapters = new Dictionary<Type, object>();

		/// <summary>
		/// Tworzy adapter prowadzacy do konstruktora.
		/// </summary>
		/// <param name="adapted">Obiekt na ktory oszukuje;-)</param>
		public AutomaticAdapter(Object adapted)
		{
			this.adapted = adapted;
		}

		/// <summary>
		/// Zwraca znany lub spreparuje nieznany obiekt.
		/// </summary>
		/// <typeparam name="T">Typ obiektu.</typeparam>
		/// <returns>Obiekt.</returns>
		T ITypeProvider.ProvideType<T>()
		{
			// An object that already implements the interface is handed back directly and nothing
			// is cached.
			if (adapted is T) return adapted as T;
			Type requestedType = typeof(T);
			Object result;
			// The cache keeps one adapter per requested type for each wrapped object, so repeated
			// requests get the same instance.
			if (adapters.TryGetValue(requestedType, out result)) return result as T;
			ConstructorInfo constructorInfo;
			if (knownAdapterConstructors.TryGetValue(requestedType, out constructorInfo))
			{
				// The wrapped object is passed as the ISingleton argument; a type with no matching
				// constructor, stored as null, would fail here.
				result = constructorInfo.Invoke(new Object [] { adapted });
				adapters.Add(requestedType, result);
				return result as T;
			}
			// An unregistered interface yields null rather than an exception.
			return default(T);
		}
	}
}
