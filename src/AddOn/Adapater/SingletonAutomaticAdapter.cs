namespace PelviMex.AddOn.Adapater
{
	/// <summary>
	/// Adapter dla singletona
	/// </summary>
	class SingletonAutomaticAdapter : AutomaticAdapter
	{
		/// <summary>
		/// Konstruktor statyczny.
		/// </summary>
		static SingletonAutomaticAdapter()
		{
			// Registration sits in the static constructor, so it runs once per domain, before the
			// first SingletonAutomaticAdapter exists.
			AutomaticAdapter.AddAdapater(typeof(IProcessUniqueIdentification), typeof(SingletonAdapterToIProcessUniqueIdentification));
			AutomaticAdapter.AddAdapater(typeof(IContextUniqueIdentification), typeof(SingletonAdapterToIContextUniqueIdentification));
		}

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="addOn">Aadon.</param>
		public SingletonAutomaticAdapter(ISingleton addOn) : base(addOn)
		{
		}
	}
}
