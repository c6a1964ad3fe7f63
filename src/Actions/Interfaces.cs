namespace PelviMex.Actions
{
    /// <summary>
    /// An operation that can be run, for example by the action manager.
    /// </summary>
    public interface IAction
    {
        void Execute();

        string HeaderString { get; }

        bool CanExecute();
    }

    /// <summary>
    /// Creates the host's actions.
    /// </summary>
    public interface IActionFactory
    {
        IAction CreateRunStartMenuLink(string folder, string name);
    }

    /// <summary>
    /// Runs actions.
    /// </summary>
    public interface IActionManager
    {
        void Execute(IAction action);
    }

    public interface IActionRegistry
    {
    }

    /// <summary>
    /// An add-on that stands for a url.
    /// </summary>
    public interface IUrlProxy : IProcessUniqueIdentification
    {
        string Url { get; }
    }
}
