using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rennonex.Controls;
using Rennonex.License;

namespace Rennonex.Ads
{
    /// <summary>
    /// The free-mode ad banners of the main window: one along the bottom edge and one along the
    /// right edge, each a browser on the ad page (Settings.AdsUrl) with a close button.
    /// </summary>
    public static class AdsHelper
    {
        private static Panel _bottomAd;
        private static Panel _rightAd;

        public static void ShowBottomAd()
        {
            ShowAd(ref _bottomAd, DockStyle.Bottom, new Size(0, 90));
        }

        public static void ShowRightAd()
        {
            ShowAd(ref _rightAd, DockStyle.Right, new Size(160, 0));
        }

        public static void HideBottomAd()
        {
            HideAd(_bottomAd);
        }

        public static void HideRightAd()
        {
            HideAd(_rightAd);
        }

        /// <summary>
        /// A 16x16 cross at (x, y), hidden until the caller shows it.
        /// </summary>
        public static Control CreateCloseButton(int x, int y)
        {
            Bitmap image = new Bitmap(16, 16);

            using (Graphics graphics = Graphics.FromImage(image))
            using (Pen pen = new Pen(Color.DimGray, 2))
            {
                graphics.Clear(Color.WhiteSmoke);
                graphics.DrawLine(pen, 4, 4, 11, 11);
                graphics.DrawLine(pen, 11, 4, 4, 11);
            }

            return new PictureBox { Image = image, Location = new Point(x, y), Size = new Size(16, 16), Cursor = Cursors.Hand, Visible = false };
        }

        /// <summary>
        /// Licensed and trial users see no ads. The banner is made once and shown again later.
        /// </summary>
        private static void ShowAd(ref Panel ad, DockStyle dock, Size size)
        {
            Form window = Program.MainWindow;

            if (LicenseHelper.IsGenuine || LicenseHelper.IsTrialActivated || window == null)
                return;

            if (window.InvokeRequired)
            {
                window.Invoke(dock == DockStyle.Bottom ? new Action(ShowBottomAd) : ShowRightAd);
                return;
            }

            if (ad == null)
            {
                Panel panel = new Panel { Dock = dock, Size = size };
                WebBrowserEx browser = new WebBrowserEx { Dock = DockStyle.Fill, ScrollBarsEnabled = false, ScriptErrorsSuppressed = true };
                browser.NewWindow3 += (sender, args) =>
                {
                    args.Cancel = true;
                    MainWindow.RunDefaultApp(args.Url, false, false);
                };

                Control closeButton = CreateCloseButton(0, 0);
                closeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                closeButton.Click += (sender, args) => HideAd(panel);

                panel.Controls.Add(closeButton);
                panel.Controls.Add(browser);
                window.Controls.Add(panel);

                // Docked before the filling control, so the banner keeps clear of the menu and the
                // other edge bars.
                Control fill = window.Controls.Cast<Control>().FirstOrDefault(control => control.Dock == DockStyle.Fill);
                if (fill != null)
                    window.Controls.SetChildIndex(panel, window.Controls.GetChildIndex(fill) + 1);

                closeButton.Left = panel.ClientSize.Width - closeButton.Width;
                closeButton.Visible = true;
                closeButton.BringToFront();
                browser.Navigate(Settings.Instance.AdsUrl);
                ad = panel;
            }

            ad.Visible = true;
        }

        private static void HideAd(Control ad)
        {
            if (ad != null)
                ControlHelper.SetVisible(ad, false);
        }
    }
}
