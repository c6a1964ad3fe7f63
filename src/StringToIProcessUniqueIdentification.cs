namespace PelviMex
{
	/// <summary>
	/// A process-unique id given as a string. Equal to any IProcessUniqueIdentification with the
	/// same Id, as the proxied identities are.
	/// </summary>
	public class StringToIProcessUniqueIdentification : IProcessUniqueIdentification
	{
		protected string id;

		public StringToIProcessUniqueIdentification(string id)
		{
			this.id = id;
		}

		public string Id
		{
			get { return id; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as IProcessUniqueIdentification;
			return other != null && other.Id == id;
		}

		public override int GetHashCode()
		{
			return id == null ? 0 : id.GetHashCode();
		}
	}
}
