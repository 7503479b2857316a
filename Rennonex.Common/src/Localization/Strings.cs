namespace Rennonex.Localization
{
    /// <summary>English user interface texts.</summary>
    public static class Strings
    {
        /// <summary>
        /// These are compile-time constants, so assemblies that use them copy the values when built
        /// and must be rebuilt after a change here.
        /// </summary>
        public const string ActivateProVersion = "Activate Pro version";
        public const string Application = "Application";
        public const string AudioOnly = "Audio only";
        public const string Behavior = "Behavior";
        public const string BulkDownload = "Bulk download";
        public const string Cancel = "Cancel";
        public const string CheckForNewVersion = "Check for a new version at startup";
        public const string ChooseDefaultDownloadFolder = "Choose the default download folder";
        public const string CloseAppActionExitApplication = "Exit the application";
        public const string CloseAppActionPrompt = "Always ask";
        public const string Completed = "Completed";
        /// <summary>
        /// The same text is the Description of TypeOfProblem.ConversionIssues, and likewise for
        /// DownloadErrors and GeneralTechnicalProblem. A change here leaves them different.
        /// </summary>
        public const string ConversionIssues = "Conversion issues";
        public const string DeleteDownloadToTrash = "Move deleted downloads to the Recycle Bin";
        public const string DoNotKeepDownloads = "Do not keep the download list after exit";
        public const string Download = "Download";
        public const string DownloadErrors = "Download errors";
        public const string Downloads = "Downloads";
        public const string EmbedSubtitlesInVideo = "Embed subtitles in the video";
        public const string EnterYourLinks = "Enter your links, one per line:";
        public const string Error = "Error";
        public const string ExitPromptSettingsText = "When I close the main window";
        public const string FileMissingOnComputer = "File missing on the computer";
        public const string Folders = "Folders";
        public const string Format = "Format";
        public const string General = "General";
        public const string GeneralTechnicalProblem = "General technical problem";
        public const string IncludeSoundsForNotifications = "Play sounds for notifications";
        public const string IncludeTooltipsForNotifications = "Show tooltips for notifications";
        public const string Information = "Information";
        /// <summary>
        /// This has no count; ItemsSelectedPlaylistDuration carries the count in its own
        /// placeholder.
        /// </summary>
        public const string ItemsSelected = "items selected";
        /// <summary>
        /// Format string for string.Format: {0} is the item count and {1} goes after the colon.
        /// </summary>
        public const string ItemsSelectedPlaylistDuration = "{0} items selected: {1}";
        public const string KeyExpiredMessage = "Your Pro subscription has expired. Renew it to keep using the Pro features.";
        public const string LiveVideoTrialMessage2 = "The free version records live streams for up to 5 minutes. Subscribe to Pro to record without a limit.";
        public const string MaxSimultaneousDownloads = "Maximum simultaneous downloads";
        public const string MaybeLater = "Maybe later";
        public const string MinimizeToNotificationArea = "Minimize to the notification area";
        public const string NewSubfolderPlaylistOption = "A new subfolder named after the playlist";
        public const string Notifications = "Notifications";
        public const string NotYouTubeVideo = "This link is not a YouTube video.";
        public const string Ok = "OK";
        public const string PlaylistShouldDownloadInto = "Playlists download into";
        public const string Preferences = "Preferences";
        public const string PreferredLanguage = "Preferred language";
        public const string ProtectionStatus = "Protection status";
        public const string ProVersionIsActivated = "The Pro version is activated.";
        public const string RegisteredTo = "Registered to";
        public const string RememberLastQualityUsed = "Remember the last quality used";
        public const string RemoveAdBanners = "Remove advertisement banners";
        public const string RennonexProUpgradeLink = "https://www.rennonex.example/purchase";
        public const string RunSearchOnEnterKey = "Analyse the link when Enter is pressed";
        public const string SameFolderPlaylistOption = "The same folder";
        public const string SelectAll = "Select all";
        public const string SelectSubtitlesToDownload = "Select the subtitles to download";
        public const string SelectVideos = "Select videos";
        public const string StartWithWindows = "Start with Windows";
        public const string Subscribe = "Subscribe";
        /// <summary>
        /// Format string for string.Format with one placeholder, {0}. A literal brace would need
        /// doubling.
        /// </summary>
        public const string ThereIsNotEnoughSpaceOnTheDisk = "There is not enough space on the disk. {0} is required.";
        public const string UseHardwareAcceleration = "Use hardware acceleration";
        public const string Version = "Version";
        public const string VideoOrPlaylistDropdownToolTipLinkLabel2Text = "Got it";
        public const string VideoOrPlaylistDropdownToolTipText = "For a video in a playlist, choose here whether to download the video alone or the whole playlist.";
        public const string YouTubeDownloaderIsRennonex = "YouTube Downloader is now Rennonex.";
        public const string YouTubeDownloaderIsRennonex2 = "Same program, same features, a new name.";
    }
}
