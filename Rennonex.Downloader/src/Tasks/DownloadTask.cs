using System;
using System.ComponentModel;
using System.Threading;
using Newtonsoft.Json;
using Rennonex.Common;

namespace Rennonex.Downloader.Tasks
{
    public interface IDownloadTaskObject
    {
        string FileName { get; }
    }

    /// <summary>
    /// A download running on a BackgroundWorker. Progress and the download events are raised on the
    /// synchronization context the task was created on (the UI thread), or directly without one.
    /// </summary>
    public abstract class DownloadTask : BackgroundWorker, IJsonSerializable, INotifyPropertyChanged
    {
        /// <summary>
        /// This is captured by the thread that constructs the task. A task built on the UI thread
        /// raises its events there, and one built with no context raises them on the worker thread.
        /// </summary>
        private readonly SynchronizationContext _context = SynchronizationContext.Current;
        private int _progress;

        public event EventHandler<DownloadFinishedEventArgs> DownloadFinished;
        public event EventHandler<DownloadErrorEventArgs> DownloadError;
        public event EventHandler<DownloadState> DownloadStateChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public Guid Id { get; protected set; } = Guid.NewGuid();
        public IMediaLink Link { get; protected set; }
        public string FileName { get; protected set; }
        public bool PausedByNetworkState { get; set; }
        /// <summary>
        /// Any value of 100 or more counts as complete.
        /// </summary>
        public bool IsCompleted => Progress >= 100;

        public virtual long BytesDownloadedTotal { get; protected set; }
        public virtual long DownloadSpeed { get; protected set; }
        public virtual long SecondsRemains { get; protected set; }
        public virtual long BytesTotal { get; protected set; }

        public int Progress
        {
            get { return _progress; }
            protected set
            {
                _progress = value;
                // The value is stored before the event is posted, and every set raises
                // ProgressChanged even when the value is unchanged.
                Raise(() => OnProgressChanged(new ProgressChangedEventArgs(value, null)));
            }
        }

        protected DownloadTask()
        {
            // BackgroundWorker throws InvalidOperationException from ReportProgress or CancelAsync
            // unless these are true.
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
        }

        public abstract void Start();
        public abstract void Stop();
        public abstract void Resume();
        public abstract void Pause(bool enqueue = false);
        public abstract void UpdateAfterDeserialization();
        public abstract void WaitForCompletion(int timeout = -1);
        public abstract void ReadJson(JsonTextReader jsonTextReader, MediaLink link);
        public abstract void WriteJson(JsonTextWriter jsonTextWriter);

        public virtual void ReadJson(JsonTextReader jsonTextReader)
        {
            ReadJson(jsonTextReader, null);
        }

        protected void Raise(Action action)
        {
            // Post returns at once, so a handler sees the task as it is when the handler runs, not
            // as it was when the event was raised.
            if (_context != null)
                _context.Post(_ => action(), null);
            else
                action();
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            Raise(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
        }

        protected void NotifyDownloadStateChanged(DownloadState state)
        {
            Raise(() => DownloadStateChanged?.Invoke(this, state));
        }

        protected void NotifyDownloadFinished(DownloadFinishedEventArgs args)
        {
            Raise(() => DownloadFinished?.Invoke(this, args));
        }

        protected void NotifyDownloadError(DownloadErrorEventArgs args)
        {
            Raise(() => DownloadError?.Invoke(this, args));
        }
    }
}
