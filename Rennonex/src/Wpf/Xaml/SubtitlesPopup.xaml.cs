/*
 * Shows the given subtitles as a popup's data context with a localized caption, and closes the
 * popup once it loses focus.
 */
using Rennonex.Localization;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Rennonex.Wpf.Xaml;

public partial class SubtitlesPopup : Window, ILocalizableForm
{
    public SubtitlesPopup(IEnumerable<SubtitleViewModel> subtitles)
    {
        DataContext = subtitles;
        InitializeComponent();
        // Must run after InitializeComponent, which creates LabelCaption.
        ApplyCurrentLocalization();
    }

    private void OnSubtitlesPopupDeactivated(object sender, EventArgs e)
    {
        Close();
    }

    public void ApplyCurrentLocalization()
    {
        LabelCaption.Text = Strings.SelectSubtitlesToDownload;
    }
}
