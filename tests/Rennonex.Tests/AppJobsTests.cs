using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BrightIdeasSoftware;
using Newtonsoft.Json.Linq;
using Rennonex.Common.Reporting.UVDesk;
using Rennonex.Debug;
using Rennonex.Downloader;
using Xunit;

namespace Rennonex.Tests
{
    /// <summary>Jobs of the main program against the YouTube and helpdesk stand-in.</summary>
    [Collection(YouTubeCollection.Name)]
    public class AppJobsTests
    {
        private readonly YouTubeStandIn _yt;
        /// <summary>
        /// A fresh folder for each test instance keeps the settings, saved downloads and log of one
        /// test apart from the others.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "rennonex-jobs-" + Path.GetRandomFileName());

        public AppJobsTests(YouTubeStandIn yt)
        {
            _yt = yt;
            Directory.CreateDirectory(_folder);
            // Points the settings and the saved download list into that folder, so the test never
            // reads or writes the user's own files.
            Settings.FilePath = Path.Combine(_folder, "settings.json");
            SharedConstants.SerializedDownloadsFileName = Path.Combine(_folder, "Downloads.json");
        }

        [Fact]
        public void FailedDownload_PostsATicketWithTheLogTailToTheHelpdesk()
        {
            // This line is logged before the download starts, so the log attached to the ticket
            // must contain it.
            Log.FilePath = Path.Combine(_folder, "Log.txt");
            Log.Info("before the download");
            UvDeskClient.BaseAddress = _yt.Base + "/uvdesk";
            DownloadItemViewModel.Initialize(null, new TreeListView());
            // A media address the stand-in answers with 404.
            var link = new AudioLink(_yt.Base + "/rr1---sn-stub.googlevideo.com/videoplayback/id/missing0001/itag/140/clen/1000/", AudioQuality._128kbps, AudioStreamType.M4A, DateTime.MaxValue, 1000);
            var item = new ActualDownloadItem(new VideoInfo { Title = "missing", Subtitles = new List<Subtitle>() }, link, Path.Combine(_folder, "missing.m4a"), null);

            // Started on a thread without a synchronization context, so the task raises its events directly.
            var starter = new Thread(() => DownloadItemViewModel.Instance.Add(item));
            starter.Start();
            starter.Join();
            // The ticket is posted after the item turns to Error.
            string tickets = Path.Combine(_yt.Media, "tickets");
            JObject ticket = null;
            // Polls up to 300 times at 100 ms, which gives the ticket about 30 seconds to appear.
            for (int i = 0; i < 300 && ticket == null; i++, Thread.Sleep(100))
                ticket = Directory.Exists(tickets) ? Directory.GetFiles(tickets, "*.json").Select(f => JObject.Parse(File.ReadAllText(f)))
                    .SingleOrDefault(t => ((string)t["fields"]["subject"]).StartsWith(item.Error?.Message + " (")) : null;

            Assert.Equal(DownloadState.Error, item.State);
            Assert.NotNull(ticket);
            Assert.Equal("/uvdesk/api/v1/ticket", (string)ticket["path"]);
            Assert.Contains("(404) Not Found", (string)ticket["fields"]["subject"]);
            Assert.Equal("Log.txt", (string)ticket["attachments"][0]["filename"]);
            // The attachment's "file" names the file in the tickets folder that holds the uploaded
            // log content.
            Assert.Contains("before the download", File.ReadAllText(Path.Combine(tickets, (string)ticket["attachments"][0]["file"])));
        }
    }
}
