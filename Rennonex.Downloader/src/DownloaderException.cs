using System;

namespace Rennonex.Downloader
{
    public class DownloaderException : ApplicationException
    {
        /// <summary>
        /// Stays at its default value when built from a message only.
        /// </summary>
        public DownloadError DownloadError { get; private set; }

        public DownloaderException(DownloadError downloadError) : base()
        {
            DownloadError = downloadError;
        }

        public DownloaderException(string message) : base(message)
        {
        }

        public DownloaderException(DownloadError downloadError, string message) : base (message)
        {
            DownloadError = downloadError;
        }
    }
}
