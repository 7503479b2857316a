using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rennonex.Downloader;
using Rennonex.Downloader.Providers;
using Xunit;

namespace Rennonex.Tests
{
    /// <summary>Makes the stand-in media and runs stubs/youtube/server.py on a free local port.</summary>
    public sealed class YouTubeStandIn : IDisposable
    {
        private readonly Process _server;
        private readonly string _media;

        public string Base { get; }

        public string Media => _media;

        public YouTubeStandIn()
        {
            // CallerFilePath gives this source file's path at build time. Two levels up from its
            // folder, then stubs/youtube, is where the scripts live.
            string stubs = Path.GetFullPath(Path.Combine(SourceDirectory(), "..", "..", "stubs", "youtube"));

            // A new GUID folder for each fixture keeps parallel runs from sharing media.
            _media = Path.Combine(Path.GetTempPath(), "rennonex-yt-" + Guid.NewGuid().ToString("N"));
            // The media must be complete before the server starts serving it.
            Run("sh", $"\"{Path.Combine(stubs, "make_media.sh")}\" \"{_media}\"").WaitForExit();

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _server = Run("python3", $"\"{Path.Combine(stubs, "server.py")}\" --port {port} --media \"{_media}\"");
            // Blocks until the server prints its first line, so no request is sent before it
            // listens.
            _server.StandardOutput.ReadLine(); // "listening on ..."
            Base = "http://127.0.0.1:" + port;
            Constant.OnlineSubtitleDomain = Base + "/";
        }

        private static string SourceDirectory([CallerFilePath] string sourceFile = null) => Path.GetDirectoryName(sourceFile);

        private static Process Run(string file, string args)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        public void Dispose()
        {
            // The server is killed and awaited so no open file stops the media folder from being
            // deleted.
            _server.Kill();
            _server.WaitForExit();
            Directory.Delete(_media, true);
        }
    }

    /// <summary>Test classes that need the stand-in join this collection and share one server.</summary>
    [CollectionDefinition(Name)]
    public class YouTubeCollection : ICollectionFixture<YouTubeStandIn>
    {
        /// <summary>
        /// Every Collection attribute must use this same string to share the one server.
        /// </summary>
        public const string Name = "YouTube stand-in";
    }

    [Collection(YouTubeCollection.Name)]
    public class ProviderTests
    {
        private readonly YouTubeStandIn _yt;

        public ProviderTests(YouTubeStandIn yt)
        {
            _yt = yt;
        }

        /// <summary>Analyses a link the way the main window does: ReceiveMediaInfo, then the completion.</summary>
        private static RunWorkerCompletedEventArgs Analyse(string url)
        {
            var provider = new YouTubeDownloadProvider();
            RunWorkerCompletedEventArgs result = null;
            provider.RunWorkerCompleted += (s, e) => result = e;
            // ReceiveMediaInfo starts off xunit's synchronization context; the completion is then
            // awaited on WaitHandle.
            Task.Run(() => provider.ReceiveMediaInfo(url, null)).Wait();
            Assert.True(provider.WaitHandle.WaitOne(TimeSpan.FromMinutes(2)));
            return result;
        }

        [Fact]
        public void VideoLink_GivesTitleDurationQualitiesAndCaptions()
        {
            var info = (VideoInfo)Analyse(_yt.Base + "/www.youtube.com/watch?v=vid00000001").Result;

            Assert.Equal("Stub video one", info.Title);
            Assert.Equal(20, info.Duration);
            Assert.Equal(3, info.Thumbnails.Count);
            var videos = info.Links.Where(l => l.IsVideoLink).Select(l => l.ToVideoLink()).ToList();
            Assert.Equal(new[] { 240, 360 }, videos.Select(v => v.VideoStreamQuality.GetFrameHeight()).OrderBy(h => h));
            // Every video stream is DASH with an M4A audio partner and a nonzero length.
            Assert.All(videos, v => Assert.True(v.IsDash && v.AudioLink.StreamType == AudioStreamType.M4A && v.Length > 0));
            Assert.Equal(new[] { "Deutsch", "English" }, info.Subtitles.Select(s => s.LanguageName).OrderBy(n => n));
        }

        [Fact]
        public void Caption_IsSavedBesideTheVideoAsSrt()
        {
            var info = (VideoInfo)Analyse(_yt.Base + "/www.youtube.com/watch?v=vid00000001").Result;
            string video = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mp4");

            // The .srt is written beside the video: ChangeExtension turns X.mp4 into X.en.srt.
            info.Subtitles.Single(s => s.LanguageCode == "en").Download(video);

            string srt = File.ReadAllText(Path.ChangeExtension(video, "en.srt"));
            File.Delete(Path.ChangeExtension(video, "en.srt"));
            // SRT times use a comma before the milliseconds, and lines end with
            // Environment.NewLine.
            Assert.StartsWith("1" + Environment.NewLine + "00:00:00,500 --> 00:00:03,000" + Environment.NewLine + "Line one", srt);
            // The entity in the caption text comes out as a plain "&".
            Assert.Contains("00:00:03,000 --> 00:00:05,000" + Environment.NewLine + "Line two & more", srt);

            // Download must also leave a .vtt copy on disk, where VTT times use a dot.
            string vtt = File.ReadAllText(info.Subtitles.Single(s => s.LanguageCode == "en").GetFileName(".vtt"));
            Assert.StartsWith("WEBVTT" + Environment.NewLine + "Language: en" + Environment.NewLine + Environment.NewLine
                + "1" + Environment.NewLine + "00:00:00.500 --> 00:00:03.000" + Environment.NewLine, vtt);
        }

        [Fact]
        public void EncryptedSignature_IsDecipheredBeforeTheManifestIsRead()
        {
            var info = (VideoInfo)Analyse(_yt.Base + "/www.youtube.com/watch?v=sig00000001").Result;

            Assert.Equal(3, info.Links.Length);
        }

        [Fact]
        public void PlaylistLink_LoadsItemsInOrderAcrossContinuations()
        {
            var playlist = (PlaylistInfo)Analyse(_yt.Base + "/www.youtube.com/playlist?list=PLtest0001").Result;

            Assert.Equal("Stub playlist", playlist.Title);
            Assert.Equal(new[] { "Stub video one", "Stub video two", "Stub video three" }, playlist.Items.Select(i => i.Title));
            Assert.Equal(32, playlist.Duration);
        }

        [Fact]
        public void UnavailableVideo_ReasonReachesTheCaller()
        {
            var error = Analyse(_yt.Base + "/www.youtube.com/watch?v=gone0000001").Error;

            // This is the program's own NotSupportedException, not System's, so the full name is
            // needed.
            Assert.IsType<Rennonex.Downloader.NotSupportedException>(error);
            Assert.Equal("This video is no longer available.", error.Message);
        }
    }
}
