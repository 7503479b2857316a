using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rennonex.Downloader;
using Rennonex.Downloader.Providers;
using Rennonex.Downloader.Tasks;
using Xunit;

namespace Rennonex.Tests
{
    /// <summary>Serves random bytes with Range on 127.0.0.1; until Open is set every answer stalls after 16 KB.</summary>
    public sealed class RangeServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// 1 &lt;&lt; 20 is 1,048,576 bytes. The seed 1 makes the same bytes on every run.
        /// </summary>
        public readonly byte[] Data = new byte[1 << 20];
        public readonly ManualResetEvent Open = new ManualResetEvent(false);
        public readonly ConcurrentBag<long> RequestedBytes = new ConcurrentBag<long>();
        public readonly string Url;

        public RangeServer()
        {
            new Random(1).NextBytes(Data);
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                    try { HttpListenerContext c = _listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Serve(c)); } catch { }
            }) { IsBackground = true }.Start();
        }

        private void Serve(HttpListenerContext c)
        {
            try
            {
                // A header of "bytes=START-END" loses its "bytes=" through Substring(6). An empty
                // END, as in "bytes=100-", means up to the last byte.
                string[] range = c.Request.Headers["Range"].Substring(6).Split('-');
                long start = long.Parse(range[0]), end = range[1] == "" ? Data.Length - 1 : long.Parse(range[1]);
                // The tests sum these lengths to prove that a resume asks only for the bytes still
                // missing.
                RequestedBytes.Add(end - start + 1);
                c.Response.StatusCode = 206;
                c.Response.AddHeader("Content-Range", $"bytes {start}-{end}/{Data.Length}");
                c.Response.ContentLength64 = end - start + 1;
                for (long pos = start; pos <= end; pos += 8192)
                {
                    // The chunks at offsets 0 and 8192 go out at once; the chunk at 16384 and
                    // every later one wait for Open.
                    if (pos - start >= 16384)
                        Open.WaitOne();
                    // The last chunk is shorter: with end 1048575 and pos 1040384, it is 8192
                    // bytes. For any range whose length is not a multiple of 8192, Min trims it.
                    c.Response.OutputStream.Write(Data, (int)pos, (int)Math.Min(8192, end + 1 - pos));
                }
                c.Response.Close();
            }
            catch { }
        }

        public void Dispose()
        {
            // Open is set before Close so stalled Serve calls stop waiting instead of blocking
            // pool threads forever.
            Open.Set();
            _listener.Close();
        }
    }

    public class DownloadTests : IClassFixture<YouTubeStandIn>
    {
        private readonly YouTubeStandIn _yt;

        public DownloadTests(YouTubeStandIn yt)
        {
            _yt = yt;
        }

        // The tasks raise their events on the context they are made on; off xunit's context they run directly.
        private static void OffContext(Action test) => Task.Factory.StartNew(test, TaskCreationOptions.LongRunning).Wait();

        private static IMediaLink[] Analyse(string url)
        {
            var provider = new YouTubeDownloadProvider();
            object result = null;
            provider.RunWorkerCompleted += (s, e) => result = e.Result;
            provider.ReceiveMediaInfo(url, null);
            // Analysis may take up to two minutes before the test gives up.
            Assert.True(provider.WaitHandle.WaitOne(TimeSpan.FromMinutes(2)));
            return ((VideoInfo)result).Links;
        }

        /// <summary>Waits for the end of a run: the finished event, an error, or the given state.</summary>
        private static Exception WaitForEnd(DownloadTask task, Action start, DownloadState until = DownloadState.Completed)
        {
            var done = new ManualResetEvent(false);
            Exception error = null;
            task.DownloadFinished += (s, e) => done.Set();
            task.DownloadError += (s, e) => { error = e.Exception; done.Set(); };
            task.DownloadStateChanged += (s, state) => { if (state == until) done.Set(); };
            start();
            Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            // The events can fire before the worker has stopped, so the test waits for IsBusy to
            // clear before reading the final state.
            while (task.IsBusy)
                Thread.Sleep(20);
            return error;
        }

        private static MultifileDownloadTaskObject DashParts(VideoLink link)
        {
            // As ActualDownloadItem.Start: video and audio to temp files, merged later under FileName.
            return new MultifileDownloadTaskObject(Path.GetTempFileName(), new List<SinglefileDownloadTaskObject> {
                new SinglefileDownloadTaskObject(link, Path.GetTempFileName(), -1), new SinglefileDownloadTaskObject(link.AudioLink, Path.GetTempFileName(), -1) });
        }

        [Fact]
        public void DashVideoAndAudio_AreDownloadedToFilesEqualToTheStandIns() => OffContext(() =>
        {
            // The first 360p stream; its audio partner comes from link.AudioLink in DashParts.
            VideoLink link = Analyse(_yt.Base + "/www.youtube.com/watch?v=vid00000001").Where(l => l.IsVideoLink)
                .Select(l => l.ToVideoLink()).First(v => v.VideoStreamQuality == VideoQuality._360p);
            var task = new MultifileDownloadTask(DashParts(link));

            Assert.Null(WaitForEnd(task, task.Start));

            Assert.Equal(100, task.Progress);
            using (var web = new WebClient())
                foreach (SinglefileDownloadTaskObject part in task.DownloadTaskObjects)
                    Assert.Equal(web.DownloadData(part.MediaLink.Url), File.ReadAllBytes(part.FileName));
        });

        [Fact]
        public void PausedDownload_ResumesFromItsOffset() => OffContext(() =>
        {
            using (var server = new RangeServer())
            {
                var link = new AudioLink(server.Url + "a", AudioQuality._128kbps, AudioStreamType.M4A, DateTime.MaxValue, 0);
                var task = new SinglefileDownloadTask(new SinglefileDownloadTaskObject(link, Path.GetTempFileName(), -1));
                // Each request stalls after 16 KB, so reaching 4 × 16384 = 65,536 bytes needs at
                // least four ranged requests in flight.
                Assert.Null(WaitForEnd(task, () => { task.Start(); while (task.BytesDownloadedTotal < 4 * 16384) Thread.Sleep(20); task.Pause(); }, DownloadState.Paused));
                long paused = task.BytesDownloadedTotal;
                Assert.True(task.Progress < 100);

                server.Open.Set();
                // Drops the lengths recorded before the pause, so the sum below counts only the
                // resume.
                while (server.RequestedBytes.TryTake(out _)) { }
                Assert.Null(WaitForEnd(task, task.Resume));

                // If the task paused at 65,536 bytes, the resume must ask for 1,048,576 − 65,536 =
                // 983,040 bytes.
                Assert.Equal(server.Data.Length - paused, server.RequestedBytes.Sum());
                Assert.Equal(server.Data, File.ReadAllBytes(task.FileName));
            }
        });

        [Fact]
        public void PausedDashDownload_ResumesFromItsOffsetsAfterSaveAndRestore() => OffContext(() =>
        {
            using (var server = new RangeServer())
            {
                var link = new VideoLink(server.Url + "v", VideoQuality._360p, VideoStreamType.Mp4, DateTime.MaxValue, 0)
                    { IsDash = true, AudioLink = new AudioLink(server.Url + "a", AudioQuality._128kbps, AudioStreamType.M4A, DateTime.MaxValue, 0) };
                var task = new MultifileDownloadTask(DashParts(link));
                // 8 × 16384 = 131,072 bytes, counted over both files together.
                Assert.Null(WaitForEnd(task, () => { task.Start(); while (task.BytesDownloadedTotal < 8 * 16384) Thread.Sleep(20); task.Pause(); }, DownloadState.Paused));
                long paused = task.BytesDownloadedTotal;

                // Saved and read back as DataObject does: a new task with new temp names, then ReadJson.
                var json = new StringWriter();
                task.WriteJson(new JsonTextWriter(json));
                // The new temp names must give way to the saved ones; the file-name check below
                // proves it.
                var restored = new MultifileDownloadTask(DashParts(link));
                restored.ReadJson(new JsonTextReader(new StringReader(json.ToString())), link);

                server.Open.Set();
                while (server.RequestedBytes.TryTake(out _)) { }
                Assert.Null(WaitForEnd(restored, restored.Resume));

                // Two 1 MiB files, minus what both had downloaded before the pause.
                Assert.Equal(2 * server.Data.Length - paused, server.RequestedBytes.Sum());
                Assert.Equal(task.DownloadTaskObjects.Select(p => p.FileName), restored.DownloadTaskObjects.Select(p => p.FileName));
                Assert.All(restored.DownloadTaskObjects, p => Assert.Equal(server.Data, File.ReadAllBytes(p.FileName)));
            }
        });

        [Fact]
        public void SavedTaskObject_KeepsAByteCountPast2GB()
        {
            var json = new StringWriter();
            // 3,000,000,000 is above int.MaxValue (2,147,483,647), so it must survive the round
            // trip as a long.
            new SinglefileDownloadTaskObject(null, "part.mp4", 3000000000L).WriteJson(new JsonTextWriter(json));
            var restored = new SinglefileDownloadTaskObject();
            restored.ReadJson(new JsonTextReader(new StringReader(json.ToString())));

            Assert.Equal(3000000000L, restored.BytesRange);
        }

        [Fact]
        public void LiveStream_IsRecordedUntilStopped() => OffContext(() =>
        {
            IMediaLink link = Analyse(_yt.Base + "/www.youtube.com/watch?v=liv00000001").First(l => l.IsLive);
            string file = Path.GetTempFileName();
            var task = new StreamRecordingTask(new StreamRecordingTaskObject(link, file));
            var reports = new ConcurrentQueue<StreamRecordingTaskProgressObject>();
            // Only reports that carry a StreamRecordingTaskProgressObject are kept.
            task.ProgressChanged += (s, e) => { if (e.UserState is StreamRecordingTaskProgressObject p) reports.Enqueue(p); };

            // Records until a report gives a Duration of at least 4, matching the ffprobe check
            // below.
            Assert.Null(WaitForEnd(task, () => { task.Start(); while ((reports.LastOrDefault()?.Duration ?? 0) < 4) Thread.Sleep(50); task.Stop(); }));
            long length = new FileInfo(file).Length;
            // After Stop the file must not grow; 2.5 seconds gives any late writes time to show.
            Thread.Sleep(2500);

            Assert.Equal(length, new FileInfo(file).Length);
            Assert.Equal(length, reports.Last().Length);
            var probe = Process.Start(new ProcessStartInfo("ffprobe", $"-v error -show_entries format=duration -of csv=p=0 \"{file}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // ffprobe prints a dot as the decimal separator, so the invariant culture is used to
            // parse it.
            Assert.True(double.Parse(probe.StandardOutput.ReadToEnd().Trim(), CultureInfo.InvariantCulture) >= 4);
        });
    }
}
