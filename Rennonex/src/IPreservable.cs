namespace Rennonex
{
    /// <summary>
    /// An object whose state is saved on exit and restored at start.
    /// </summary>
    public interface IPreservable
    {
        bool NeedToSerialize { get; set; }

        void AddToStateManager();

        void RestoreState();

        void SaveState(bool cancelTasks = true);
    }
}
