namespace PelviMex
{
	/// <summary>
	/// A process-unique id given as a string.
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
	}
}
