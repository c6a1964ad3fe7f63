using System;

namespace PelviMex.AddOn.Adapater
{
	/// <summary>
	/// Wrapper ktory podstawia singletony pod obciekty ktorych nie znaja.
	/// </summary>
    class SingletonAdapterToIContextUniqueIdentification : SingletonAdapterToIProcessUniqueIdentification, IContextUniqueIdentification
    {
		/// <summary>
		/// Nazwa w domenie.
		/// </summary>
		protected String name;

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="addOn">Obiekt na ktory oszukuje<</param>
		protected SingletonAdapterToIContextUniqueIdentification(ISingleton addOn)
			: base(addOn)
		{
			// Dots become underscores, so "A.B.C" gives the name "A_B_C"; the id part keeps the
			// dots.
			name = addOn.GetType().FullName.Replace('.','_');
		}

		/// <summary>
		/// Explicit implementation, reachable only through the interface.
		/// </summary>
		String IContextUniqueIdentification.Name
		{
			get { return name; }
		}
	}
}
