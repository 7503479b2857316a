// Stand-in for Windows API Code Pack's Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager: keeps the progress it is given (no Windows taskbar here).
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState { NoProgress, Indeterminate }

    public class TaskbarManager
    {
        public static TaskbarManager Instance { get; } = new TaskbarManager();

        public int ProgressValue { get; private set; }
        public int ProgressMaximum { get; private set; }
        public TaskbarProgressBarState ProgressState { get; private set; }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
            ProgressValue = currentValue;
            ProgressMaximum = maximumValue;
        }

        public void SetProgressState(TaskbarProgressBarState state) => ProgressState = state;
    }
}
