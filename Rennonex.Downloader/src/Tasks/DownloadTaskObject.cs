using System;

namespace Rennonex.Downloader.Tasks
{
    /// <summary>
    /// Represents a download task
    /// </summary>
    public class DownloadTaskObject : IDownloadTaskObject
    {
        protected const string c_TaskType = "Type";
        protected const string c_FileName = "FileName";
        protected const string c_BytesRange = "BytesRange";

        /// <summary>
        /// The name of the file.
        /// </summary>
        public string FileName { get; protected set; }

        /// <summary>
        /// Construct an empty instance.
        /// </summary>
        public DownloadTaskObject()
        {
        }

        /// <summary>
        /// Construct an instance for specific file name.
        /// </summary>
        /// <param name="fileName"></param>
        protected DownloadTaskObject(string fileName)
        {
            // Derived types set the name once here; outside code cannot change it afterwards.
            this.FileName = fileName;
        }
    }

    /// <summary>
    /// Represents a download finish event.
    /// </summary>
    public class DownloadFinishedEventArgs : EventArgs
    {
        /// <summary>
        /// Download state.
        /// </summary>
        public DownloadState DownloadState { get; private set; }

        public DownloadFinishedEventArgs(DownloadState downloadState)
        {
            this.DownloadState = downloadState;
        }
    }

    /// <summary>
    /// Represents a download error event.
    /// </summary>
    public class DownloadErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Download error.
        /// </summary>
        public DownloadError DownloadError { get; private set; }

        /// <summary>
        /// The exception that occured effecting the download task.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Construct an instance for specific exception.
        /// </summary>
        /// <param name="exception"></param>
        public DownloadErrorEventArgs(Exception exception = null)
        {
            // Null is allowed when the error has no exception behind it, so handlers must check
            // Exception before using it.
            this.Exception = exception;
        }

        public DownloadErrorEventArgs(DownloadError downloadError, Exception exception) : this(exception)
        {
            this.DownloadError = downloadError;
        }
    }
}
