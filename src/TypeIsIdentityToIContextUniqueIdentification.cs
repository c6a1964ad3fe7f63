namespace PelviMex
{
	internal class TypeIsIdentityToIContextUniqueIdentification : TypeIsIdentityToIProcessUniqueIdentification, IContextUniqueIdentification
	{
		protected string name;

		public TypeIsIdentityToIContextUniqueIdentification(object obj) : base(obj)
		{
			// The name is derived from the type's full name, e.g. "_PelviMex_GUIDisplayed".
			name = StringsToIContextUniqueIdentification.NameFromId(id);
		}

		string IContextUniqueIdentification.Name
		{
			get
			{
				return name;
			}
		}
	}
}
