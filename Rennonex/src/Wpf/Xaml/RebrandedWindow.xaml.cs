using Rennonex.Localization;
using Rennonex.License;
using System.Windows;

namespace Rennonex.Wpf.Xaml
{
    /// <summary>
    /// The name was changed from YouTube Downloader to Rennonex.
    /// Since many users only know it under its old name,
    /// this window explains the entire situation to them.
    /// </summary>
    public partial class RebrandedWindow : Window, ILocalizableForm
    {
        public RebrandedWindow()
        {
            InitializeComponent();

            // Text1 and Text2 exist only after InitializeComponent, so the texts must be filled in
            // after it.
            ApplyCurrentLocalization();
        }

        /// <summary>
        /// This only overwrites the title and both texts, so calling it again leaves no stale
        /// strings.
        /// </summary>
        public void ApplyCurrentLocalization()
        {
            Title = LicenseHelper.GetAppTitle(false);

            Text1.Text = Strings.YouTubeDownloaderIsRennonex;
            Text2.Text = Strings.YouTubeDownloaderIsRennonex2;
        }
    }
}
