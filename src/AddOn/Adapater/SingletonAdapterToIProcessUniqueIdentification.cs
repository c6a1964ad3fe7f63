using System;

namespace PelviMex.AddOn.Adapater
{
	/// <summary>
	/// Wrapper ktory podstawia singletony pod obciekty ktorych nie znaja.
	/// </summary>
    class SingletonAdapterToIProcessUniqueIdentification : IProcessUniqueIdentification
    {
		/// <summary>
		/// Wewnetrzne Id.
		/// </summary>
		protected String id;

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="addOn">Obiekt na ktory oszukuje<</param>
		protected SingletonAdapterToIProcessUniqueIdentification(ISingleton addOn)
		{
			// The id is taken once at construction from the runtime type, matching what
			// GetIdFromType would return.
			id = addOn.GetType().FullName;
		}

		/// <summary>
		/// Explicit implementation, so the id is reachable only through the interface.
		/// </summary>
		String IProcessUniqueIdentification.Id
		{
			get { return id; }
		}
	}
}
