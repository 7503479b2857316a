using System.Collections.Generic;
using System.Linq;
using Rennonex.Downloader;

namespace Rennonex
{
    public partial class PlaylistDownloadItem
    {
        /// <summary>
        /// A new playlist; the caller adds its items.
        /// </summary>
        public PlaylistDownloadItem(PlaylistInfo playlistInfo, PlaylistFolderOptions? playlistFolderOption)
        {
            MediaInfo = playlistInfo;
            Name = playlistInfo.Title;
            PlaylistFolderOption = playlistFolderOption;
            Items.CollectionChanged += OnItemsChanged;
        }

        public PlaylistDownloadItem(DataObject dataObject) : base(dataObject)
        {
            PlaylistFolderOption = (PlaylistFolderOptions?)dataObject.PlaylistFolderOption;
            foreach (var item in dataObject.Items)
            {
                Items.Add(item);
            }
            // Attached after the restored items, whose size is already in the saved size.
            Items.CollectionChanged += OnItemsChanged;
            MediaInfo = new PlaylistInfo { Title = dataObject.MediaTitle, SourceUrl = dataObject.SourceUrl, Items = Items.Select(i => (VideoInfo)i.MediaInfo).ToList() };
        }
    }
}
