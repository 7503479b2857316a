using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Rennonex
{
    /// <summary>
    /// A message box with an optional image and its own buttons, each closing the window with its
    /// DialogResult. Without buttons it asks Yes, No or Ignore.
    /// </summary>
    public class PromptWindow : Form
    {
        /// <summary>
        /// Each dictionary key is a button caption and its value is the DialogResult that button
        /// closes the window with.
        /// </summary>
        public PromptWindow(string caption, string message, Image image, Dictionary<string, DialogResult> buttons = null)
        {
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // CenterParent only centers the window when it is shown with ShowDialog and an owner.
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            TableLayoutPanel layout = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, RowCount = 2 };

            // Without an image, column 0 stays empty and the message still sits in column 1.
            if (image != null)
                layout.Controls.Add(new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.AutoSize, Margin = new Padding(0, 0, 12, 12) }, 0, 0);

            // Width 400 with height 0 wraps long messages at 400 pixels and lets the label grow
            // downwards.
            layout.Controls.Add(new Label { Text = message, AutoSize = true, MaximumSize = new Size(400, 0), Margin = new Padding(0, 0, 0, 12) }, 1, 0);

            FlowLayoutPanel buttonPanel = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };

            foreach (KeyValuePair<string, DialogResult> button in buttons ?? new Dictionary<string, DialogResult> { { "Yes", DialogResult.Yes }, { "No", DialogResult.No }, { "Ignore", DialogResult.Ignore } })
                buttonPanel.Controls.Add(new Button { Text = button.Key, DialogResult = button.Value, AutoSize = true });

            layout.Controls.Add(buttonPanel, 1, 1);
            Controls.Add(layout);
        }
    }
}
