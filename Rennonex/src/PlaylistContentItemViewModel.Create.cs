using System.Linq;
using Rennonex.Downloader;

namespace Rennonex
{
    public partial class PlaylistContentItemViewModel
    {
        /// <summary>
        /// Every item starts checked, as the window counts the whole playlist at first.
        /// </summary>
        public PlaylistContentItemViewModel(VideoInfo videoInfo)
        {
            VideoInfo = videoInfo;
            Name = videoInfo.Title;
            Duration = videoInfo.Duration;
            ThumbnailUrl = videoInfo.Thumbnails?.LastOrDefault()?.Url;
            _isChecked = true;
        }
    }
}
