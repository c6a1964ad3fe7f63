namespace PelviMex
{
	public class StringsToIContextUniqueIdentification : StringToIProcessUniqueIdentification, IContextUniqueIdentification
	{
		protected string name;

		/// <summary>
		/// Example: "PelviMex.Goal" becomes "_PelviMex_Goal", making it usable as an identifier.
		/// </summary>
		internal static string NameFromId(string id)
		{
			var name = id.Replace(".", "_");
			name = "_" + name;
			return name;
		}

		public StringsToIContextUniqueIdentification(string id, string name) : base(id)
		{
			// A null name falls back to a name derived from the id.
			this.name = name ?? NameFromId(id);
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
