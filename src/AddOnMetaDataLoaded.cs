using PelviMex.Loader;
namespace PelviMex
{
	/// <summary>
	/// Bridges the general loader's metadata-loaded event to a goal's completion callback.
	/// </summary>
	public class AddOnMetaDataLoadedInitializer : IGoalInitializer
	{
		/// <summary>
		/// The cast yields null if the loader instance is a different type, and every member here
		/// would then throw.
		/// </summary>
		private readonly GeneralLoader loader = GeneralLoader.Instance as GeneralLoader;

		public void Subscribe(OnCompleteEventHandler onComplete)
		{
			loader.MetadataFromAssembliesLoaded += () => {onComplete();};
		}

		public bool IsAlreadyCompleted { get {return loader.IsMetadataFromAssembliesLoaded;} }
	}
	/// <summary>
	/// Indicates that the AddOn metadata was loaded from the AddOns.
	/// </summary>
	public class AddOnMetaDataLoaded : GoalBase<AddOnMetaDataLoaded, AddOnMetaDataLoadedInitializer>
	{
	}
}
