using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BrightIdeasSoftware;
using Rennonex.Downloader;
using Rennonex.Downloader.Providers;
using Xunit;

namespace Rennonex.Tests
{
    /// <summary>Bulk download and audio only, the way the main window runs them.</summary>
    [Collection(YouTubeCollection.Name)]
    public class JobsTests
    {
        private readonly YouTubeStandIn _yt;

        public JobsTests(YouTubeStandIn yt)
        {
            _yt = yt;
        }

        [Fact]
        public void BulkList_WithOneBadLink_GivesTheGoodVideosAndCountsTheFailure()
        {
            string[] urls = new[] { "vid00000002", "gone0000001", "vid00000003" }.Select(id => _yt.Base + "/www.youtube.com/watch?v=" + id).ToArray();
            var provider = new YouTubeDownloadProvider();
            RunWorkerCompletedEventArgs result = null;
            provider.RunWorkerCompleted += (s, e) => result = e;

            Task.Run(() => provider.ReceiveMediaInfo(urls)).Wait();
            Assert.True(SpinWait.SpinUntil(() => result != null, TimeSpan.FromMinutes(1)));

            Assert.Null(result.Error);
            var items = ((PlaylistInfo)result.Result).Items;
            Assert.Equal(new[] { "Stub video two", "Stub video three" }, items.Select(v => v.Title));
            Assert.Equal(1, urls.Length - items.Count);
        }

        [Fact]
        public void AudioOnlyDownload_EndsInTheConvertedMp3()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rennonex-jobs-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Settings.FilePath = Path.Combine(folder, "settings.json");
            // Made here: a control sets a WinForms context on its thread, which the download must not capture.
            DownloadItemViewModel.Initialize(null, new TreeListView());
            // A thread of its own: a pool thread may keep the WinForms context of an earlier test.
            Task.Factory.StartNew(() =>
            {
                var provider = new YouTubeDownloadProvider();
                VideoInfo info = null;
                provider.RunWorkerCompleted += (s, e) => info = (VideoInfo)e.Result;
                provider.ReceiveMediaInfo(_yt.Base + "/www.youtube.com/watch?v=vid00000002", null);
                Assert.True(provider.WaitHandle.WaitOne(TimeSpan.FromMinutes(1)));

                // As MainWindow.CreateDownloadItem for the MP3 format (the stand-in has one audio stream).
                var item = new ActualDownloadItem(info, info.Links.OfType<AudioLink>().First(),
                Path.Combine(folder, info.Title + ".mp3"), ActualDownloadItem.CreateConversionProfile("MP3"));
                item.Start();
                // Completed is also set for a moment between the download and the conversion.
                string target = Path.Combine(folder, "Stub video two.mp3");
                Assert.True(SpinWait.SpinUntil(() => item.FileName == target || item.State == DownloadState.Error, TimeSpan.FromMinutes(1)));

                Assert.Equal(DownloadState.Completed, item.State);
                var probe = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries stream=codec_name -of csv=p=0 \"{item.FileName}\"") { UseShellExecute = false, RedirectStandardOutput = true });
                Assert.Equal("mp3", probe.StandardOutput.ReadToEnd().Trim());

                // "Remove from list" keeps the finished file; the clean-up runs on the thread pool.
                DownloadItemViewModel.Instance.Remove(item);
                Assert.False(SpinWait.SpinUntil(() => !File.Exists(target), TimeSpan.FromSeconds(2)));
            }, TaskCreationOptions.LongRunning).Wait();
        }
    }
}
