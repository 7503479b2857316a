using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Rennonex.Controls.TooltipEx
{
    public partial class ToolTipCore : System.ComponentModel.Component
    {
        #region Private components

        private readonly System.Windows.Forms.Timer _durationTimer;
        private ToolTipWindow _currentToolTip;
        private IContainer components;

        #endregion
        #region Innder classes

        /// <summary>
        /// Native window that takes care about window itself.
        /// </summary>
        private sealed class ToolTipWindow : NativeWindow, IDisposable
        {
            /// <summary>
            /// Information about internal tooltip.
            /// </summary>
            private WinApiManager.TOOLINFO _toolInfo;
            /// <summary>
            /// Native font the tooltip draws its sizing text with; deleted with the window.
            /// </summary>
            private IntPtr _hFont;
            /// <summary>
            /// Control that defines content of internal tooltip.
            /// </summary>
            public readonly ContentPanel ContentPanel;

            #region Methods

            #region Public methods
            /// <summary>
            /// Initializes new instance of <see cref="ToolTipWindow"/> class.
            /// </summary>
            /// <param name="content">Content of internal tooltip.</param>
            /// <param name="ownerHandle">Handle of tooltip's owner window</param>
            /// <param name="x">X coordinate.</param>
            /// <param name="y">Y coordinate.</param>
            public ToolTipWindow(Control content, IntPtr ownerHandle, int x, int y)
            {
                // Initialize internal window.
                CreateParams createParams = new CreateParams
                {
                    ClassName = $"Special42{1337}",
                    Style = 0x01,   // TTS_ALWAYSTIP
                    ExStyle = 0x88, // WS_EX_TOPMOST | WS_EX_TOOLWINDOW
                };
                // The handle must exist before the font is read and the tool is added, since both
                // send messages to it.
                CreateHandle(createParams);

                // Create tool info.
                string contentSpacing = GetSizingText(content);
                // Tracking and activation later refer to this stored tool, so it must stay
                // unchanged for as long as the window lives.
                _toolInfo = CreateTool(contentSpacing, ownerHandle);

                // Place content inside panel.
                content.Left = 7;
                // The panel below adds these offsets on both sides, so they act as the inner
                // margin around the content.
                content.Top = 4;

                // Create panel.
                ContentPanel = new ContentPanel(Handle)
                {
                    Width = content.Width + content.Left * 2 - 1,
                    Height = content.Height + content.Top * 2
                };
                ContentPanel.Controls.Add(content);

                // Position tooltip and show it.
                WinApiManager.SendMessage(Handle, 0x0412 /* TTM_TRACKPOSITION */, 0, WinApiManager.MakeLong(x, y));
                // The position is set before activation so the tooltip first shows at the given
                // point.
                WinApiManager.SendMessage(Handle, 0x0411 /* TTM_TRACKACTIVATE */, 1, ref _toolInfo);
            }

            /// <summary>
            /// Disposes control.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
            }
            #endregion

            #region Helpers
            /// <summary>
            /// Disposes control.
            /// </summary>
            /// <param name="disposing">Value that indicates dispossing process.</param>
            private void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // Tracking is turned off before the tool is removed so the window stops
                    // showing first; the handle is destroyed last because both messages need it.
                    WinApiManager.SendMessage(Handle, 0x0411 /* TTM_TRACKACTIVATE */, 0, ref _toolInfo);
                    WinApiManager.SendMessage(Handle, 0x0433 /* TTM_DELTOOLW */, 0, ref _toolInfo);

                    if (ContentPanel != null)
                    {
                        // The content is detached before the panel is disposed, so disposing the
                        // panel does not also dispose the caller's control.
                        ContentPanel.Controls.Clear();
                        ContentPanel.Dispose();
                    }

                    DestroyHandle();
                    WinApiManager.DeleteObject(_hFont);
                }
            }
            #endregion

            #region Helpers
            /// <summary>
            /// Creates tool for window.
            /// </summary>
            /// <returns>Tool.</returns>
            private WinApiManager.TOOLINFO CreateTool(string contentSpacing, IntPtr ownerHandle)
            {
                WinApiManager.TOOLINFO toolInfo = new WinApiManager.TOOLINFO();
                toolInfo.cbSize = Marshal.SizeOf(toolInfo);
                toolInfo.uFlags = 0xA1; // TTF_IDISHWND | TTF_TRACK | TTF_ABSOLUTE
                toolInfo.uId = ownerHandle;
                toolInfo.hwnd = ownerHandle;
                toolInfo.lpszText = contentSpacing;

                // A zero result means the tool was not added, and the tooltip could never be
                // shown.
                if (WinApiManager.SendMessage(Handle, 0x0432 /* TTM_ADDTOOLW */, 0, ref toolInfo) == 0)
                {
                    throw new Exception();
                }
                // Lifts the width limit so the long dotted line is not wrapped, which would change
                // the computed size.
                WinApiManager.SendMessage(Handle, 0x0418 /* TTM_SETMAXTIPWIDTH */, 0, SystemInformation.MaxWindowTrackSize.Width);

                return toolInfo;
            }

            /// <summary>
            /// Builds text that gives the tooltip the size of its content.
            /// </summary>
            /// <param name="content">Content of tooltip.</param>
            /// <returns>Spaced string.</returns>
            private string GetSizingText(Control content)
            {
                StringBuilder sb = new StringBuilder();
                IntPtr fontPtr = WinApiManager.SendMessage(Handle, 0x0031 /* WM_GETFONT */, 0, 0);
                Font windowFont = Font.FromHfont(fontPtr);
                // A one-point font keeps each line and each dot small, so the text can match the
                // content size in fine steps.
                using Font font = new Font(windowFont.FontFamily, 1);
                windowFont.Dispose();
                _hFont = font.ToHfont();
                // The tooltip sizes itself from the text in its own font, so that font must be the
                // same one used for measuring below.
                WinApiManager.SendMessage(Handle, 0x0030 /* WM_SETFONT */, (int)_hFont, 1);

                Size textSize = TextRenderer.MeasureText(".", font);

                // Rounds up so the stacked lines are at least as tall as the content: for a
                // 40-pixel-high content and 6-pixel lines, (40 + 5) / 6 = 7 lines.
                int count = (content.Height + textSize.Height - 1) / textSize.Height;
                for (int i = 0; i < count; i++)
                {
                    sb.Append("//\r\n");
                }

                textSize = TextRenderer.MeasureText(sb.ToString(), font);
                // Widens the target by the gap between text height and content height, so the
                // native margins around the text match the margins around the content once the
                // text is stretched.
                int width = content.Width + textSize.Height - content.Height;
                // Grows the text one dot at a time until it reaches the target width, so the
                // native window sizes itself to hold the content.
                while (textSize.Width < width)
                {
                    sb.Append(".");
                    textSize = TextRenderer.MeasureText(sb.ToString(), font);
                }
                return sb.ToString();
            }
            #endregion

            #endregion
        }

        /// <summary>
        /// This control is used as container and defines its content.
        /// </summary>
        private partial class ContentPanel : UserControl
        {
            private readonly IntPtr _toolTipHwnd;

            /// <summary>
            /// Lets the tooltip window paint the background so alpha channel would work.
            /// </summary>
            /// <param name="e">Paint event information.</param>
            protected override void OnPaintBackground(PaintEventArgs e)
            {
                // The device context of this paint event is handed to the tooltip window so it can
                // draw its own background under the content.
                WinApiManager.SendMessage(_toolTipHwnd, 0x0318 /* WM_PRINTCLIENT */, (int)e.Graphics.GetHdc(), 0);
                e.Graphics.ReleaseHdc();
            }
        }
        #endregion
        #region Public methods

        public ToolTipCore()
        {
            InitializeComponent();
            _durationTimer = new System.Windows.Forms.Timer(components);
            _durationTimer.Tick += OnDurationTimerTick;
        }

        /// <summary>
        /// Shows tooltip with given content.
        /// </summary>
        /// <param name="content">Content of tooltip.</param>
        /// <param name="ownerHandle">Handle of tooltip's owner window.</param>
        /// <param name="x">X coordinate.</param>
        /// <param name="y">Y coordinate.</param>
        /// <param name="duration">Time in milliseconds after which tooltip hides; zero or less keeps it shown.</param>
        public void Show(Control content, IntPtr ownerHandle, int x, int y, int duration)
        {
            if (content == null)
            {
                throw new ArgumentNullException();
            }
            if (ownerHandle == IntPtr.Zero)
            {
                throw new ArgumentNullException();
            }

            // Only one tooltip exists at a time, so any earlier one is closed and its timer
            // stopped first.
            Hide();
            _currentToolTip = new ToolTipWindow(content, ownerHandle, x, y);
            // Moving the mouse into the content closes the tooltip.
            _currentToolTip.ContentPanel.MouseEnter += OnContentMouseEnter;

            // With zero or a negative duration no timer starts, and the tooltip stays until it is
            // hidden or replaced.
            if (duration > 0)
            {
                _durationTimer.Interval = duration;
                _durationTimer.Start();
            }
        }

        /// <summary>
        /// Hides current tooltip.
        /// </summary>
        public void Hide()
        {
            if (_durationTimer != null)
            {
                _durationTimer.Stop();
            }

            ToolTipWindow toolTip = _currentToolTip;
            if (toolTip != null)
            {
                // The field is cleared before disposing, so a repeated call to Hide finds nothing
                // left to dispose.
                _currentToolTip = null;
                toolTip.Dispose();
            }
        }

        #endregion
        #region Helpers

        ~ToolTipCore()
        {
            // Only unmanaged cleanup may run from the finalizer, so the native window is not
            // touched here.
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_currentToolTip != null)
                {
                    _currentToolTip.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        #endregion
        #region Methods

        #region Events
        private void OnDurationTimerTick(object sender, EventArgs e) {
            Hide();
        }
        
        private void OnContentMouseEnter(object sender, EventArgs e) {
            // The timer is stopped so it cannot fire after the tooltip is gone.
            _durationTimer.Stop();
            Hide();
        }
        #endregion

        #endregion
    }
}
