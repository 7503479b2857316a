using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using Newtonsoft.Json;

namespace Rennonex.Downloader.Tasks
{
    /// <summary>
    /// Holds no resume offset, because the recording always appends to the file.
    /// </summary>
    public sealed class StreamRecordingTaskObject : DownloadTaskObject
    {
        public IMediaLink MediaLink { get; private set; }

        public StreamRecordingTaskObject(IMediaLink mediaLink, string fileName) : base(fileName)
        {
            MediaLink = mediaLink;
        }
    }

    /// <summary>
    /// The UserState of a recording's ProgressChanged: recorded seconds and bytes so far.
    /// </summary>
    public class StreamRecordingTaskProgressObject
    {
        public int Duration { get; set; }
        public long Length { get; set; }
    }

    /// <summary>
    /// Records an HLS live stream: polls the media playlist and appends each new segment to the
    /// file until Stop (or Pause) is asked for or the playlist ends.
    /// </summary>
    public sealed class StreamRecordingTask : DownloadTask
    {
        /// <summary>
        /// Starts set so a wait before any run returns at once. Start resets it and the worker's
        /// finally block sets it again.
        /// </summary>
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(true);
        /// <summary>
        /// Stop sets this to end the wait between playlist polls early. A Set with no waiter stays
        /// pending and ends the next wait at once.
        /// </summary>
        private readonly AutoResetEvent _stopEvent = new AutoResetEvent(false);
        private bool _pause;
        private bool _enqueue;
        /// <summary>
        /// Accumulates across runs and restores. Start never resets it.
        /// </summary>
        private double _duration;

        public StreamRecordingTask(IDownloadTaskObject downloadTaskObject)
        {
            StreamRecordingTaskObject taskObject = (StreamRecordingTaskObject)downloadTaskObject;
            Link = taskObject.MediaLink;
            FileName = taskObject.FileName;
        }

        public override void Start()
        {
            _pause = false;
            _waitHandle.Reset();
            RunWorkerAsync();
        }

        public override void Stop()
        {
            // Cancellation is requested before the event is set, so the woken loop already sees
            // CancellationPending and exits.
            CancelAsync();
            _stopEvent.Set();
        }

        public override void Resume()
        {
            Start();
            PausedByNetworkState = false;
        }

        public override void Pause(bool enqueue = false)
        {
            // The flag must be set before Stop, otherwise the worker would report Completed
            // instead of Paused or Queued.
            _pause = true;
            _enqueue = enqueue;
            Stop();
        }

        /// <summary>
        /// Every restored recording starts again and appends to its existing file.
        /// </summary>
        public override void UpdateAfterDeserialization()
        {
            Start();
        }

        public override void WaitForCompletion(int timeout = -1)
        {
            _waitHandle.WaitOne(timeout);
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            try
            {
                // A live link from the master playlist may carry the variant's tag lines after its address.
                Uri playlistUri = new Uri(Link.Url.Split('\n')[0].Trim());
                // Starting at -1 means every segment of the first playlist is taken, including
                // sequence 0.
                long lastSequence = -1;
                bool ended = false;
                NotifyDownloadStateChanged(DownloadState.Recording);
                using (WebClient client = new WebClient())
                using (FileStream file = new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    while (!CancellationPending && !ended)
                    {
                        string[] lines = client.DownloadString(playlistUri).Split('\n');
                        // Without the tag, numbering starts at 0. Each segment line adds 1, so
                        // with MEDIA-SEQUENCE:100 three segments are 100, 101 and 102. On the next
                        // poll only numbers above 102 are written.
                        long sequence = 0;
                        // Without the tag the wait between polls is 2 / 2 = 1 second.
                        double targetDuration = 2, segmentDuration = 0;
                        foreach (string rawLine in lines)
                        {
                            string line = rawLine.Trim();
                            // The Substring offsets are the prefix lengths: 22 for both long tags
                            // and 8 for "#EXTINF:".
                            if (line.StartsWith("#EXT-X-MEDIA-SEQUENCE:"))
                                sequence = long.Parse(line.Substring(22));
                            else if (line.StartsWith("#EXT-X-TARGETDURATION:"))
                                targetDuration = double.Parse(line.Substring(22), CultureInfo.InvariantCulture);
                            else if (line.StartsWith("#EXTINF:"))
                                segmentDuration = double.Parse(line.Substring(8).Split(',')[0], CultureInfo.InvariantCulture);
                            else if (line == "#EXT-X-ENDLIST")
                                ended = true;
                            else if (line.Length > 0 && !line.StartsWith("#"))
                            {
                                // Cancellation is also checked per segment, so a Stop takes effect
                                // between segment downloads and not only at the next poll.
                                if (sequence > lastSequence && !CancellationPending)
                                {
                                    byte[] data = client.DownloadData(new Uri(playlistUri, line));
                                    file.Write(data, 0, data.Length);
                                    // The data is flushed after each segment so that readers
                                    // sharing the file, which FileShare.Read allows, see whole
                                    // segments.
                                    file.Flush();
                                    lastSequence = sequence;
                                    _duration += segmentDuration;
                                    // Because the file is opened for append, this includes bytes
                                    // written in earlier runs.
                                    BytesDownloadedTotal = file.Length;
                                    StreamRecordingTaskProgressObject progress = new StreamRecordingTaskProgressObject { Duration = (int)_duration, Length = file.Length };
                                    Raise(() => OnProgressChanged(new ProgressChangedEventArgs(0, progress)));
                                }
                                sequence++;
                            }
                        }
                        // Waits half the target duration, so 6 seconds gives a 3 second wait.
                        // After ENDLIST the loop ends without waiting.
                        if (!ended)
                            _stopEvent.WaitOne(TimeSpan.FromSeconds(targetDuration / 2));
                    }
                }
                // A Stop without a pause and a playlist end are both reported as Completed with
                // Progress 100.
                if (_pause)
                    NotifyDownloadStateChanged(_enqueue ? DownloadState.Queued : DownloadState.Paused);
                else
                {
                    Progress = 100;
                    NotifyDownloadFinished(new DownloadFinishedEventArgs(DownloadState.Completed));
                }
            }
            catch (Exception exception)
            {
                // Network, parse and file errors are all reported here, so the worker itself
                // completes without an exception.
                NotifyDownloadError(new DownloadErrorEventArgs(Rennonex.Downloader.DownloadError.Unknown, exception));
                NotifyDownloadStateChanged(DownloadState.Error);
            }
            finally
            {
                // Releases WaitForCompletion on every path, including errors.
                _waitHandle.Set();
            }
        }

        /// <summary>
        /// The link is not written. ReadJson takes it from its caller.
        /// </summary>
        public override void WriteJson(JsonTextWriter jsonTextWriter)
        {
            jsonTextWriter.WriteStartObject();
            jsonTextWriter.WritePropertyName("Type");
            jsonTextWriter.WriteValue(GetType().ToString());
            jsonTextWriter.WritePropertyName("Id");
            jsonTextWriter.WriteValue(Id.ToString());
            jsonTextWriter.WritePropertyName("FileName");
            jsonTextWriter.WriteValue(FileName);
            jsonTextWriter.WritePropertyName("Duration");
            jsonTextWriter.WriteValue(_duration);
            jsonTextWriter.WriteEndObject();
        }

        public override void ReadJson(JsonTextReader jsonTextReader, MediaLink link)
        {
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                    continue;
                string propertyName = (string)jsonTextReader.Value;
                if (propertyName == "Id")
                    Id = Guid.Parse(jsonTextReader.ReadAsString());
                else if (propertyName == "FileName")
                    FileName = jsonTextReader.ReadAsString();
                else if (propertyName == "Duration")
                    _duration = jsonTextReader.ReadAsDouble() ?? 0;
            }
            // A null link keeps the one set by the constructor.
            if (link != null)
                Link = link;
        }
    }
}
