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
			AutomaticAdapter.AddAdapter(typeof(IProcessUniqueIdentification), typeof(SingletonAdapterToIProcessUniqueIdentification));
			AutomaticAdapter.AddAdapter(typeof(IContextUniqueIdentification), typeof(SingletonAdapterToIContextUniqueIdentification));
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
