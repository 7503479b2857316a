/*
 * Shows a playlist's videos as checkable rows with a live count and total duration of the checked
 * ones, and can open any row's video in a player window. The constructor stores a copy of the
 * incoming playlist, wraps each video in a view model and fills the summary label. The check
 * handlers recompute that label from Items. Download replaces the stored playlist's items with the
 * checked videos and closes with a true dialog result, so PlaylistInfo then holds the user's
 * selection. Once the native handle exists, the minimize and maximize buttons are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using Rennonex.Downloader;
using Rennonex.Localization;
using Rennonex.Common;

namespace Rennonex.Wpf.Xaml
{
    public partial class PlaylistContentWindow : Window, ILocalizableForm
    {
        /// <summary>
        /// Win32 window-style index and the two style bits that OnSourceInitialized clears.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Assigned after InitializeComponent, so select-all handlers that may fire earlier test it
        /// for null.
        /// </summary>
        public List<PlaylistContentItemViewModel> Items { get; }

        public PlaylistInfo PlaylistInfo { get; }

        public PlaylistContentWindow(PlaylistInfo playlistInfo)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it writes to named controls that exist only
            // after it.
            ApplyCurrentLocalization();

            DataContext = this;
            // Download clears and refills this stored instance, not the playlistInfo argument,
            // which still supplies the title and items below.
            PlaylistInfo = playlistInfo.Copy();

            // Set the title of the window to the title of the playlist.
            Title = playlistInfo.Title;

            Items = new List<PlaylistContentItemViewModel>();

            // Add the items to user view.
            foreach (var item in playlistInfo.Items)
            {
                Items.Add(new PlaylistContentItemViewModel(item));
            }

            // Counts every item whether or not its row starts checked; for items of 60, 120 and 30
            // seconds this formats a count of 3 and 210 seconds.
            LblSelectedItems.Text = string.Format(Strings.ItemsSelectedPlaylistDuration, Items.Count, Items.Sum(i => i.Duration).FormatSeconds());
        }

        private void OnSourceInitialized(object sender, EventArgs e)
        {
            // The native handle exists only from SourceInitialized on, which is why the style is
            // changed here and not in the constructor.
            var handle = new WindowInteropHelper(sender as Window).Handle;
            var value = GetWindowLong(handle, GWL_STYLE);
            // Reads the current style and clears just the two box bits, leaving every other bit as
            // it was.
            SetWindowLong(handle, GWL_STYLE, value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }

        private void OnButtonDownloadClick(object sender, RoutedEventArgs e)
        {
            // Add selected items.
            PlaylistInfo.Items.Clear();

            // Keeps the checked items in list order; if none are checked the playlist ends up
            // empty and the result is still true.
            foreach (var item in Items.Where(i => i.IsChecked).ToList())
            {
                PlaylistInfo.Items.Add(item.VideoInfo);
            }

            DialogResult = true;
            Close();
        }

        private void OnButtonCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnItemChecked(object sender, RoutedEventArgs e)
        {
            // Update total items and duration.
            List<PlaylistContentItemViewModel> selectedItems = Items.Where(i => i.IsChecked).ToList();

            // Recomputes count and duration over the whole list on every change, not by adding or
            // subtracting the toggled row.
            LblSelectedItems.Text = string.Format(Strings.ItemsSelectedPlaylistDuration, selectedItems.Count, selectedItems.Sum(i => i.Duration).FormatSeconds());
        }

        private void OnItemUnchecked(object sender, RoutedEventArgs e)
        {
            // Update total items and duration.
            List<PlaylistContentItemViewModel> selectedItems = Items.Where(i => i.IsChecked).ToList();

            LblSelectedItems.Text = string.Format(Strings.ItemsSelectedPlaylistDuration, selectedItems.Count, selectedItems.Sum(i => i.Duration).FormatSeconds());
        }

        private void OnSelectAllChecked(object sender, RoutedEventArgs e)
        {
            // Check all items.
            if (Items is null)
            {
                return;
            } else
            {
                foreach (var item in Items)
                {
                    item.IsChecked = true;
                }
            }

            List<PlaylistContentItemViewModel> selectedItems = Items.Where(i => i.IsChecked).ToList();

            // Builds the text by concatenation instead of the ItemsSelectedPlaylistDuration format
            // used by the other handlers.
            LblSelectedItems.Text = $"{selectedItems.Count} {Strings.ItemsSelected}: {selectedItems.Sum(i => i.Duration).FormatSeconds()}";
        }

        private void OnSelectAllUnchecked(object sender, RoutedEventArgs e)
        {
            // Uncheck all items.
            if (Items is null)
            {
                return;
            }
            else
            {
                foreach (var item in Items)
                {
                    item.IsChecked = false;
                }
            }

            List<PlaylistContentItemViewModel> selectedItems = Items.Where(i => i.IsChecked).ToList();

            LblSelectedItems.Text = string.Format(Strings.ItemsSelectedPlaylistDuration, selectedItems.Count, selectedItems.Sum(i => i.Duration).FormatSeconds());
        }

        private void OnPlayClick(object sender, RoutedEventArgs e)
        {
            // Get video info from the video being played.
            VideoInfo videoInfo = (sender as Button).DataContext is PlaylistContentItemViewModel item ? item.VideoInfo : null;

            // If the video info is null, return.
            if (videoInfo is null)
            {
                // Reached when the clicked button's data context is not a playlist row view model.
                return;
            }

            // Find a non-DASH video link of the preferred stream type.
            var playableVideoLink = videoInfo.Links.FirstOrDefault(l => l.IsVideoLink && !l.ToVideoLink().IsDash && l.ToVideoLink().StreamType == VideoStreamType.Mp4);

            // If a playable format is not provided, do not try to play it.
            if (playableVideoLink is null)
            {
                // Nothing happens if the video has only DASH links or no MP4 video link.
                return;
            }

            // Update the link if needed.
            playableVideoLink.UpdateLink();

            // If no thumbnail is found, do not try to find one.
            var thumbnail = videoInfo.Thumbnails.LastOrDefault();

            // If the thumbnail URL is found, we get the URL.
            string thumbnailUrl = null;

            if (thumbnail is not null)
            {
                // Uses the last thumbnail in the list.
                thumbnailUrl = thumbnail.Url;

                int querySeperatorIndex = thumbnailUrl.IndexOf('?');

                // Get the thumbnail url without the query string if there is any.
                if (querySeperatorIndex != -1)
                {
                    // Keeps only the text before the first question mark, so "img.jpg?sz=1"
                    // becomes "img.jpg".
                    thumbnailUrl = thumbnailUrl.Substring(0, querySeperatorIndex);
                }
            }

            string playerSource = playableVideoLink.IsLive ? "" : "";

            // Shown modelessly, so the selection dialog stays usable while the video plays.
            new PlayerWindow(videoInfo.Title, videoInfo.SourceUrl, playableVideoLink.IsLive, playerSource, thumbnailUrl).Show();
        }

        /// <summary>
        /// Sets the text of four fixed controls only; the title and summary label are set
        /// elsewhere.
        /// </summary>
        public void ApplyCurrentLocalization()
        {
            LabelSelectVideos.Text = Strings.SelectVideos;
            BtnCancel.Content = Strings.Cancel;
            CheckBoxSelectAll.Content = Strings.SelectAll;
            BtnDownload.Content = Strings.Download;
        }
    }
}
