/*
 * Completion handlers for background loads of a playlist's videos share one PlaylistLoadState.
 * Each successful result goes into a concurrent bag, the countdown event is signalled once per
 * finished load, progress is reported as a percentage of the initial count, and one semaphore slot
 * is released. PlaylistItemState adds an index so that the first item also fills the playlist's
 * title, description and thumbnails and raises a preview event.
 */
using Ionic.Zip;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Rennonex.Downloader.Tasks;
using Rennonex.Downloader.Utils;

namespace Rennonex.Downloader.Providers
{
    public partial class YouTubeDownloadProvider : DownloadProvider
    {
        private sealed partial class PlaylistLoadState
        {
            /// <summary>
            /// Collects a loaded video and reports the overall progress.
            /// </summary>
            internal void OnVideoInfoLoaded(object sender, RunWorkerCompletedEventArgs args)
            {
                // Failed or cancelled loads are not collected, but still count as finished below.
                if (args.Error == null && !args.Cancelled)
                {
                    this.playlistItems.Add((VideoInfo)args.Result);
                }

                // Signal throws once the count has reached zero, so it is only called while the
                // event is not yet set.
                if (!this.countdownEvent.IsSet)
                {
                    this.countdownEvent.Signal();
                }

                // For example, InitialCount 40 and CurrentCount 30 give 10 completed loads.
                int completed = this.countdownEvent.InitialCount - this.countdownEvent.CurrentCount;

                if (this.provider.IsBusy)
                {
                    try
                    {
                        // Float division keeps the divisor from truncating to zero under 100
                        // items: 10 / (40 / 100f) = 10 / 0.4 = 25 percent.
                        this.provider.ReportProgress((int)(completed / (this.countdownEvent.InitialCount / 100f)));
                    }
                    catch
                    {
                    }
                }

                // The slot is returned whatever the outcome, because the empty catch lets any
                // reporting error pass.
                this.gate.Release();
            }
        }

        private sealed partial class PlaylistLoadState
        {
            /// <summary>
            /// A bag keeps no order, so collected videos are not in playlist order.
            /// </summary>
            public ConcurrentBag<VideoInfo> playlistItems;
            public PlaylistInfo playlistInfo;
            public YouTubeDownloadProvider provider;
            public CountdownEvent countdownEvent;
            /// <summary>
            /// One slot is released per completed load.
            /// </summary>
            public SemaphoreSlim gate;
        }

        private sealed class PlaylistItemState
        {
            public int index;
            public PlaylistLoadState state;

            /// <summary>
            /// Collects a loaded playlist item, previews the playlist from the first item and reports the overall progress.
            /// </summary>
            internal void OnPlaylistItemLoaded(object sender, RunWorkerCompletedEventArgs args)
            {
                if (args.Error == null && !args.Cancelled)
                {
                    VideoInfo videoInfo = (VideoInfo)args.Result;
                    this.state.playlistItems.Add(videoInfo);

                    // Only the item at index 0 sets the playlist info before the preview event is
                    // raised.
                    if (this.index == 0)
                    {
                        this.state.playlistInfo.Title = videoInfo.Title;
                        this.state.playlistInfo.Description = videoInfo.Description;
                        this.state.playlistInfo.Thumbnails = videoInfo.Thumbnails;
                        this.state.provider.RaisePreviewPlaylistInfoEvent(this.state.playlistInfo);
                    }
                }

                if (!this.state.countdownEvent.IsSet)
                {
                    this.state.countdownEvent.Signal();
                }

                int completed = this.state.countdownEvent.InitialCount - this.state.countdownEvent.CurrentCount;

                if (this.state.provider.IsBusy)
                {
                    try
                    {
                        this.state.provider.ReportProgress((int)(completed / (this.state.countdownEvent.InitialCount / 100f)));
                    }
                    catch
                    {
                    }
                }

                // As with the video handler, the slot is released even after errors.
                this.state.gate.Release();
            }
        }
    }
}
