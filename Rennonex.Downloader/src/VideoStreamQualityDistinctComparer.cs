/*
 * Treats two video links as equal when their stream quality matches, so Distinct with this
 * comparer keeps only the first link of each quality; hashing uses the same property to stay
 * consistent.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Rennonex.Downloader
{
    class VideoStreamQualityDistinctComparer : IEqualityComparer<VideoLink>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(VideoLink x, VideoLink y)
        {
            return x.VideoStreamQuality == y.VideoStreamQuality;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHashCode(VideoLink obj)
        {
            return obj.VideoStreamQuality.GetHashCode();
        }
    }
}
