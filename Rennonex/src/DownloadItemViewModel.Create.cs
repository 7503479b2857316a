using System.Threading;
using BrightIdeasSoftware;

namespace Rennonex
{
    partial class DownloadItemViewModel
    {
        private const int SaveStateInterval = 30000;

        private DownloadItemViewModel(TreeListView treeListView)
        {
            _treeListView = treeListView;
            _locker = new object();
            // Ticks on the UI thread once a second to refresh list and taskbar progress.
            _updateDownloadStatsTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            _updateDownloadStatsTimer.Tick += OnUpdateDownloadStatsTimerTick;
            // The first save runs 30 seconds after construction, then again every 30 seconds, on a
            // thread-pool thread.
            _saveStateTimer = new Timer(OnSaveStateTimerTick, null, SaveStateInterval, SaveStateInterval);
            AddToStateManager();
        }
    }
}
