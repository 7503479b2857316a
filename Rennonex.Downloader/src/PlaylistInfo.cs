/*
 * Describes a playlist as media whose duration is the total of its videos, and copies it with its
 * own item list that holds the same VideoInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennonex.Downloader
{
    public class PlaylistInfo : MediaInfo
    {
        public string ChannelTitle;

        public List<VideoInfo> Items;

        public override MediaType MediaType
        {
            get
            {
                return MediaType.Playlist;
            }
        }

        public override int Duration
        {
            get
            {
                // A null Items list counts as 0; items lasting 30 and 45 give 75.
                return Items?.Sum(i => i.Duration) ?? 0;
            }
        }

        public PlaylistInfo() : base() { }

        public PlaylistInfo(bool fromWebSide) : base(fromWebSide) { }

        public override string ToString()
        {
            return Title;
        }

        public PlaylistInfo Copy()
        {
            var copyMediaInfo = (PlaylistInfo)this.MemberwiseClone();
            // MemberwiseClone shares the original list, so the copy gets a new one that can change
            // without touching the source's list.
            copyMediaInfo.Items = new List<VideoInfo>(this.Items.Count);
            copyMediaInfo.Items.AddRange(this.Items);
            return copyMediaInfo;
        }
    }
}
