using System;

namespace PelviMex.AddOn.Adapater
{
	/// <summary>
	/// Singletony maja problem z intrefejsami.
	/// </summary>
    public class MissingInterfaceHandler
    {
		/// <summary>
		/// Konwertuje tyoe na id.
		/// </summary>
		/// <param name="type">Klasa z ktorej robi id.</param>
		/// <returns>Id klasy.</returns>
		public static string GetIdFromType(Type type)
		{
			// The full type name serves as the id, so two adapted singletons of the same class
			// share one id.
			return type.FullName;
		}

		/// <summary>
		/// Generuje Id.
		/// </summary>
		/// <param name="obj">Obiekt z ktoorego generuje Id.</param>
		/// <returns>Id.</returns>
		public static string GetIdFromIProcessUniqueIdentification(Object obj)
		{
			// An object that supplies its own id wins; any other object falls back to its type
			// name.
			if (obj is IProcessUniqueIdentification) return (obj as IProcessUniqueIdentification).Id;
			return GetIdFromType(obj.GetType());
		}
    }
}
