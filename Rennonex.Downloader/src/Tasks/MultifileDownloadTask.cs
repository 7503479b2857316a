using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Rennonex.Downloader.Core;

namespace Rennonex.Downloader.Tasks
{
    public sealed class MultifileDownloadTaskObject : DownloadTaskObject
    {
        public List<SinglefileDownloadTaskObject> DownloadTaskObjects { get; private set; }

        public MultifileDownloadTaskObject(string fileName, List<SinglefileDownloadTaskObject> downloadTaskObjects) : base(fileName)
        {
            DownloadTaskObjects = downloadTaskObjects;
        }
    }

    /// <summary>
    /// Downloads several links (e.g. the DASH video and audio) at once, each to its own file with a
    /// segmented Downloader. FileName is the final file the parts are later merged into.
    /// </summary>
    public sealed class MultifileDownloadTask : DownloadTask
    {
        private readonly MultifileDownloadTaskObject _downloadTaskObject;
        /// <summary>
        /// The handle starts signaled, so WaitForCompletion returns at once for a task that was
        /// never started. Start resets it, and the worker sets it again when it ends.
        /// </summary>
        private readonly ManualResetEvent _waitHandle = new ManualResetEvent(true);
        private List<Core.Downloader> _downloaders;
        private bool _enqueue;

        public List<SinglefileDownloadTaskObject> DownloadTaskObjects => _downloadTaskObject.DownloadTaskObjects;

        public override long BytesDownloadedTotal => _downloaders?.Sum(d => d.Transfered) ?? 0L;
        public override long BytesTotal => _downloaders?.Sum(d => d.FileSize) ?? 0L;
        public override long DownloadSpeed => (long)(_downloaders?.Sum(d => d.Rate) ?? 0);
        /// <summary>
        /// For example, 6,000,000 bytes left at 500,000 per second gives 12 seconds.
        /// </summary>
        public override long SecondsRemains => DownloadSpeed > 0 ? (BytesTotal - BytesDownloadedTotal) / DownloadSpeed : 0L;

        public MultifileDownloadTask(IDownloadTaskObject downloadTaskObject)
        {
            // Any other IDownloadTaskObject type throws InvalidCastException here, and an empty
            // list throws on the next line.
            _downloadTaskObject = (MultifileDownloadTaskObject)downloadTaskObject;
            FileName = _downloadTaskObject.FileName;
            Link = DownloadTaskObjects[0].MediaLink;
        }

        public override void Start()
        {
            // The reset comes before RunWorkerAsync so that a waiter cannot slip through after the
            // worker starts. RunWorkerAsync throws InvalidOperationException while the worker is
            // still busy.
            _waitHandle.Reset();
            RunWorkerAsync();
        }

        public override void Stop()
        {
            _downloaders?.ForEach(d => d.Stop());
        }

        public override void Resume()
        {
            Start();
            PausedByNetworkState = false;
        }

        public override void Pause(bool enqueue = false)
        {
            // This is stored before the parts pause, so the worker reports Queued instead of
            // Paused when its loop ends.
            _enqueue = enqueue;
            _downloaders?.ForEach(d => d.Pause());
        }

        public override void UpdateAfterDeserialization()
        {
            // Only a restored task that already has downloaded bytes restarts by itself.
            if (BytesDownloadedTotal > 0)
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
                // Parts are built only on the first run; a resume or a restore reuses them along
                // with their segments.
                if (_downloaders == null)
                {
                    _downloaders = new List<Core.Downloader>();
                    foreach (SinglefileDownloadTaskObject taskObject in DownloadTaskObjects)
                    {
                        // The link is updated before its Url is read for the part.
                        taskObject.MediaLink.UpdateLink();
                        _downloaders.Add(new Core.Downloader(ResourceLocation.FromUrl(taskObject.MediaLink.Url), null, taskObject.FileName, 5));
                    }
                    _downloaders.ForEach(d => DownloadManager.Instance.Add(d, false));
                }
                // Finished parts are not started again, so a resume only restarts the unfinished
                // ones.
                _downloaders.Where(d => d.State != DownloaderState.Ended).ToList().ForEach(d => d.Start());
                NotifyDownloadStateChanged(DownloadState.Downloading);
                while (!_downloaders.All(IsSettled))
                {
                    Thread.Sleep(500);
                    // One failed part stops the others; they keep their segments.
                    if (_downloaders.Any(d => d.State == DownloaderState.EndedWithError))
                        _downloaders.ForEach(d => d.Pause());
                    // For example, 4,000,000 of 10,000,000 bytes gives 40. The product is computed
                    // as a long, so large files do not overflow it.
                    Progress = BytesTotal > 0 ? (int)(BytesDownloadedTotal * 100 / BytesTotal) : 0;
                }
                // An error outranks a cancel, and a cancel outranks completion. Anything else
                // means the parts were paused.
                Core.Downloader failed = _downloaders.FirstOrDefault(d => d.State == DownloaderState.EndedWithError);
                if (failed != null)
                {
                    NotifyDownloadError(new DownloadErrorEventArgs(Rennonex.Downloader.DownloadError.Unknown, failed.LastError));
                    NotifyDownloadStateChanged(DownloadState.Error);
                }
                else if (_downloaders.Any(d => d.State == DownloaderState.Canceled))
                    NotifyDownloadStateChanged(DownloadState.Cancelled);
                else if (_downloaders.All(d => d.State == DownloaderState.Ended))
                {
                    // Progress is set before the event is raised, so IsCompleted is already true
                    // for its handlers.
                    Progress = 100;
                    NotifyDownloadFinished(new DownloadFinishedEventArgs(DownloadState.Completed));
                }
                else
                    NotifyDownloadStateChanged(_enqueue ? DownloadState.Queued : DownloadState.Paused);
            }
            catch (Exception exception)
            {
                NotifyDownloadError(new DownloadErrorEventArgs(Rennonex.Downloader.DownloadError.Unknown, exception));
                NotifyDownloadStateChanged(DownloadState.Error);
            }
            finally
            {
                // The handle is set on every exit, including an exception, so waiters are
                // released.
                _waitHandle.Set();
            }
        }

        private static bool IsSettled(Core.Downloader downloader)
        {
            DownloaderState state = downloader.State;
            return state == DownloaderState.Paused || state == DownloaderState.Ended || state == DownloaderState.EndedWithError || state == DownloaderState.Canceled;
        }

        /// <summary>
        /// Each part is written with its file name and the downloader's info and segments, so a
        /// restored task goes on from the bytes it has.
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
            jsonTextWriter.WritePropertyName("Files");
            jsonTextWriter.WriteStartArray();
            for (int i = 0; i < DownloadTaskObjects.Count; i++)
            {
                // This is null before the first run, and in that case only the file names are
                // written.
                Core.Downloader downloader = _downloaders?[i];
                jsonTextWriter.WriteStartObject();
                jsonTextWriter.WritePropertyName("FileName");
                jsonTextWriter.WriteValue(DownloadTaskObjects[i].FileName);
                if (downloader != null)
                {
                    jsonTextWriter.WritePropertyName("State");
                    // The state is written as a byte, and ReadFile reads it back as an integer
                    // cast through byte.
                    jsonTextWriter.WriteValue((byte)downloader.State);
                    if (downloader.RemoteFileInfo != null)
                    {
                        jsonTextWriter.WritePropertyName("RemoteFileInfo");
                        downloader.RemoteFileInfo.WriteJson(jsonTextWriter);
                    }
                    jsonTextWriter.WritePropertyName("Segments");
                    jsonTextWriter.WriteStartArray();
                    downloader.Segments.ForEach(s => s.WriteJson(jsonTextWriter));
                    jsonTextWriter.WriteEndArray();
                }
                jsonTextWriter.WriteEndObject();
            }
            jsonTextWriter.WriteEndArray();
            jsonTextWriter.WriteEndObject();
        }

        public override void ReadJson(JsonTextReader jsonTextReader, MediaLink link)
        {
            List<Core.Downloader> downloaders = new List<Core.Downloader>();
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                    continue;
                string propertyName = (string)jsonTextReader.Value;
                if (propertyName == "Id")
                    Id = Guid.Parse(jsonTextReader.ReadAsString());
                else if (propertyName == "FileName")
                    FileName = jsonTextReader.ReadAsString();
                else if (propertyName == "Files")
                {
                    // This skips the StartArray token, so each read in the loop lands on a part's
                    // StartObject.
                    jsonTextReader.Read();
                    while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndArray)
                        downloaders.Add(ReadFile(jsonTextReader, DownloadTaskObjects[downloaders.Count]));
                }
            }
            // Restored parts are kept only if every part was saved with a state; otherwise they
            // are not used.
            if (downloaders.Count == DownloadTaskObjects.Count && downloaders.All(d => d != null))
                _downloaders = downloaders;
            Progress = BytesTotal > 0 ? (int)(BytesDownloadedTotal * 100 / BytesTotal) : 0;
        }

        /// <summary>
        /// Reads one part from its StartObject to its EndObject; the part's task object takes the
        /// saved file name. Returns null for a part saved before it started.
        /// </summary>
        private Core.Downloader ReadFile(JsonTextReader jsonTextReader, SinglefileDownloadTaskObject taskObject)
        {
            string fileName = taskObject.FileName;
            DownloaderState? state = null;
            RemoteFileInfo remoteFileInfo = null;
            List<Segment> segments = new List<Segment>();
            while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndObject)
            {
                if (jsonTextReader.TokenType != JsonToken.PropertyName)
                    continue;
                string propertyName = (string)jsonTextReader.Value;
                if (propertyName == "FileName")
                    fileName = jsonTextReader.ReadAsString();
                else if (propertyName == "State")
                    state = (DownloaderState)(byte)jsonTextReader.ReadAsInt32().Value;
                else if (propertyName == "RemoteFileInfo")
                {
                    // StartObject, "class", then the class name; the object reads the rest.
                    jsonTextReader.Read();
                    jsonTextReader.Read();
                    jsonTextReader.ReadAsString();
                    remoteFileInfo = new RemoteFileInfo();
                    remoteFileInfo.ReadJson(jsonTextReader);
                }
                else if (propertyName == "Segments")
                {
                    // This skips the StartArray token, so each read in the loop lands on a
                    // segment's StartObject.
                    jsonTextReader.Read();
                    while (jsonTextReader.Read() && jsonTextReader.TokenType != JsonToken.EndArray)
                    {
                        // As with RemoteFileInfo, the first property name and its value are read
                        // here, and Segment.ReadJson reads the rest.
                        jsonTextReader.Read();
                        jsonTextReader.ReadAsString();
                        Segment segment = new Segment();
                        segment.ReadJson(jsonTextReader);
                        segments.Add(segment);
                    }
                }
            }
            // The part's task object is replaced so that it carries the saved file name and the
            // bytes already transferred across its segments.
            DownloadTaskObjects[DownloadTaskObjects.IndexOf(taskObject)] = new SinglefileDownloadTaskObject(taskObject.MediaLink, fileName, segments.Sum(s => s.Transfered));
            // A part saved before its first run has no state, and its null makes ReadJson discard
            // every restored part.
            if (state == null)
                return null;
            Core.Downloader downloader = new Core.Downloader(ResourceLocation.FromUrl(taskObject.MediaLink.Url), null, fileName, segments, state.Value, remoteFileInfo, 5, DateTime.Now);
            DownloadManager.Instance.Add(downloader, false);
            return downloader;
        }
    }
}
