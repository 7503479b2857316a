/*
 * Wraps a Downloader.DownloadState value in EventArgs so it can travel as event data.
 */
using System;

namespace Rennonex
{
    public class DownloadStateEventArgs : EventArgs
    {
        public DownloadStateEventArgs(Downloader.DownloadState state)
        {
            State = state;
        }

        /// <summary>
        /// Public setter lets any holder replace the state after construction.
        /// </summary>
        public Downloader.DownloadState State { get; set; }
    }
}
