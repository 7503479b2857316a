/*
 * Dialog offering a Pro upgrade that reports the user's choice through DialogResult: false when
 * closed, true when the purchase link is opened, and, for license activation, whether the license
 * window returned OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Rennonex.Wpf.Xaml
{
    /// <summary>
    /// Interaction logic for ProOnExitPopup.xaml
    /// </summary>
    public partial class ProOnExitPopup : Window
    {
        public ProOnExitPopup()
        {
            InitializeComponent();
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        private void OnPurchaseButtonClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            MainWindow.RunDefaultApp(Localization.Strings.RennonexProUpgradeLink, false, false);
        }

        private void OnActivateLicenseClick(object sender, MouseButtonEventArgs e)
        {
            var licenseWindow = new LicenseWindow(LicenseWindow.Cause.UpgradeToPro);
            // Blocks until the license window closes; its Windows Forms result sets this dialog's
            // result below.
            var result = licenseWindow.ShowDialog(Program.MainWindow);

            // If the user purchased and registered a Pro license, the result will be OK
            this.DialogResult = result == System.Windows.Forms.DialogResult.OK;
            this.Close();
        }
    }
}
