using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Rennonex.Downloader.Core
{
    public enum DownloaderState : byte
    {
        NeedToPrepare,
        Preparing,
        Working,
        Pausing,
        Paused,
        Ended,
        EndedWithError,
        Canceled
    }

    public class ResourceLocation
    {
        public string URL { get; set; }

        public static ResourceLocation FromUrl(string url)
        {
            return new ResourceLocation { URL = url };
        }
    }

    public class DownloadManager
    {
        private readonly List<Downloader> _downloads = new List<Downloader>();

        public static DownloadManager Instance { get; } = new DownloadManager();

        public void Add(Downloader downloader, bool autoStart)
        {
            lock (_downloads)
                _downloads.Add(downloader);
            if (autoStart)
                downloader.Start();
        }
    }

    /// <summary>
    /// Downloads one resource in segments over HTTP Range requests, each segment a thread writing
    /// its range of the local file. Pause keeps the segments, so Start goes on from their positions.
    /// </summary>
    public class Downloader
    {
        /// <summary>
        /// Segments are kept at least this size: a 1 MiB file asked for 8 segments gets 1 MiB / 256
        /// KiB = 4 of them.
        /// </summary>
        private const int MinSegmentSize = 256 * 1024;

        private readonly ResourceLocation _location;
        private readonly int _segmentCount;
        /// <summary>
        /// The calling thread sets these flags. Run and the segment threads read them, and volatile
        /// lets them see the change without a lock.
        /// </summary>
        private volatile bool _pauseRequested;
        private volatile bool _stopRequested;
        private Thread _thread;
        private DownloaderState _state;

        public event EventHandler StateChanged;
        public event EventHandler InfoReceived;

        public string LocalFile { get; }
        public List<Segment> Segments { get; }
        public RemoteFileInfo RemoteFileInfo { get; private set; }
        public DateTime CreatedDateTime { get; }
        public Exception LastError { get; private set; }
        public double Rate { get; private set; }

        public DownloaderState State
        {
            get { return _state; }
            // The event is raised on the thread that sets the state, often the worker thread, and
            // it fires even when the value does not change.
            private set
            {
                _state = value;
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public long FileSize => RemoteFileInfo?.FileSize ?? 0;
        public long Transfered => Segments.Sum(s => s.Transfered);
        public double Progress => FileSize > 0 ? Transfered * 100.0 / FileSize : 0;
        /// <summary>
        /// With 10,000,000 bytes left at a Rate of 1,000,000 per second, this is 10 s. It is zero
        /// while Rate is 0, as it is before the first sample and after Run ends.
        /// </summary>
        public TimeSpan Left => Rate > 0 ? TimeSpan.FromSeconds((FileSize - Transfered) / Rate) : TimeSpan.Zero;

        public Downloader(ResourceLocation location, ResourceLocation[] mirrors, string localFile, int segmentCount)
            : this(location, mirrors, localFile, new List<Segment>(), DownloaderState.NeedToPrepare, null, segmentCount, DateTime.Now)
        {
        }

        /// <summary>
        /// Restores a saved download. A non-null remoteFileInfo skips the probe, and an empty
        /// segment list makes Run split the file again.
        /// </summary>
        public Downloader(ResourceLocation location, ResourceLocation[] mirrors, string localFile, List<Segment> segments,
            DownloaderState state, RemoteFileInfo remoteFileInfo, int segmentCount, DateTime createdDateTime)
        {
            _location = location;
            LocalFile = localFile;
            Segments = segments;
            _state = state;
            RemoteFileInfo = remoteFileInfo;
            _segmentCount = segmentCount;
            CreatedDateTime = createdDateTime;
        }

        /// <summary>
        /// Does nothing while the worker thread is alive. The flags and the error are cleared so a
        /// paused or failed download can run again from its segment positions.
        /// </summary>
        public void Start()
        {
            if (_thread != null && _thread.IsAlive)
                return;
            _pauseRequested = _stopRequested = false;
            LastError = null;
            State = DownloaderState.Preparing;
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public void Pause()
        {
            // The flag is set before the requests are aborted, so each segment's catch sees
            // Interrupted and does not record the abort as an error.
            if (State != DownloaderState.Preparing && State != DownloaderState.Working)
                return;
            _pauseRequested = true;
            State = DownloaderState.Pausing;
            AbortRequests();
        }

        /// <summary>
        /// While the worker runs, Run sets Canceled itself when it ends. Otherwise the state is set
        /// here, but a finished download stays Ended.
        /// </summary>
        public void Stop()
        {
            if (_thread != null && _thread.IsAlive)
            {
                _stopRequested = true;
                AbortRequests();
            }
            else if (State != DownloaderState.Ended)
                State = DownloaderState.Canceled;
        }

        /// <summary>
        /// A stored error also counts, so one failing segment stops the others.
        /// </summary>
        private bool Interrupted => _pauseRequested || _stopRequested || LastError != null;

        private void AbortRequests()
        {
            // Iterates a copy, because Run may be adding segments while Pause or Stop calls this.
            foreach (Segment segment in Segments.ToList())
                segment.Request?.Abort();
        }

        private HttpWebRequest CreateRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_location.URL);
            // The default of two connections per host would hold back all but two segments.
            request.ServicePoint.ConnectionLimit = Math.Max(request.ServicePoint.ConnectionLimit, 32);
            return request;
        }

        private void Run()
        {
            try
            {
                // The probe runs only when no info was restored, and InfoReceived is raised on the
                // worker thread.
                if (RemoteFileInfo == null)
                {
                    RemoteFileInfo = Probe();
                    InfoReceived?.Invoke(this, EventArgs.Empty);
                }
                if (Segments.Count == 0)
                    CreateSegments();
                // Skipped when Pause was already called, so the Pausing state is not overwritten.
                if (!Interrupted)
                    State = DownloaderState.Working;
                // The file is truncated only when nothing is transferred yet. Otherwise the
                // written bytes are kept and resumed segments write at their positions.
                using (FileStream file = new FileStream(LocalFile, Transfered == 0 ? FileMode.Create : FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                    // Only unfinished segments get a thread. All of them share this one stream,
                    // and the lock in RunSegment serialises the seek and the write.
                    List<Thread> threads = Segments.Where(s => !s.IsDone).Select(s => new Thread(() => RunSegment(s, file)) { IsBackground = true }).ToList();
                    threads.ForEach(t => t.Start());
                    long lastTransfered = Transfered;
                    DateTime lastTime = DateTime.Now;
                    foreach (Thread thread in threads)
                    {
                        // Threads are joined in turn. While one is waiting, Rate is sampled every
                        // second as bytes per interval: 524,288 bytes in 1.0 s gives 524,288.
                        while (!thread.Join(1000))
                        {
                            DateTime now = DateTime.Now;
                            long transfered = Transfered;
                            Rate = (transfered - lastTransfered) / (now - lastTime).TotalSeconds;
                            lastTransfered = transfered;
                            lastTime = now;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The first error is kept, since a segment may already have stored one.
                if (LastError == null)
                    LastError = e;
            }
            // Stop wins over completion, and completion wins over Pause. A pause that arrives
            // after the last byte still ends as Ended.
            Rate = 0;
            if (_stopRequested)
                State = DownloaderState.Canceled;
            else if (Segments.Count > 0 && Segments.All(s => s.IsDone))
                State = DownloaderState.Ended;
            else if (_pauseRequested)
                State = DownloaderState.Paused;
            else
            {
                // Reached when a known-size segment got a 0-byte read before its end without any
                // exception.
                LastError = LastError ?? new IOException("The connection closed before the end of " + _location.URL);
                State = DownloaderState.EndedWithError;
            }
        }

        /// <summary>
        /// A one-byte range request: a 206 answer gives the size in Content-Range and shows that
        /// ranges are served.
        /// </summary>
        private RemoteFileInfo Probe()
        {
            // The answer "bytes 0-0/12345" gives 12345 from the text after the last '/'. Without
            // range support, ContentLength is used instead, and it can be -1 when the server sends
            // no length.
            HttpWebRequest request = CreateRequest();
            request.AddRange(0L, 0L);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                string contentRange = response.Headers["Content-Range"];
                RemoteFileInfo info = new RemoteFileInfo
                {
                    MimeType = response.ContentType,
                    LastModified = response.LastModified,
                    AcceptRanges = response.StatusCode == HttpStatusCode.PartialContent && contentRange != null
                };
                info.FileSize = info.AcceptRanges ? long.Parse(contentRange.Substring(contentRange.LastIndexOf('/') + 1)) : response.ContentLength;
                // The 200 answer carries the whole body. Aborting drops the connection instead of
                // leaving that body on it.
                if (!info.AcceptRanges)
                    request.Abort();
                return info;
            }
        }

        private void CreateSegments()
        {
            long size = RemoteFileInfo.FileSize;
            // Without ranges, or with a size of 0 or less, there is one segment. A 100 KiB file
            // gives 100 KiB / 256 KiB = 0, which is raised to 1.
            int count = RemoteFileInfo.AcceptRanges && size > 0 ? (int)Math.Max(1, Math.Min(_segmentCount, size / MinSegmentSize)) : 1;
            // The last segment takes the remainder. A size of 1,000,001 split into 4 gives parts
            // of 250,000, and the last part is [750000, 1000001). A size of 0 gives one segment
            // that is done at once, so no thread runs.
            long part = size / count;
            for (int i = 0; i < count; i++)
                Segments.Add(new Segment { StartPosition = i * part, EndPosition = size < 0 ? -1 : i == count - 1 ? size : (i + 1) * part });
        }

        private void RunSegment(Segment segment, FileStream file)
        {
            try
            {
                HttpWebRequest request = CreateRequest();
                // EndPosition is exclusive, hence the -1. A segment with an unknown size requests
                // an open range from its position.
                if (segment.EndPosition > 0)
                    request.AddRange(segment.Position, segment.EndPosition - 1);
                else
                    request.AddRange(segment.Position);
                // The request is stored before the check. A Pause that comes after the check can
                // then abort it, and an earlier Pause stops the segment here.
                segment.Request = request;
                if (Interrupted)
                    return;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    // A server that ignores ranges (then there is one segment) sends the file from its start.
                    if (response.StatusCode == HttpStatusCode.OK)
                        segment.Transfered = 0;
                    byte[] buffer = new byte[64 * 1024];
                    while (!segment.IsDone && !Interrupted)
                    {
                        // The read never passes the segment end: with 10 bytes left, it asks for
                        // 10 at most.
                        int count = segment.EndPosition < 0 ? buffer.Length : (int)Math.Min(buffer.Length, segment.EndPosition - segment.Position);
                        int read = stream.Read(buffer, 0, count);
                        if (read == 0)
                        {
                            // Without a known size the end of the answer is the end of the file.
                            if (segment.EndPosition < 0)
                                RemoteFileInfo.FileSize = segment.EndPosition = segment.Position;
                            // For a known size this leaves the segment unfinished, and Run then
                            // ends with an error.
                            break;
                        }
                        // The seek and the write must be one step, because the segment threads
                        // share the stream.
                        lock (file)
                        {
                            file.Position = segment.Position;
                            file.Write(buffer, 0, read);
                        }
                        // The counter is raised only after the write, so progress never counts
                        // bytes that are not written.
                        segment.Transfered += read;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors caused by Pause or Stop aborting the request are not failures.
                if (!Interrupted)
                {
                    LastError = e;
                    // LastError is set first, so the segments aborted here take their exceptions
                    // as interruptions.
                    AbortRequests();
                }
            }
            finally
            {
                // Cleared so later aborts skip this finished segment.
                segment.Request = null;
            }
        }
    }
}
