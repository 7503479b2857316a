using System.Drawing;
using System.Windows.Forms;
using Rennonex.Controls;

namespace Rennonex
{
    /// <summary>
    /// Plays a video preview in a browser: the player page when there is one, otherwise the
    /// video's own page.
    /// </summary>
    public class PlayerWindow : Form
    {
        private readonly WebBrowserEx _webBrowser = new WebBrowserEx { Dock = DockStyle.Fill, ScriptErrorsSuppressed = true };
        private readonly string _url;

        public PlayerWindow(string title, string sourceUrl, bool isLive, string playerSource, string thumbnailUrl)
        {
            Text = title;
            ClientSize = new Size(640, 360);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(_webBrowser);

            _url = string.IsNullOrEmpty(playerSource) ? sourceUrl : playerSource;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            _webBrowser.Navigate(_url);
        }
    }
}
