using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BrightIdeasSoftware;
using Rennonex.Ads;
using Rennonex.Common;
using Rennonex.Controls.TooltipEx;
using Rennonex.Converter;
using Rennonex.Debug;
using Rennonex.Downloader;
using Rennonex.Downloader.Providers;
using Rennonex.License;
using Rennonex.Localization;
using Rennonex.Wpf.Xaml;

namespace Rennonex
{
    /// <summary>
    /// The main window: the link box, the analysed media with its qualities and formats, and the
    /// download list.
    /// </summary>
    public class MainWindow : Form
    {
        /// <summary>
        /// Formats made by converting an audio stream. For these the quality box is disabled and
        /// files go to the audio folder.
        /// </summary>
        private static readonly string[] AudioFormats = { "MP3", "AAC" };
        /// <summary>
        /// The position of the bulk window's format choice picks the entry here.
        /// </summary>
        private static readonly string[] BulkFormats = { "MP3", "MP4", "WEBM", "FLV", "AAC" };

        private readonly TextBox textBoxLink = new TextBox { Left = 50, Top = 8, Width = 520, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private readonly ComboBox comboBoxVideoOrPlaylist = new ComboBox { Left = 580, Top = 7, Width = 100, DropDownStyle = ComboBoxStyle.DropDownList, Enabled = false, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly Button buttonAnalyze = new Button { Text = "Analyze", Left = 690, Top = 6, Width = 90, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly Panel panelVideoOrPlaylistTooltip = new Panel { Left = 480, Top = 56, Size = new Size(302, 102), BorderStyle = BorderStyle.FixedSingle, Visible = false, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly PictureBox pictureBoxThumbnail = new PictureBox { Left = 8, Top = 38, Size = new Size(120, 68), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
        private readonly Label labelTitle = new Label { Left = 136, Top = 40, Width = 640, AutoEllipsis = true, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
        private readonly Label labelDuration = new Label { Left = 136, Top = 62, Width = 200 };
        private readonly ComboBox comboBoxQuality = new ComboBox { Left = 136, Top = 84, Width = 110, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ComboBox comboBoxFormat = new ComboBox { Left = 252, Top = 84, Width = 90, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly Button buttonSubtitles = new Button { Text = "Subtitles...", Left = 348, Top = 83, Width = 90, Enabled = false };
        private readonly Button buttonDownload = new Button { Text = Strings.Download, Left = 444, Top = 83, Width = 100, Enabled = false };
        private readonly ProgressBar progressBarAnalyze = new ProgressBar { Left = 552, Top = 86, Width = 228, Height = 18, Visible = false, Anchor = AnchorStyles.Top | AnchorStyles.Right };
        private readonly TreeListView treeListView = new TreeListView { Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripStatusLabel licenseLabel = new ToolStripStatusLabel { IsLink = true };
        private readonly NotifyIcon notifyIcon = new NotifyIcon();
        private readonly TooltipEx titleTooltip;

        /// <summary>
        /// The analysed video, or the playlist items the user chose.
        /// </summary>
        private MediaInfo _mediaInfo;
        /// <summary>
        /// Set by the Exit menu so the close skips the close-action setting. It is reset on every
        /// user close.
        /// </summary>
        private bool _exiting;

        public MainWindow()
        {
            InitializeComponent();
            titleTooltip = new TooltipEx(labelTitle);

            DownloadItemViewModel.Initialize(this, treeListView);
            // An item can be in both lists. Distinct subscribes it once, so its status is not
            // shown twice.
            foreach (var downloadItem in DownloadItemViewModel.Instance.Downloads.Concat(DownloadItemViewModel.Instance.DownloadsFlatten).Distinct())
            {
                downloadItem.RaiseSetStatus += SetStatus;
            }

            // Any settings change makes the download queue be evaluated again.
            Settings.Instance.SettingsChanged += (sender, args) => DownloadItemViewModel.Instance.UpdateQueue();

            if (!LicenseHelper.IsGenuine && !LicenseHelper.IsTrialActivated)
            {
                SetStatusStrip("Free version: upgrade to Pro");
                // The ad waits for Shown because the window is not on screen yet while the
                // constructor runs.
                Shown += (sender, args) => AdsHelper.ShowRightAd();
            }
        }

        /// <summary>
        /// Opens a page, file or folder with the program the system has for it.
        /// </summary>
        public static void RunDefaultApp(string target, bool waitForExit, bool hidden)
        {
            try
            {
                var process = Process.Start(new ProcessStartInfo(target) { UseShellExecute = true, WindowStyle = hidden ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal });
                if (waitForExit)
                {
                    // With UseShellExecute, Process.Start can return null when no new process is
                    // started, so there may be nothing to wait for.
                    process?.WaitForExit();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; the caller carries on.
                Log.Error("Failed to open " + target + ": " + e.Message, e);
            }
        }

        /// <summary>
        /// Shows the state of the download that raised it in the status strip.
        /// </summary>
        public void SetStatus(object sender, DownloadStateEventArgs args)
        {
            var downloadItem = sender as DownloadItem;
            // A sender that is not a DownloadItem shows only the state name.
            ShowStatus(downloadItem == null ? args.State.ToString() : downloadItem.Name + ": " + downloadItem.GetDownloadStatus());
        }

        /// <summary>
        /// Sets the licence part of the status strip.
        /// </summary>
        public void SetStatusStrip(string text)
        {
            // Downloads raise their status from worker threads, and controls may be changed only
            // on the UI thread.
            if (InvokeRequired)
            {
                this.ExecuteOnUiThread(() => licenseLabel.Text = text);
                return;
            }
            licenseLabel.Text = text;
        }

        public void OnProActivated()
        {
            HideBottomAd(true);
            HideRightAd(true);
            SetStatusStrip(string.Empty);
            Text = LicenseHelper.GetAppTitle(false);
        }

        public void OnTrialActivated()
        {
            // A trial unlocks the same as a Pro key.
            OnProActivated();
        }

        public void HideBottomAd(bool hide)
        {
            if (hide) AdsHelper.HideBottomAd(); else AdsHelper.ShowBottomAd();
        }

        public void HideRightAd(bool hide)
        {
            if (hide) AdsHelper.HideRightAd(); else AdsHelper.ShowRightAd();
        }

        private void ShowStatus(string text)
        {
            if (InvokeRequired)
            {
                this.ExecuteOnUiThread(() => statusLabel.Text = text);
                return;
            }
            statusLabel.Text = text;
        }

        /// <summary>
        /// Quality items are VideoQuality members with a leading underscore, which the Format
        /// handler strips for display, so _4320p60fps shows as 4320p60fps. Picking an audio format
        /// disables the quality box.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            Text = LicenseHelper.GetAppTitle(false);
            ClientSize = new Size(790, 520);
            MinimumSize = new Size(640, 400);
            StartPosition = FormStartPosition.CenterScreen;
            Icon = Properties.Resources.AppIcon;

            var menuStrip = new MenuStrip();
            var menuFile = new ToolStripMenuItem("&File");
            menuFile.DropDownItems.Add(Strings.BulkDownload + "...", null, OnBulkDownloadClick);
            menuFile.DropDownItems.Add("Convert a file...", null, OnConvertFileClick);
            menuFile.DropDownItems.Add(new ToolStripSeparator());
            menuFile.DropDownItems.Add("E&xit", null, (sender, args) => ExitApplication());
            var menuTools = new ToolStripMenuItem("&Tools");
            menuTools.DropDownItems.Add(Strings.Preferences + "...", null, OnPreferencesClick);
            var menuHelp = new ToolStripMenuItem("&Help");
            menuHelp.DropDownItems.Add("Licence...", null, (sender, args) => ShowLicenseWindow(LicenseWindow.Cause.Normal));
            menuHelp.DropDownItems.Add(Strings.YouTubeDownloaderIsRennonex, null, OnRebrandedClick);
            menuStrip.Items.AddRange(new ToolStripItem[] { menuFile, menuTools, menuHelp });

            var panelLink = new Panel { Dock = DockStyle.Top, Size = new Size(790, 114) };
            comboBoxVideoOrPlaylist.Items.AddRange(new object[] { "Video", "Playlist" });
            comboBoxVideoOrPlaylist.SelectedIndex = 0;
            var tooltipContent = new Rennonex.Controls.ToolTipContent();
            panelVideoOrPlaylistTooltip.Controls.Add(tooltipContent);
            panelLink.Controls.AddRange(new Control[] { new Label { Text = "Link:", Left = 8, Top = 11, Width = 40 }, textBoxLink, comboBoxVideoOrPlaylist, buttonAnalyze, pictureBoxThumbnail, labelTitle, labelDuration, comboBoxQuality, comboBoxFormat, buttonSubtitles, buttonDownload, progressBarAnalyze });

            textBoxLink.TextChanged += OnLinkTextChanged;
            textBoxLink.KeyDown += OnLinkKeyDown;
            buttonAnalyze.Click += (sender, args) => Analyze();
            comboBoxQuality.FormattingEnabled = true;
            comboBoxQuality.Format += (sender, args) => args.Value = args.ListItem.ToString().TrimStart('_');
            comboBoxFormat.SelectedIndexChanged += (sender, args) => comboBoxQuality.Enabled = !AudioFormats.Contains(comboBoxFormat.SelectedItem as string);
            buttonSubtitles.Click += OnSubtitlesClick;
            buttonDownload.Click += OnDownloadClick;

            treeListView.Columns.AddRange(new ColumnHeader[]
            {
                new OLVColumn("Name", "Name") { Width = 220 },
                new OLVColumn("Status", null) { Width = 130, AspectGetter = row => ((DownloadItem)row).GetDownloadStatus() },
                new OLVColumn("Format", null) { Width = 60, AspectGetter = row => ((DownloadItem)row).FileNameFormat },
                new OLVColumn("Size", null) { Width = 80, AspectGetter = row => ((DownloadItem)row).Size.ToFileSize(true) },
                new OLVColumn("Speed", null) { Width = 80, AspectGetter = row => ((DownloadItem)row).IsBusy ? ((DownloadItem)row).Speed.ToFileSize(true) + "/s" : string.Empty },
                new OLVColumn("Remaining", null) { Width = 70, AspectGetter = row => ((DownloadItem)row).IsBusy ? ((int)((DownloadItem)row).SecondsRemains).FormatSeconds() : string.Empty },
                new OLVColumn("Duration", null) { Width = 70, AspectGetter = row => ((DownloadItem)row).Duration.FormatSeconds() },
                new OLVColumn("Date", "TimeStamp") { Width = 130 }
            });
            treeListView.CanExpandGetter = model => model is PlaylistDownloadItem;
            treeListView.ChildrenGetter = model => ((PlaylistDownloadItem)model).Items;
            treeListView.ContextMenuStrip = new ContextMenuStrip();
            treeListView.ContextMenuStrip.Items.Add("Pause", null, (sender, args) => ForSelected(Pause));
            treeListView.ContextMenuStrip.Items.Add("Resume", null, (sender, args) => ForSelected(Resume));
            treeListView.ContextMenuStrip.Items.Add(Strings.Cancel, null, (sender, args) => ForSelected(Cancel));
            treeListView.ContextMenuStrip.Items.Add("Cancel conversion", null, (sender, args) => ForSelected(DownloadItemViewModel.Instance.CancelConversion));
            treeListView.ContextMenuStrip.Items.Add("Remove from list", null, (sender, args) => ForSelected(DownloadItemViewModel.Instance.Remove));
            treeListView.ContextMenuStrip.Items.Add("Delete with files", null, (sender, args) => ForSelected(DownloadItemViewModel.Instance.Delete));
            treeListView.ContextMenuStrip.Items.Add("Open folder", null, (sender, args) => ForSelected(OpenFolder));

            var statusStrip = new StatusStrip();
            statusStrip.Items.AddRange(new ToolStripItem[] { statusLabel, licenseLabel });
            statusLabel.Text = "Paste a video or playlist link and press Analyze.";
            licenseLabel.Click += (sender, args) => ShowLicenseWindow(LicenseWindow.Cause.UpgradeToPro);

            notifyIcon.Icon = Icon;
            notifyIcon.Text = "Rennonex";
            notifyIcon.DoubleClick += (sender, args) => { Show(); WindowState = FormWindowState.Normal; notifyIcon.Visible = false; };

            // The list fills what the docked bars leave, so it is added first (docked last).
            Controls.Add(treeListView);
            Controls.Add(panelLink);
            Controls.Add(menuStrip);
            Controls.Add(statusStrip);
            Controls.Add(panelVideoOrPlaylistTooltip);
            panelVideoOrPlaylistTooltip.BringToFront();
            MainMenuStrip = menuStrip;
            ResumeLayout(false);
            PerformLayout();
        }

        private void OnLinkTextChanged(object sender, EventArgs args)
        {
            // The choice matters only for a video link that also names a playlist.
            string link = textBoxLink.Text;
            // The choice needs both v= and list=. Otherwise the box is disabled and Analyze passes
            // null as the choice.
            comboBoxVideoOrPlaylist.Enabled = link.Contains("v=") && link.Contains("list=");
            if (comboBoxVideoOrPlaylist.Enabled && Settings.Instance.ShowVideoOrPlaylistPreferenceTooltip)
            {
                panelVideoOrPlaylistTooltip.Show();
            }
        }

        private void OnLinkKeyDown(object sender, KeyEventArgs args)
        {
            if (args.KeyCode == Keys.Enter && Settings.Instance.RunSearchOnEnterKey)
            {
                // SuppressKeyPress keeps the Enter from reaching the single-line text box, which
                // would beep.
                args.SuppressKeyPress = true;
                Analyze();
            }
        }

        private void Analyze()
        {
            string url = textBoxLink.Text.Trim();
            // A new provider for each analysis, so the handlers attached below serve this analysis
            // only.
            var provider = new YouTubeDownloadProvider();

            // An invalid link is rejected before any control changes state.
            if (!Regex.IsMatch(url, provider.VideoUrlPattern) && !Regex.IsMatch(url, provider.PlaylistUrlPattern))
            {
                MessageBox.Show(this, Strings.NotYouTubeVideo, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            panelVideoOrPlaylistTooltip.Hide();
            buttonAnalyze.Enabled = false;
            buttonDownload.Enabled = false;
            progressBarAnalyze.Value = 0;
            progressBarAnalyze.Visible = true;
            ShowStatus("Analyzing " + url);

            // ProgressBar.Value throws above its Maximum, so the percentage is capped at 100.
            provider.ProgressChanged += (sender, args) => progressBarAnalyze.Value = Math.Min(100, args.ProgressPercentage);
            provider.PreviewPlaylistInfo += (sender, playlistInfo) => ShowStatus("Loading the playlist: " + playlistInfo.Items?.Count + " items");
            provider.RunWorkerCompleted += OnMediaInfoReceived;
            // The index is cast to VideoOrPlaylistChoice in item order, Video then Playlist.
            provider.ReceiveMediaInfo(url, comboBoxVideoOrPlaylist.Enabled ? (VideoOrPlaylistChoice)comboBoxVideoOrPlaylist.SelectedIndex : (VideoOrPlaylistChoice?)null);
        }

        private void OnMediaInfoReceived(object sender, RunWorkerCompletedEventArgs args)
        {
            // Runs before the checks below, so Analyze is usable again whether the analysis was
            // cancelled, failed or succeeded.
            buttonAnalyze.Enabled = true;
            progressBarAnalyze.Visible = false;

            if (args.Cancelled)
            {
                return;
            }

            if (args.Error != null)
            {
                ShowStatus(args.Error.Message);
                MessageBox.Show(this, args.Error.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var playlistInfo = args.Result as PlaylistInfo;
            if (playlistInfo != null)
            {
                playlistInfo = ChoosePlaylistItems(playlistInfo);
                // Null means the dialog was not confirmed; an empty list means no item was kept.
                if (playlistInfo == null || playlistInfo.Items.Count == 0)
                {
                    ShowStatus("No playlist items chosen.");
                    return;
                }
            }

            // Anything that is not a playlist is shown as the single media item.
            ShowMediaInfo(playlistInfo ?? (MediaInfo)args.Result);
        }

        /// <summary>
        /// Lets the user pick the items; where WPF can't open the window, every item is taken.
        /// </summary>
        private PlaylistInfo ChoosePlaylistItems(PlaylistInfo playlistInfo)
        {
            try
            {
                return ShowPlaylistContentWindow(playlistInfo);
            }
            catch (Exception e)
            {
                Log.Error("The playlist window can't open: " + e.Message, e);
                return playlistInfo;
            }
        }

        /// <summary>
        /// NoInlining keeps the WPF types out of ChoosePlaylistItems. Without WPF, the failure then
        /// happens inside its try instead of when the caller is compiled. The other NoInlining
        /// helpers rely on the same rule.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static PlaylistInfo ShowPlaylistContentWindow(PlaylistInfo playlistInfo)
        {
            var window = new PlaylistContentWindow(playlistInfo);
            return window.ShowDialog() == true ? window.PlaylistInfo : null;
        }

        private void ShowMediaInfo(MediaInfo mediaInfo)
        {
            _mediaInfo = mediaInfo;
            // An item with null Links adds no streams.
            List<IMediaLink> links = GetVideos(mediaInfo).SelectMany(v => v.Links ?? new IMediaLink[0]).ToList();

            labelTitle.Text = mediaInfo.Title + (mediaInfo is PlaylistInfo playlistInfo ? " (" + playlistInfo.Items.Count + " items)" : string.Empty);
            titleTooltip.SetToolTip(labelTitle, labelTitle.Text);
            labelDuration.Text = mediaInfo.Duration.FormatSeconds() + (mediaInfo.IsLive() ? " (live)" : string.Empty);

            comboBoxQuality.Items.Clear();
            // Highest quality first, so index 0 selects the best.
            foreach (var quality in links.OfType<VideoLink>().Select(l => l.VideoStreamQuality).Distinct().OrderByDescending(q => q))
            {
                comboBoxQuality.Items.Add(quality);
            }

            comboBoxFormat.Items.Clear();
            foreach (var streamType in links.OfType<VideoLink>().Select(l => l.StreamType).Distinct())
            {
                comboBoxFormat.Items.Add(streamType.ToString().ToUpperInvariant());
            }
            if (links.Any(l => l.IsAudioLink))
            {
                // Audio formats are offered as soon as any stream carries audio.
                comboBoxFormat.Items.AddRange(AudioFormats);
            }

            if (comboBoxQuality.Items.Count > 0) comboBoxQuality.SelectedIndex = 0;
            if (comboBoxFormat.Items.Count > 0) comboBoxFormat.SelectedIndex = 0;
            buttonSubtitles.Enabled = (mediaInfo as VideoInfo)?.Subtitles?.Count > 0;
            // A download needs at least one format to choose from.
            buttonDownload.Enabled = comboBoxFormat.Items.Count > 0;
            ShowStatus(links.Count + " streams found.");

            pictureBoxThumbnail.Image = null;
            // The last listed thumbnail is used.
            Thumbnail thumbnail = mediaInfo.Thumbnails?.LastOrDefault();
            if (thumbnail != null)
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    Image image = thumbnail.GetVideoThumbnailByThumbnailUrl();
                    // If another analysis replaced _mediaInfo while loading, the old image is
                    // dropped.
                    this.ExecuteOnUiThread(() => { if (_mediaInfo == mediaInfo) pictureBoxThumbnail.Image = image; });
                });
            }
        }

        private static IEnumerable<VideoInfo> GetVideos(MediaInfo mediaInfo)
        {
            // A single video is wrapped so both cases can be walked as a list.
            return mediaInfo is PlaylistInfo playlistInfo ? playlistInfo.Items : new List<VideoInfo> { (VideoInfo)mediaInfo };
        }

        private void OnDownloadClick(object sender, EventArgs args)
        {
            string format = (string)comboBoxFormat.SelectedItem;
            // With no quality in the box, _4320p60fps is requested, and CreateDownloadItem falls
            // back from there.
            var quality = comboBoxQuality.SelectedItem as VideoQuality? ?? VideoQuality._4320p60fps;

            if (_mediaInfo is PlaylistInfo playlistInfo)
            {
                AddPlaylist(playlistInfo, format, quality);
            }
            else
            {
                // Download is enabled only after ShowMediaInfo, so _mediaInfo is set here.
                AddDownload(CreateDownloadItem((VideoInfo)_mediaInfo, format, quality, null));
            }
        }

        /// <summary>
        /// One link of the video in the format (and for video, the quality) chosen; audio formats
        /// are converted from the best audio stream.
        /// </summary>
        private static ActualDownloadItem CreateDownloadItem(VideoInfo videoInfo, string format, VideoQuality quality, string folder)
        {
            MediaLink link;
            ConversionProfile profile = null;

            if (AudioFormats.Contains(format))
            {
                // Audio formats always start from an audio link at _384kbps with the preferred AAC
                // stream types, and the profile converts it.
                link = videoInfo.Links.GetAudioLink(AudioQuality._384kbps, VideoStreamType.Aac.GetPreferredAudioStreamTypes());
                profile = ActualDownloadItem.CreateConversionProfile(format);
                folder = folder ?? Settings.Instance.DefaultAudiosDownloadFolder;
            }
            else
            {
                // The format text is an uppercased VideoStreamType name, so it is parsed ignoring
                // case. A text that is no member throws.
                var streamType = (VideoStreamType)Enum.Parse(typeof(VideoStreamType), format, true);
                // First the chosen type at the chosen quality, then any type at that quality, then
                // any type at _4320p60fps.
                link = videoInfo.Links.GetVideoLink(streamType, quality) ?? videoInfo.Links.GetVideoLink(quality) ?? videoInfo.Links.GetVideoLink(VideoQuality._4320p60fps);
                folder = folder ?? Settings.Instance.DefaultVideosDownloadFolder;
            }

            // A converted file takes the profile's format as its extension, so MP3 gives ".mp3".
            string extension = profile != null ? profile.FormatName.ToLowerInvariant() : link.MediaFormat;
            string fileName = Path.Combine(folder, videoInfo.Title.RemoveInvalidFileNameCharacters() + "." + extension);
            return new ActualDownloadItem(videoInfo, link, fileName, profile);
        }

        private void AddDownload(DownloadItem downloadItem)
        {
            downloadItem.RaiseSetStatus += SetStatus;
            DownloadItemViewModel.Instance.IndexName(downloadItem);
            DownloadItemViewModel.Instance.Add(downloadItem);
            ShowStatus(downloadItem.Name + ": " + downloadItem.GetDownloadStatus());
        }

        private void AddPlaylist(PlaylistInfo playlistInfo, string format, VideoQuality quality)
        {
            // With no stored option, each playlist gets its own subfolder.
            PlaylistFolderOptions folderOption = Settings.Instance.PlaylistFolderOption ?? PlaylistFolderOptions.NewSubfolder;
            string folder = AudioFormats.Contains(format) ? Settings.Instance.DefaultAudiosDownloadFolder : Settings.Instance.DefaultVideosDownloadFolder;
            if (folderOption == PlaylistFolderOptions.NewSubfolder)
            {
                folder = Path.Combine(folder, playlistInfo.Title.RemoveInvalidFileNameCharacters());
                // CreateDirectory does nothing when the folder already exists, so a second
                // download of the same playlist reuses it.
                Directory.CreateDirectory(folder);
            }

            var playlistDownloadItem = new PlaylistDownloadItem(playlistInfo, folderOption);
            for (int i = 0; i < playlistInfo.Items.Count; i++)
            {
                ActualDownloadItem item = CreateDownloadItem(playlistInfo.Items[i], format, quality, folder);
                if (Settings.Instance.EnumeratePlaylist)
                {
                    // Numbering starts at 1 with two digits, so item 0 becomes "01 - " plus the
                    // file name. Past 99 the number grows to three digits.
                    item.FileName = Path.Combine(folder, (i + 1).ToString("00") + " - " + Path.GetFileName(item.FileName));
                    // The display name follows the renamed file.
                    item.Name = Path.GetFileNameWithoutExtension(item.FileName);
                }
                item.Parent = playlistDownloadItem;
                // Each child reports its own status. AddDownload subscribes only the playlist.
                item.RaiseSetStatus += SetStatus;
                playlistDownloadItem.Items.Add(item);
            }

            AddDownload(playlistDownloadItem);
        }

        private void OnBulkDownloadClick(object sender, EventArgs args)
        {
            using (var window = new BulkDownloadWindow())
            {
                if (window.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                // Blank lines and surrounding spaces are dropped.
                string[] urls = window.textBoxUrls.Lines.Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                // The index is capped, so any position past the end takes the last format.
                string format = BulkFormats[Math.Min(window.comboBoxFormat.SelectedIndex, BulkFormats.Length - 1)];
                if (urls.Length == 0)
                {
                    return;
                }

                ShowStatus("Loading " + urls.Length + " links");
                progressBarAnalyze.Value = 0;
                progressBarAnalyze.Visible = true;
                var provider = new YouTubeDownloadProvider();
                provider.ProgressChanged += (s, a) => progressBarAnalyze.Value = Math.Min(100, a.ProgressPercentage);
                provider.RunWorkerCompleted += (s, a) =>
                {
                    progressBarAnalyze.Visible = false;
                    if (a.Error != null)
                    {
                        ShowStatus(a.Error.Message);
                        return;
                    }
                    // The result holds only the links that loaded.
                    foreach (VideoInfo videoInfo in ((PlaylistInfo)a.Result).Items)
                    {
                        // Bulk downloads always request _4320p60fps and rely on the fallbacks in
                        // CreateDownloadItem.
                        AddDownload(CreateDownloadItem(videoInfo, format, VideoQuality._4320p60fps, null));
                    }
                    // The missing links are counted as failures, so 10 links with 8 loaded report
                    // "2 of 10".
                    int failed = urls.Length - ((PlaylistInfo)a.Result).Items.Count;
                    if (failed > 0)
                    {
                        string message = failed + " of " + urls.Length + " links could not be loaded.";
                        ShowStatus(message);
                        MessageBox.Show(this, message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                };
                provider.ReceiveMediaInfo(urls);
            }
        }

        private void OnConvertFileClick(object sender, EventArgs args)
        {
            // The filter pairs each format with its extension, such as "MP3|*.mp3".
            using (var openDialog = new OpenFileDialog())
            using (var saveDialog = new SaveFileDialog { Filter = string.Join("|", BulkFormats.Select(f => f + "|*." + f.ToLowerInvariant())) })
            {
                if (openDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                saveDialog.InitialDirectory = Path.GetDirectoryName(openDialog.FileName);
                saveDialog.FileName = Path.GetFileNameWithoutExtension(openDialog.FileName);
                if (saveDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                var fileMediaInfo = new LocalFileMediaInfo
                {
                    Title = Path.GetFileNameWithoutExtension(openDialog.FileName),
                    SourceUrl = openDialog.FileName,
                    Size = (ulong)new FileInfo(openDialog.FileName).Length,
                    Format = Path.GetExtension(openDialog.FileName).TrimStart('.').ToUpperInvariant()
                };
                DownloadItemViewModel.Instance.AddConversion(this, openDialog.FileName, fileMediaInfo, saveDialog.FileName);
            }
        }

        private void OnSubtitlesClick(object sender, EventArgs args)
        {
            // Subtitles are enabled only for a VideoInfo with subtitles, so the cast holds.
            RunWpf(() => ShowSubtitlesPopup((VideoInfo)_mediaInfo));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowSubtitlesPopup(VideoInfo videoInfo)
        {
            new SubtitlesPopup(videoInfo.Subtitles.Select(s => new SubtitleViewModel(s)).ToList()).ShowDialog();
        }

        private void OnPreferencesClick(object sender, EventArgs args)
        {
            RunWpf(ShowSettingsWindow);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowSettingsWindow()
        {
            new SettingsWindow { Parent = this }.ShowDialog();
        }

        private void OnRebrandedClick(object sender, EventArgs args)
        {
            RunWpf(ShowRebrandedWindow);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowRebrandedWindow()
        {
            new RebrandedWindow().ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ShowProOnExitPopup()
        {
            return new ProOnExitPopup().ShowDialog() == true;
        }

        /// <summary>
        /// WPF windows can't open where WPF is missing (Mono); the user is told so.
        /// </summary>
        private void RunWpf(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log.Error("A WPF window can't open: " + e.Message, e);
                MessageBox.Show(this, e.Message, Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ShowLicenseWindow(LicenseWindow.Cause cause)
        {
            using (var window = new LicenseWindow(cause))
            {
                window.ShowDialog(this);
            }
        }

        private void ForSelected(Action<DownloadItem> action)
        {
            // Copied first because Remove and Delete change the list while it is walked.
            foreach (DownloadItem downloadItem in treeListView.SelectedObjects.Cast<DownloadItem>().ToList())
            {
                action(downloadItem);
            }
        }

        private static IEnumerable<ActualDownloadItem> Singles(DownloadItem downloadItem)
        {
            // A playlist stands for its children, and a single item for itself.
            return downloadItem is PlaylistDownloadItem playlist ? playlist.Items : new[] { (ActualDownloadItem)downloadItem };
        }

        private static void Pause(DownloadItem downloadItem)
        {
            // Only busy items that have a task can be paused.
            foreach (var item in Singles(downloadItem).Where(i => i.IsBusy && i.DownloadTask != null))
            {
                item.DownloadTask.Pause();
            }
        }

        private static void Resume(DownloadItem downloadItem)
        {
            foreach (var item in Singles(downloadItem).Where(i => i.State == DownloadState.Paused && i.DownloadTask != null))
            {
                DownloadItemViewModel.Instance.ResumeDownload(item);
            }
        }

        private static void Cancel(DownloadItem downloadItem)
        {
            foreach (var item in Singles(downloadItem).Where(i => i.DownloadTask != null && i.DownloadTask.IsBusy))
            {
                item.DownloadTask.Stop();
            }
        }

        private static void OpenFolder(DownloadItem downloadItem)
        {
            // Uses the first file's folder, since all items of a playlist are saved to one folder.
            RunDefaultApp(Path.GetDirectoryName(Singles(downloadItem).First().FileName), false, false);
        }

        protected override void OnFormClosing(FormClosingEventArgs args)
        {
            // Only a close by the user runs the close-action logic. Other reasons, such as a
            // Windows shutdown, close directly.
            if (args.CloseReason == CloseReason.UserClosing)
            {
                // The Exit menu overrides the stored close action.
                CloseAppActions action = _exiting ? CloseAppActions.ExitApplication : Settings.Instance.CloseAppAction;
                if (action == CloseAppActions.Prompt)
                {
                    var prompt = new PromptWindow(Application.ProductName, Strings.ExitPromptSettingsText, null, new Dictionary<string, DialogResult> { { Strings.CloseAppActionExitApplication, DialogResult.Yes }, { Strings.MinimizeToNotificationArea, DialogResult.No }, { Strings.Cancel, DialogResult.Cancel } });
                    DialogResult result = prompt.ShowDialog(this);
                    // Cancel or dismissing the prompt maps to Prompt, which below keeps the window
                    // open without hiding it.
                    action = result == DialogResult.Yes ? CloseAppActions.ExitApplication : result == DialogResult.No ? CloseAppActions.MinimizeToNotificationArea : CloseAppActions.Prompt;
                }

                // Reset so the next close consults the setting again.
                _exiting = false;
                if (action != CloseAppActions.ExitApplication)
                {
                    // Every action except exit keeps the window open. Minimizing also hides it
                    // behind the notification icon.
                    args.Cancel = true;
                    if (action == CloseAppActions.MinimizeToNotificationArea)
                    {
                        notifyIcon.Visible = true;
                        Hide();
                    }
                    return;
                }

                if (!LicenseHelper.IsGenuine && !LicenseHelper.IsTrialActivated)
                {
                    try
                    {
                        // The popup's answer is not used, and a failure is only logged, so exit
                        // always goes on.
                        ShowProOnExitPopup();
                    }
                    catch (Exception e)
                    {
                        Log.Error("The Pro popup can't open: " + e.Message, e);
                    }
                }
            }

            base.OnFormClosing(args);
        }

        protected override void OnFormClosed(FormClosedEventArgs args)
        {
            // Runs on every close path, after the window has really closed.
            ApplicationStateManager.Instance.SaveState();
            // The monitor is stopped only while it is active.
            if (Program.NetworkMonitor.IsActive)
            {
                Program.NetworkMonitor.StopMonitorInternetConnection();
            }
            notifyIcon.Visible = false;
            base.OnFormClosed(args);
        }

        private void ExitApplication()
        {
            _exiting = true;
            Close();
        }
    }
}
