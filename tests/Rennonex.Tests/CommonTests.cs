using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Rennonex.Common;
using Rennonex.Common.Reporting;
using Rennonex.Common.Reporting.Freshdesk;
using Rennonex.Common.Reporting.UVDesk;
using Rennonex.Debug;
using Xunit;

namespace Rennonex.Tests
{
    public class CommonTests
    {
        [Fact]
        public void JustAfter_CutsBetweenMarkers_AsPageParsingUsesIt()
        {
            var page = "<title>Clip</title><script>var ytInitialPlayerResponse = {\"a\":{\"b\":1}};var x</script>";

            // The end marker "};" takes the closing brace with it, so the result lacks the outer
            // "}".
            Assert.Equal("{\"a\":{\"b\":1}", page.JustAfter("var ytInitialPlayerResponse = ", "};"));
            Assert.Equal("Clip", page.JustAfter("<title>", "</title>"));
            Assert.Null(page.JustAfter("<TITLE>", "</title>")); // case-sensitive, missing start gives null
            Assert.Equal("2", "a=1&b=2".JustAfter("b=", "&")); // missing end takes the rest
        }

        [Fact]
        public void JustAfterAndJustBefore_SingleMarker_IgnoreCase()
        {
            // The single-marker overloads ignore case, so "world" finds "WORLD".
            Assert.Equal(" there", "Hello WORLD there".JustAfter("world"));
            Assert.Equal("Hello ", "Hello WORLD there".JustBefore("world"));
            // With no marker, JustBefore gives an empty string while JustAfter gives null; callers
            // must check for each differently.
            Assert.Equal("", "Hello".JustBefore("world"));
            Assert.Null("Hello".JustAfter("world"));
        }

        [Fact]
        public void JustAfter_FromPosition_WalksCaptionElements()
        {
            var xml = "<text start=\"1\">a</text><text start=\"2\">b</text>";
            // Searching from index 1 skips the first element and lands on the second "<text ".
            var second = xml.IndexOf("<text ", 1, StringComparison.Ordinal);

            // The start marker at the given position is passed over; with no later end marker, the
            // rest of the string is returned.
            Assert.Equal("start=\"2\">b</text>", xml.JustAfter(second, "<text ", "<text "));
            // A position at the very end gives an empty string, not null, so a caption loop can
            // stop on an empty result.
            Assert.Equal(string.Empty, xml.JustAfter(xml.Length, "<text ", "<text "));
        }

        [Fact]
        public void NameIndexing_StripsAndPicksLowestFreeIndex()
        {
            Assert.Equal("clip", "clip(1)".GetNameWithoutIndex());
            Assert.Equal("clip", "clip".GetNameWithoutIndex());
            // "clip" and "clip(1)" are taken, so 2 is the lowest free index.
            Assert.Equal("clip(2)", "clip".GetNameWithIndex(new List<string> { "clip", "clip(1)" }));
        }

        [Fact]
        public void HtmlToText_AndEntities_KeepTheWordsApart()
        {
            // A tag that spans a line break is still removed whole, and no space is put in its
            // place.
            Assert.Equal("ab", "a<span\nclass=\"x\">b".HtmlToText());
            Assert.Equal("a b", "a&nbsp;b".UnescapeHtmlEntities());
        }

        [Fact]
        public void ExecuteCommand_ReturnsOutputWhenTheCommandWritesMuchErrorText()
        {
            // A cmd.exe on the PATH that runs "/c COMMAND" with sh, as the command processor would.
            string bin = Path.Combine(Path.GetTempPath(), "rennonex-cmd-" + Path.GetRandomFileName());
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "cmd.exe"), "#!/bin/sh\nshift\nexec sh -c \"$*\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "cmd.exe")).WaitForExit();
            // This changes PATH for the whole test process. The new folder comes first so this
            // cmd.exe is found before any other.
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            // One million bytes on stderr is more than a pipe buffer holds. If ExecuteCommand did
            // not drain stderr while reading stdout, the child would block and the 30-second wait
            // would fail.
            var run = Task.Run(() => ApplicationManager.ExecuteCommand("head -c 1000000 /dev/zero >&2; echo done"));

            Assert.True(run.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal("done", run.Result.Trim());
        }

        [Fact]
        public void LimitedQueue_KeepsItsItemsWhileAnotherThreadDequeues()
        {
            var queue = new Rennonex.Common.Collections.LimitedQueue<int>(100);
            // The reader dequeues while the writer enqueues a million items. What Dequeue does on
            // an empty queue is up to LimitedQueue.
            var reader = Task.Run(() => { for (int i = 0; i < 1000000; i++) queue.Dequeue(); });

            for (int i = 1; i <= 1000000; i++)
                queue.Enqueue(i);
            reader.Wait();

            Assert.True(queue.Count <= 100);
            // The Count property is compared with an enumerated count, so a counter that drifted
            // from the real contents fails here.
            Assert.Equal(queue.Count, queue.Count());
        }

        [Fact]
        public void GetTempFileName_IsNewEachCallInTheGivenFolder()
        {
            var folder = Path.GetTempPath();
            var first = FileSystemUtil.GetTempFileName("mp4", folder);
            var second = FileSystemUtil.GetTempFileName("mp4", folder);

            Assert.NotEqual(first, second);
            // GetTempPath ends with a separator and GetDirectoryName does not, so the separator is
            // trimmed before comparing.
            Assert.Equal(folder.TrimEnd(Path.DirectorySeparatorChar), Path.GetDirectoryName(first));
            Assert.EndsWith("mp4", first);
        }

        [Fact]
        public void GetString_FetchesPageWithGivenHeaders()
        {
            string page = null;
            var requests = WithServer(url => page = HttpClientEx.GetString(url + "watch?v=1", headers: new Dictionary<string, string> { ["Accept"] = "text/xml" }));

            Assert.Equal("ok", page);
            Assert.Equal("text/xml", Assert.Single(requests).Accept);
        }

        [Fact]
        public void SendException_PostsUvDeskTicketWithLogTail()
        {
            var log = Path.GetTempFileName();
            // The file is 7 + AttachmentSizeThreshold + 7 bytes long. Only the tail up to the
            // threshold is attached, so the first line is cut off and the last line is kept.
            File.WriteAllText(log, "OLDEST\n" + new string('x', UvDeskAttachment.AttachmentSizeThreshold) + "NEWEST\n");
            try
            {
                var requests = WithServer(url =>
                {
                    UvDeskClient.BaseAddress = url + "uvdesk";
                    // The request must arrive before SendException returns, because WithServer
                    // stops listening right after the action.
                    ReportingHelper.SendException(new InvalidOperationException("download failed"), log);
                });

                var request = Assert.Single(requests);
                Assert.Equal("/uvdesk/api/v1/ticket", request.Path);
                Assert.Contains("name=subject", request.Body);
                Assert.Contains("download failed (", request.Body);
                Assert.Contains("filename=Log.txt", request.Body);
                Assert.Contains("NEWEST", request.Body);
                Assert.DoesNotContain("OLDEST", request.Body);
            }
            finally
            {
                File.Delete(log);
            }
        }

        [Fact]
        public void FreshdeskLogger_PostsOnlyAtTheLevelsSet()
        {
            var requests = WithServer(url =>
            {
                var logger = new FreshdeskLogger("key", url + "freshdesk", "1.0");
                // The levels are flags; Info is not in the set, so only the Error call may post a
                // ticket.
                logger.SetLogLevel(LogLevel.Error | LogLevel.Fatal);
                logger.Info("not sent");
                logger.Error("sent", new Exception("cause"));
            });

            var request = Assert.Single(requests);
            Assert.Equal("/freshdesk/api/v2/tickets", request.Path);
            // The API key goes in as the user name with "X" as the password, Base64-encoded as
            // Basic credentials.
            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("key:X")), request.Authorization);
            Assert.Contains("sent", request.Body);
            Assert.Contains("System.Exception: cause", request.Body);
        }

        private class Received
        {
            public string Path;
            public string Accept;
            public string Authorization;
            public string Body;
        }

        /// <summary>Runs action against a server on a free 127.0.0.1 port that answers "ok"; returns the requests it received.</summary>
        private static List<Received> WithServer(Action<string> action)
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so
            // HttpListener can bind the same port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();

            var received = new List<Received>();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var serving = Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        // The whole body is read before the response is sent, so the recorded
                        // request is complete.
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            lock (received)
                                received.Add(new Received { Path = context.Request.Url.AbsolutePath, Accept = context.Request.Headers["Accept"], Authorization = context.Request.Headers["Authorization"], Body = reader.ReadToEnd() });
                        context.Response.Close(Encoding.UTF8.GetBytes("ok"), false);
                    }
                }
                catch (Exception) when (!listener.IsListening)
                {
                }
            });
            try
            {
                action(url);
            }
            finally
            {
                listener.Stop();
                // The wait is capped at 5 seconds so a stuck server cannot hang the test.
                serving.Wait(5000);
            }
            // The lock is still needed, because after a timed-out wait the serving task may still
            // be adding.
            lock (received)
                return received.ToList();
        }
    }
}
