/*
 * Base for providers whose download runs on a background worker: ReceiveMediaInfo stores an
 * optional video-or-playlist preference and starts the worker with one URL, or a URL array, as its
 * argument. Subclasses raise PreviewPlaylistInfo and use the page-text helpers.
 */
using Rennonex.Common;
using Rennonex.Debug;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web;

namespace Rennonex.Downloader.Providers
{
    public abstract class DownloadProvider : BackgroundWorker
    {
        public abstract string VideoUrlPattern { get; }
        public abstract string PlaylistUrlPattern { get; }
        public event EventHandler<PlaylistInfo> PreviewPlaylistInfo;
        protected VideoOrPlaylistChoice? VideoOrPlaylistPreference;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RaisePreviewPlaylistInfoEvent(PlaylistInfo playlistInfo)
        {
            PreviewPlaylistInfo?.Invoke(this, playlistInfo);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DownloadProvider()
        {
            WorkerSupportsCancellation = true;
            WorkerReportsProgress = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveMediaInfo(string url, VideoOrPlaylistChoice? videoOrPlaylistPreference)
        {
            Log.Info("ReceiveMediaInfo received. URL=" + url + (videoOrPlaylistPreference != null ? $", formatPreferences={videoOrPlaylistPreference}" : string.Empty));
            // The preference is stored before the worker starts so the background work can read
            // it; the array overload leaves any earlier preference in place.
            VideoOrPlaylistPreference = videoOrPlaylistPreference;
            // RunWorkerAsync throws InvalidOperationException if the worker is already busy.
            RunWorkerAsync(url);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReceiveMediaInfo(string[] urls)
        {
            RunWorkerAsync(urls);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual string GetMediaTitle(string pageData)
        {
            if (string.IsNullOrEmpty(pageData))
                throw new ArgumentNullException("pageData");

            return pageData.JustAfter("<title>", "</title>");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string UnescapeHtmlEntities(string givenString)
        {
            if (string.IsNullOrEmpty(givenString))
                return string.Empty;
            return HttpUtility.UrlDecode(givenString.Replace("%", "%25").Replace("+", "%2B").Replace("\\x", "%").Replace("\\u", "%u"));
        }
    }
}
