using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrightIdeasSoftware;
using Rennonex.Downloader;
using Xunit;

namespace Rennonex.Tests
{
    /// <summary>The program's start over a saved download list, and the download queue.</summary>
    /// <remarks>In the stand-in's collection, so it never runs beside AppJobsTests on the shared DownloadItemViewModel.Instance.</remarks>
    [Collection(YouTubeCollection.Name)]
    public class StartTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own empty folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rennonex-start-" + Path.GetRandomFileName());

        public StartTests()
        {
            Directory.CreateDirectory(_folder);
            // Settings and the saved list are pointed into that folder before anything reads them,
            // so no test loads another test's list.
            Settings.FilePath = Path.Combine(_folder, "settings.json");
            SharedConstants.SerializedDownloadsFileName = Path.Combine(_folder, "Downloads.json");
            Settings.Instance.RemoveAllFinishedFiles = false;
        }

        /// <summary>Counts as running once started; it fetches nothing.</summary>
        private class QueuedItem : ActualDownloadItem
        {
            /// <summary>
            /// Sets only the state, so queue slots fill and free exactly as each test directs.
            /// </summary>
            public override void Start() => State = DownloadState.Downloading;
        }

        private ActualDownloadItem Item(string title, DownloadState state, int progress)
        {
            // Saved without a link: a link is read back through a hidden assembly name.
            var videoInfo = new VideoInfo { Title = title, SourceUrl = "http://127.0.0.1/watch?v=" + title, Duration = 20 };
            return new ActualDownloadItem(videoInfo, null, Path.Combine(_folder, title + ".mp4"), null) { State = state, Progress = progress, Size = 1000 };
        }

        private static void SaveList(params DownloadItem[] downloadItems)
        {
            DownloadItemViewModel.Initialize(null, new TreeListView());
            foreach (var downloadItem in downloadItems)
                DownloadItemViewModel.Instance.Downloads.Add(downloadItem);
            DownloadItemViewModel.Instance.SaveState();
        }

        [Fact]
        public void MainWindowOpensWithTheSavedList()
        {
            var playlist = new PlaylistDownloadItem(new PlaylistInfo { Title = "List", Items = new List<VideoInfo>() }, PlaylistFolderOptions.SameFolder) { State = DownloadState.Completed };
            playlist.Items.Add(Item("one", DownloadState.Completed, 100));
            SaveList(playlist);

            using (var window = new MainWindow())
            {
                var restored = Assert.IsType<PlaylistDownloadItem>(Assert.Single(DownloadItemViewModel.Instance.Downloads));
                Assert.Equal(DownloadState.Completed, restored.State);
                Assert.Equal("one", Assert.Single(restored.Items).Name);
                // The playlist fills one top-level row, with its item under it, not a row of its
                // own.
                Assert.Single(window.Controls.OfType<TreeListView>().Single().Items);
            }
        }

        [Fact]
        public void SavedListRestoresItemsWithTheirState()
        {
            SaveList(Item("paused", DownloadState.Paused, 40), Item("done", DownloadState.Completed, 100));

            // Initializing again reads the list back from the Downloads.json saved above.
            DownloadItemViewModel.Initialize(null, new TreeListView());

            var restored = DownloadItemViewModel.Instance.Downloads.Cast<ActualDownloadItem>().ToList();
            Assert.Equal(new[] { "paused", "done" }, restored.Select(i => i.Name));
            Assert.Equal<DownloadState>(new[] { DownloadState.Paused, DownloadState.Completed }, restored.Select(i => i.State).ToArray());
            Assert.Equal(new[] { 40, 100 }, restored.Select(i => i.Progress));
            Assert.Equal(Path.Combine(_folder, "done.mp4"), restored[1].FileName);
        }

        [Fact]
        public void QueueRunsAtMostTheLimitAndStartsTheNextWhenASlotFrees()
        {
            // With a limit of 2, the third Add must stay Queued until one of the first two leaves.
            Settings.Instance.AllowSimultaneousDownloads = true;
            Settings.Instance.MaxSimultaneousDownloads = 2;
            DownloadItemViewModel.Initialize(null, new TreeListView());
            var items = new[] { new QueuedItem(), new QueuedItem(), new QueuedItem() };

            foreach (var item in items)
                DownloadItemViewModel.Instance.Add(item);

            Assert.Equal<DownloadState>(new[] { DownloadState.Downloading, DownloadState.Downloading, DownloadState.Queued }, items.Select(i => i.State).ToArray());

            // Removing a running item is what frees its slot, so items[2] must start with no
            // further call.
            DownloadItemViewModel.Instance.Remove(items[0]);

            Assert.Equal(DownloadState.Downloading, items[2].State);
        }

        [Fact]
        public void PlaylistStartsItsWaitingItemsPastTheFinishedOnes()
        {
            // With a limit of 1, the Completed first item takes no slot, so only the second item
            // starts and the third waits.
            Settings.Instance.MaxSimultaneousDownloads = 1;
            DownloadItemViewModel.Initialize(null, new TreeListView());
            var playlist = new PlaylistDownloadItem(new PlaylistInfo { Title = "List", Items = new List<VideoInfo>() }, PlaylistFolderOptions.SameFolder);
            var items = new[] { new QueuedItem { State = DownloadState.Completed }, new QueuedItem(), new QueuedItem() };
            foreach (var item in items)
                playlist.Items.Add(item);

            playlist.Start();

            Assert.Equal<DownloadState>(new[] { DownloadState.Completed, DownloadState.Downloading, DownloadState.Queued }, items.Select(i => i.State).ToArray());
        }

        [Fact]
        public void ControlHelpers_StepAndSearchNestedControls()
        {
            var form = new System.Windows.Forms.Form();
            var panel = new System.Windows.Forms.Panel();
            var nested = new System.Windows.Forms.Button();
            panel.Controls.Add(nested);
            form.Controls.AddRange(new System.Windows.Forms.Control[] { new System.Windows.Forms.Button(), panel, new System.Windows.Forms.Button(), new System.Windows.Forms.Label() });
            var visited = new List<System.Windows.Forms.Control>();

            // For from 0 to 4 in steps of 2 visits indexes 0 and 2 only. The predicate overload
            // walks the same indexes, so each of the two buttons ends up in visited twice.
            form.Controls.For(0, 4, 2, visited.Add);
            form.Controls.For(0, i => i < 4, 2, visited.Add);

            Assert.Equal(new[] { form.Controls[0], form.Controls[2], form.Controls[0], form.Controls[2] }, visited);
            // The true argument searches inside child controls too, so the button nested in the
            // panel is found even though it is not a direct child of the form.
            Assert.Contains(nested, form.Controls.Where(c => c is System.Windows.Forms.Button, true));
            Assert.Contains(nested, form.Controls.FindControlsByType(typeof(System.Windows.Forms.Button), true));
        }
    }
}
