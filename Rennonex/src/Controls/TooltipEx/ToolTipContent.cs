/*
 * Sizes a borderless rich text box with no scroll bars to fit its text and reports the fitted
 * size. The constructor builds it hidden at a default size, and InitializeControls(string) shows
 * it, resets its colors and loads text capped at TextMaxLength. The box's ContentsResized event
 * then resizes the control within a limit and raises ToolTipContentReady with the width and
 * height. The box's Tag acts as a flag that mutes resizing while the box is being reset.
 */
#pragma warning disable CS8602 // Dereference of a possibly null reference.

using System.Drawing;
using System.Windows.Forms;

namespace Rennonex.Controls.TooltipEx
{
    public class ToolTipContent : UserControl
    {
        public const int TextMaxLength = 1000;
        
        /// <summary>
        /// The default is 700x350, so _maxSize becomes 1190x595 (700*1.7 and 350*1.7).
        /// </summary>
        private readonly Size _defaultSize;
        private Size _maxSize;
        private Color _defaultForeColor;
        private Color _defaultBackColor;

        private System.ComponentModel.IContainer components;
        private RichTextBox richTextBox;
        
        public event ToolTipContentEventHandler ToolTipContentReady;

        public ToolTipContent()
        {
            _defaultSize = new Size(700, 350);
            InitializeComponent();
            // Must follow InitializeComponent, because it reads the colors of the created rich
            // text box.
            InitializeMembers();
            InitializeControls();
        }

        public void InitializeControls(string content)
        {
            this.Width = _defaultSize.Width;
            this.Height = _defaultSize.Height;
            richTextBox.Visible = true;

            ClearRichTextBox();

            // Longer text keeps only its first 1000 characters.
            if (content.Length <= TextMaxLength) richTextBox.Text = content;
            else richTextBox.Text = content.Substring(0, TextMaxLength);
        }

        private void InitializeMembers()
        {
            _defaultForeColor = richTextBox.ForeColor;
            _defaultBackColor = richTextBox.BackColor;
            _maxSize = new Size((int)(_defaultSize.Width * 1.7f), (int)(_defaultSize.Height * 1.7f));
        }
        private void InitializeControls()
        {
            this.Width = _defaultSize.Width;
            this.Height = _defaultSize.Height;
            this.BackColor = Color.Transparent;
            richTextBox.Visible = false;
        }

        private void ClearRichTextBox()
        {
            // Setting Tag false makes the resize handler ignore events raised by Clear and the
            // color resets. It is set true again at the end.
            richTextBox.Tag = false;
            richTextBox.Clear();
            richTextBox.ForeColor = _defaultForeColor;
            richTextBox.BackColor = _defaultBackColor;
            richTextBox.Tag = true;
        }

        private void OnRichTextBoxContentsResized(object sender, ContentsResizedEventArgs e)
        {
            var richTextBox = (RichTextBox)sender;

            if (richTextBox.Tag == null) return;
            if (!(bool)richTextBox.Tag) return;
            if (string.IsNullOrEmpty(richTextBox.Text)) return;
            
            // Each side is clamped on its own, so a 1500x200 content rectangle gives 1190x200.
            this.Width = e.NewRectangle.Width > _maxSize.Width ? _maxSize.Width : e.NewRectangle.Width;
            this.Height = e.NewRectangle.Height > _maxSize.Height ? _maxSize.Height : e.NewRectangle.Height;
            
            // The extra 4 pixels are added after clamping, so the height can exceed
            // _maxSize.Height.
            if (richTextBox.Lines.Length > 1) this.Height = this.Height + 4;
            
            ToolTipContentReady?.Invoke(this.Width, this.Height);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))      // dispose
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.richTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // richTextBox
            // 
            this.richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox.Location = new System.Drawing.Point(0, 0);
            this.richTextBox.Name = "richTextBox";
            this.richTextBox.Size = new System.Drawing.Size(350, 170);
            this.richTextBox.TabIndex = 0;
            this.richTextBox.Text = "";
            this.richTextBox.ZoomFactor = 3F;
            this.richTextBox.ScrollBars = RichTextBoxScrollBars.None;
            this.richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBox.ContentsResized += new System.Windows.Forms.ContentsResizedEventHandler(this.OnRichTextBoxContentsResized);
            // 
            // ToolTipContent
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.richTextBox);
            this.Name = "ToolTipContent";
            this.Size = new System.Drawing.Size(350, 170);
            this.ResumeLayout(false);

        }
    }
}
