/*
 * A WPF preferences window that copies values from the Settings singleton into its controls when
 * built and writes them back when it closes. Some controls write through at once instead: start
 * with Windows, the close action, the playlist folder option, the two folder pickers and the
 * language. Licence state decides whether hardware acceleration and subtitle embedding are
 * offered, with a null setting meaning "not available". The bound EnableBrightDataSDK property
 * starts or stops the lum_sdk consent UI, and the SDK's choice callback feeds back into that
 * property and hides ad panels in the owning MainWindow. The window follows language changes
 * through the Language singleton until it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using WPFToggleSwitch;
using Rennonex.Annotations;
using Rennonex.Localization;
using Rennonex.License;

namespace Rennonex.Wpf.Xaml
{
    public partial class SettingsWindow : Window, ILocalizableForm, INotifyPropertyChanged
    {
        /// <summary>
        /// Hides the inherited Parent property with a MainWindow field; update_choice uses it to
        /// hide ad panels and skips that work when it is null.
        /// </summary>
        internal new MainWindow Parent;

        /// <summary>
        /// Backing field that RestoreSettings and update_choice write directly, so reflecting the
        /// SDK's stored choice never runs the setter and never reinitialises the SDK.
        /// </summary>
        private bool _EnableBrightDataSDK;

        /// <summary>
        /// Setter with side effects. Turning it on configures the lum_sdk texts, colours and
        /// culture, registers OnChoiceChanged, then calls init_ui. Turning it off calls
        /// clear_choice and uninit. The new value is stored before any SDK call, so a callback
        /// during init_ui sees the field already updated.
        /// </summary>
        public bool EnableBrightDataSDK
        {
            get => _EnableBrightDataSDK;
            set
            {
                // An unchanged value returns early, so when the binding writes back the value that
                // update_choice just raised, init_ui or uninit is not called a second time.
                if (_EnableBrightDataSDK == value)
                {
                    return;
                }

                _EnableBrightDataSDK = value;

                if (_EnableBrightDataSDK)
                {
                    // clear_choice runs before the configuration, so init_ui starts from a cleared
                    // choice rather than from an earlier answer.
                    lum_sdk.api.clear_choice();

                    lum_sdk.api.app_name = "Rennonex";
                    lum_sdk.api.benefit_txt =
                        "Your billed internet usage is exchanged for FREE internet usage on a temporary basis required to remove ads. These are encrypted, high level, 256-bit AES connections, and cannot access any of your personal information. These connections do not consume any of your data, can only download advertisement content (no malicious content), and are safe to use.";

                    lum_sdk.api.peer_txt = 0;

                    lum_sdk.api.btn_color = "ffa524";
                    lum_sdk.api.tos_link = "https://www.downloader-app.example/tos";
                    lum_sdk.api.logo_link = "\\Resources\\Logs\\video_downloader_50.ico";
                    lum_sdk.api.not_peer_txt = 0;

                    // Uses the stored language code, one of the codes in BuildLanguagesComboBox
                    // (for example "de-DE"), so the SDK texts follow the window language.
                    lum_sdk.api.txt_culture = Settings.Instance.LanguageCode;
                    // The callback is assigned before init_ui, so the choice made in the SDK UI
                    // reaches update_choice.
                    lum_sdk.api.choice_change_cb = new Action(OnChoiceChanged);

                    lum_sdk.api.init_ui("default");
                }
                else
                {
                    lum_sdk.api.clear_choice();
                    lum_sdk.api.uninit();
                }

                // Raised after the SDK calls, so a listener that reads the property already sees
                // the new value.
                RaisePropertyChanged(nameof(EnableBrightDataSDK));
            }
        }

        /// <summary>
        /// Order matters. DataContext is set first, so RestoreSettings must re-raise the SDK
        /// property it writes through the field. ApplyCurrentLocalization fills both action combo
        /// boxes. The language combo is built after the texts are applied.
        /// </summary>
        public SettingsWindow()
        {
            InitializeComponent();

            DataContext = this;

            RestoreSettings();
            ApplyCurrentLocalization();

            BuildLanguagesComboBox();

            Rennonex.Localization.Language.Instance.LanguageChanged += OnLanguageChanged;

            // Subscribed only after the combo has first been filled, so building it in the
            // constructor does not write CloseAppAction.
            ComboBoxCrossButtonAction.SelectionChanged += OnCrossButtonActionSelectionChanged;
        }

        private void RestoreSettings()
        {
            CheckBoxCheckForUpdates.IsChecked = Settings.Instance.CheckForUpdates;
            CheckBoxStartWithWindows.IsChecked = Settings.Instance.StartWithWindows;
            
            LabelVideoFolder.Text = Settings.Instance.DefaultVideosDownloadFolder;
            LabelMusicFolder.Text = Settings.Instance.DefaultAudiosDownloadFolder;
            CheckBoxUseSoundNotification.IsChecked = Settings.Instance.AllowSounds;
            CheckBoxUseTooltipNotification.IsChecked = Settings.Instance.AllowBalloons;

            CheckBoxDoNotKeepDownloads.IsChecked = Settings.Instance.RemoveAllFinishedFiles;
            CheckBoxRememberLastQualityUsed.IsChecked = Settings.Instance.RememberLastQualityUsed;
            CheckBoxRunSearchOnEnterKey.IsChecked = Settings.Instance.RunSearchOnEnterKey;
            // The index is the enum's integer value, so the item order in
            // BuildCrossButtonActionComboBox has to follow the CloseAppActions values.
            ComboBoxCrossButtonAction.SelectedIndex = (int) Settings.Instance.CloseAppAction;

            CheckBoxDeleteDownloadToTrash.IsChecked = Settings.Instance.DeleteDownloadToTrash;

            CheckBoxAllowSimDownloads.IsChecked = Settings.Instance.AllowSimultaneousDownloads;
            NumericMaxDownloads.Value = Settings.Instance.MaxSimultaneousDownloads;
            // The limit box is enabled only while simultaneous downloads are allowed.
            // OnAllowSimDownloadsCheckedChanged keeps the two in step afterwards.
            NumericMaxDownloads.IsEnabled = Settings.Instance.AllowSimultaneousDownloads;
            CheckBoxEnumeratePlaylistItems.IsChecked = Settings.Instance.EnumeratePlaylist;

            // The SDK choice is read only when there is neither a genuine licence nor an active
            // trial. A choice of 1 is the accept value that update_choice also treats as "OK".
            if (LicenseHelper.IsGenuine == false && LicenseHelper.IsTrialActivated == false)
            {
                // Written to the field, not the property, so restoring the state does not open the
                // SDK consent UI.
                _EnableBrightDataSDK = lum_sdk.api.choice == 1;
                // The binding read the field when DataContext was set, so it is told again.
                RaisePropertyChanged(nameof(EnableBrightDataSDK));
            }

            // Without hardware acceleration support its toggle is disabled; the licence-based
            // defaults and the restore of both toggles below still run.
            if (Converter.HardwareAcceleration.NotSupportsHardwareAcceleration == true)
            {
                CheckBoxUseHardwareAcceleration.IsEnabled = false;
            }

            // Restore settings for Download tab
            if (LicenseHelper.IsGenuine || LicenseHelper.IsTrialActivated)
            {
                // With a licence or trial, a null setting defaults to true, but a stored false is
                // kept. For example, null becomes true and shows checked, while false stays false
                // and shows unchecked.
                if (Settings.Instance.EnableHardwareAcceleration == null)
                {
                    Settings.Instance.EnableHardwareAcceleration = true;
                }

                if (Settings.Instance.EmbedSubtitlesInVideo == null)
                {
                    Settings.Instance.EmbedSubtitlesInVideo = true;
                }
            }
            else
            {
                // without a license or trial these options are not available
                Settings.Instance.EnableHardwareAcceleration = null;
                Settings.Instance.EmbedSubtitlesInVideo = null;
            }

            // Three states. Null disables both the label and the toggle. True checks the toggle.
            // False leaves the toggle at its unchecked default.
            bool? useHardwareAcceleration = Settings.Instance.EnableHardwareAcceleration;

            if (useHardwareAcceleration.HasValue)
            {
                if (useHardwareAcceleration.Value == true)
                {
                    CheckBoxUseHardwareAcceleration.IsChecked = true;
                }
            }
            else
            {
                LabelUseHardwareAcceleration.IsEnabled = false;
                CheckBoxUseHardwareAcceleration.IsEnabled = false;
            }

            // Same three-state handling as hardware acceleration, applied to subtitle embedding.
            bool? embedSubtitlesInVideo = Settings.Instance.EmbedSubtitlesInVideo;

            if (embedSubtitlesInVideo.HasValue)
            {
                if (embedSubtitlesInVideo.Value == true)
                {
                    CheckBoxEmbedSubtitlesInVideo.IsChecked = true;
                }
            }
            else
            {
                LabelEmbedSubtitlesInVideo.IsEnabled = false;
                CheckBoxEmbedSubtitlesInVideo.IsEnabled = false;
            }
        }

        /// <summary>
        /// Five values are compared against Settings. Any difference sets needApplication, and
        /// SettingsChanged is raised once for all of them. The remaining values are written every
        /// time without raising it.
        /// </summary>
        private void SaveSettings()
        {
            bool needApplication = false;

            // Value is int? from IntegerUpDown; a cleared box keeps the stored limit.
            if (NumericMaxDownloads.Value.HasValue && Settings.Instance.MaxSimultaneousDownloads != NumericMaxDownloads.Value)
            {
                // HasValue was checked just above, so the conversion never sees null.
                Settings.Instance.MaxSimultaneousDownloads = Convert.ToInt32(NumericMaxDownloads.Value);
                needApplication = true;
            }

            // OnLanguageSelectionChanged already stores a new code when the selection changes, so
            // by closing time this comparison usually finds the codes equal.
            if (Settings.Instance.LanguageCode != ((LanguageItem) ComboBoxLanguages.SelectedItem).LanguageCode)
            {
                Settings.Instance.LanguageCode = ((LanguageItem) ComboBoxLanguages.SelectedItem).LanguageCode;
                Rennonex.Localization.Language.Instance.SetLanguage(Settings.Instance.LanguageCode);
                needApplication = true;
            }

            if (Settings.Instance.AllowSimultaneousDownloads != (CheckBoxAllowSimDownloads.IsChecked == true))
            {
                Settings.Instance.AllowSimultaneousDownloads = CheckBoxAllowSimDownloads.IsChecked == true;
                needApplication = true;
            }

            // The folder buttons store a chosen path in Settings at once, so after a dialog pick
            // the label and the setting already match here.
            if (Settings.Instance.DefaultVideosDownloadFolder != LabelVideoFolder.Text)
            {
                Settings.Instance.DefaultVideosDownloadFolder = LabelVideoFolder.Text;
                needApplication = true;
            }

            if (Settings.Instance.DefaultAudiosDownloadFolder != LabelMusicFolder.Text)
            {
                Settings.Instance.DefaultAudiosDownloadFolder = LabelMusicFolder.Text;
                needApplication = true;
            }

            if (needApplication)
            {
                // Raised before the unconditional writes below, so listeners run while those
                // values still hold their earlier state.
                Settings.Instance.RaiseSettingsChanged();
            }

            // These values are stored on every close and do not raise SettingsChanged.
            Settings.Instance.AllowSounds = (CheckBoxUseSoundNotification.IsChecked == true);
            Settings.Instance.AllowBalloons = (CheckBoxUseTooltipNotification.IsChecked == true);
            Settings.Instance.RemoveAllFinishedFiles = CheckBoxDoNotKeepDownloads.IsChecked == true;
            Settings.Instance.RememberLastQualityUsed = (CheckBoxRememberLastQualityUsed.IsChecked == true);
            Settings.Instance.RunSearchOnEnterKey = (CheckBoxRunSearchOnEnterKey.IsChecked == true);
            Settings.Instance.CheckForUpdates = CheckBoxCheckForUpdates.IsChecked == true;
            Settings.Instance.DeleteDownloadToTrash = CheckBoxDeleteDownloadToTrash.IsChecked == true;
            Settings.Instance.EnumeratePlaylist = CheckBoxEnumeratePlaylistItems.IsChecked == true;

            // A disabled toggle is not stored, so a null value ("not available") stays null.
            if (CheckBoxUseHardwareAcceleration.IsChecked != null && CheckBoxUseHardwareAcceleration.IsEnabled)
            {
                // The toggle is disabled when RestoreSettings found the setting null or when
                // hardware acceleration is unsupported. In the second case a licensed user's
                // stored value is kept unchanged.
                Settings.Instance.EnableHardwareAcceleration = CheckBoxUseHardwareAcceleration.IsChecked.Value;
            }

            if (CheckBoxEmbedSubtitlesInVideo.IsChecked != null && CheckBoxEmbedSubtitlesInVideo.IsEnabled)
            {
                Settings.Instance.EmbedSubtitlesInVideo = CheckBoxEmbedSubtitlesInVideo.IsChecked.Value;
            }
        }

        /// <summary>
        /// Called from the constructor, from OnLanguageChanged and from OnLanguageSelectionChanged.
        /// It reads every text from Strings for the current language, then rebuilds the two combo
        /// boxes whose items are localized strings.
        /// </summary>
        public void ApplyCurrentLocalization()
        {
            Title = Strings.Preferences;

            TabGeneral.Header = Strings.General;
            GroupApplication.Header = Strings.Application;
            LabelStartWithWindows.Text = Strings.StartWithWindows;
            LabelCheckForNewVersion.Text = Strings.CheckForNewVersion;
            LabelRunSearchOnEnter.Text = Strings.RunSearchOnEnterKey;
            LabelDeleteDownloadToTrash.Text = Strings.DeleteDownloadToTrash;
            LabelRemoveAdvertisementBanners.Text = Strings.RemoveAdBanners;
            GroupXButtonAction.Header = Strings.ExitPromptSettingsText;
            GroupPreferredLanguage.Header = Strings.PreferredLanguage;
            GroupNotifications.Header = Strings.Notifications;
            LabelSoundNotification.Text = Strings.IncludeSoundsForNotifications;
            LabelBalloonNotification.Text = Strings.IncludeTooltipsForNotifications;

            TabDownload.Header = Strings.Downloads;
            GroupFolders.Header = Strings.Folders;
            LabelPlaylistDownloadLocation.Text = Strings.PlaylistShouldDownloadInto;
            LabelLimitDownloads.Text = Strings.MaxSimultaneousDownloads;
            
            GroupBehavior.Header = Strings.Behavior;
            LabelDoNotKeepDownloads.Text = Strings.DoNotKeepDownloads;
            LabelRememberLastQuality.Text = Strings.RememberLastQualityUsed;
            LabelUseHardwareAcceleration.Text = Strings.UseHardwareAcceleration;
            LabelEmbedSubtitlesInVideo.Text = Strings.EmbedSubtitlesInVideo;

            // Rebuilding keeps the selected index, so only the texts change, not the choice.
            BuildCrossButtonActionComboBox();
            BuildPlaylistFolderSelectionComboBox();
        }

        /// <summary>
        /// Six fixed language codes. The stored code picks the initial selection.
        /// </summary>
        private void BuildLanguagesComboBox()
        {
            var languages = new List<LanguageItem>
            {
                new LanguageItem("en-US"),
                new LanguageItem("de-DE"),
                new LanguageItem("es-ES"),
                new LanguageItem("fr-FR"),
                new LanguageItem("it-IT"),
                new LanguageItem("nl-NL")
            };

            // SelectedItem is set after ItemsSource, so the item is in the list. A code not in the
            // list selects nothing.
            ComboBoxLanguages.ItemsSource = languages;
            ComboBoxLanguages.SelectedItem = languages.SingleOrDefault(l => l.LanguageCode == Settings.Instance.LanguageCode);
        }

        /// <summary>
        /// Saves the selected index before Clear, which drops the selection. That lets a rebuild
        /// for a new language restore the same action.
        /// </summary>
        private void BuildCrossButtonActionComboBox()
        {
            var index = ComboBoxCrossButtonAction.SelectedIndex;

            // Clearing removes the current selection while the SelectionChanged handler is
            // attached.
            ComboBoxCrossButtonAction.Items.Clear();

            var actions = new List<string>
            {
                // always prompt the user for the action
                Strings.CloseAppActionPrompt,

                // exit application
                Strings.CloseAppActionExitApplication,

                // minimize application to notification area
                Strings.MinimizeToNotificationArea
            };

            foreach (var action in actions)
            {
                ComboBoxCrossButtonAction.Items.Add(action);
            }

            // -1 means the combo has never been filled, so the stored action is used.
            ComboBoxCrossButtonAction.SelectedIndex = index == -1 ? (int)Settings.Instance.CloseAppAction : index;
        }

        /// <summary>
        /// Works like the close-action combo. When nothing has been selected yet, the stored option
        /// is used if it has a value. A null option leaves nothing selected.
        /// </summary>
        private void BuildPlaylistFolderSelectionComboBox()
        {
            var options = new List<string>
            {
                // create a subfolder based on the playlist name, and store video/audio content to this folder
                Strings.NewSubfolderPlaylistOption,

                // use the same folder for storing video/audio content from playlist
                Strings.SameFolderPlaylistOption,
            };

            // Read before Clear, which would otherwise lose the current selection.
            var index = ComboBoxPlaylistFolderSelection.SelectedIndex;
            var option = Settings.Instance.PlaylistFolderOption;

            ComboBoxPlaylistFolderSelection.Items.Clear();

            foreach(var item in options)
            {
                ComboBoxPlaylistFolderSelection.Items.Add(item);
            }

            if (index == -1)
            {
                if (option.HasValue)
                {
                    ComboBoxPlaylistFolderSelection.SelectedIndex = (int)option.Value;
                }
            }
            else
            {
                ComboBoxPlaylistFolderSelection.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Saves first, then unsubscribes, so the Language singleton stops calling
        /// ApplyCurrentLocalization on this closed window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            SaveSettings();
            Rennonex.Localization.Language.Instance.LanguageChanged -= OnLanguageChanged;

            base.OnClosing(e);
        }

        /// <summary>
        /// Keeps the limit box usable only while simultaneous downloads are allowed.
        /// </summary>
        private void OnAllowSimDownloadsCheckedChanged(object sender, RoutedEventArgs e)
        {
            NumericMaxDownloads.IsEnabled = CheckBoxAllowSimDownloads.IsChecked == true;
        }

        /// <summary>
        /// A pick is stored in Settings at once and shown in the label. Cancelling the dialog
        /// leaves both unchanged.
        /// </summary>
        private void OnVideoFolderButtonClick(object sender, RoutedEventArgs e)
        {
            using var dialog = new FolderBrowserDialog
            {
                SelectedPath = Settings.Instance.DefaultVideosDownloadFolder,
                Description = Strings.ChooseDefaultDownloadFolder
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Settings.Instance.DefaultVideosDownloadFolder = dialog.SelectedPath;
                LabelVideoFolder.Text = Settings.Instance.DefaultVideosDownloadFolder;
            }
        }

        /// <summary>
        /// Same flow as the video folder, applied to the audio download folder.
        /// </summary>
        private void OnMusicFolderButtonClick(object sender, RoutedEventArgs e)
        {
            using var dialog = new FolderBrowserDialog
            {
                SelectedPath = Settings.Instance.DefaultAudiosDownloadFolder,
                Description = Strings.ChooseDefaultDownloadFolder
            };

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Settings.Instance.DefaultAudiosDownloadFolder = dialog.SelectedPath;
                LabelMusicFolder.Text = Settings.Instance.DefaultAudiosDownloadFolder;
            }
        }

        /// <summary>
        /// Applies a new language immediately and relabels this window, rather than waiting for
        /// SaveSettings.
        /// </summary>
        private void OnLanguageSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler reads the selection from the ComboBox that raised the event.
            var selectedLanguage = (LanguageItem)((System.Windows.Controls.ComboBox)sender).SelectedItem;

            // no change, we don't need to do anything at this point
            if (Settings.Instance.LanguageCode == selectedLanguage.LanguageCode)
            {
                return;
            }

            Settings.Instance.LanguageCode = selectedLanguage.LanguageCode;
            Rennonex.Localization.Language.Instance.SetLanguage(selectedLanguage.LanguageCode);

            ApplyCurrentLocalization();
        }

        private void OnStartWithWindowsCheckedChanged(object sender, RoutedEventArgs e)
        {
            // Stored as soon as the switch changes, not in SaveSettings.
            Settings.Instance.StartWithWindows = ((WPFToggleSwitch.ToggleSwitch)sender).IsChecked == true;
        }

        private void OnCrossButtonActionSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is cast straight to the enum, following the item order built in
            // BuildCrossButtonActionComboBox.
            Settings.Instance.CloseAppAction = (CloseAppActions)ComboBoxCrossButtonAction.SelectedIndex;
        }

        private void OnPlaylistFolderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the new-subfolder option and 1 is the same-folder option, following the
            // list order in BuildPlaylistFolderSelectionComboBox.
            Settings.Instance.PlaylistFolderOption = (PlaylistFolderOptions) ComboBoxPlaylistFolderSelection.SelectedIndex;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call skips raising when no listener is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Relabels the window whenever the Language singleton reports a change, until OnClosing
        /// unsubscribes.
        /// </summary>
        private void OnLanguageChanged(object sender, LanguageChangedEventArgs args)
        {
            ApplyCurrentLocalization();
        }

        /// <summary>
        /// Callback registered with the SDK in the EnableBrightDataSDK setter. It forwards to
        /// update_choice.
        /// </summary>
        private void OnChoiceChanged()
        {
            update_choice();
        }

        /// <summary>
        /// Maps the SDK choice onto the property. 0 and 2 turn it off. 1 turns it on and hides both
        /// ad panels. Any other value changes nothing. The field is written directly so the setter
        /// does not reinitialise the SDK.
        /// </summary>
        private void update_choice()
        {
            switch (lum_sdk.api.choice)
            {
                case 0:
                case 2: // NO
                    _EnableBrightDataSDK = false;
                    RaisePropertyChanged(nameof(EnableBrightDataSDK));
                    break;

                case 1: // OK
                    _EnableBrightDataSDK = true;
                    RaisePropertyChanged(nameof(EnableBrightDataSDK));

                    // With no Parent, the method returns before hiding either ad panel.
                    if (Parent != null)
                    {
                        Parent.HideBottomAd(true);
                    }

                    if (Parent == null)
                    {
                        return;
                    }

                    Parent.HideRightAd(true);
                    break;
            }
        }
    }
}
