/*
 * Hosts a localized message above two link buttons, meant to sit inside a tooltip-like parent.
 * Both links hide that parent; the second also clears the ShowVideoOrPlaylistPreferenceTooltip
 * setting. The designer assigns placeholder text, which InitializeControls then replaces, so the
 * constructor's call order matters.
 */
using System.Drawing;
using System.Windows.Forms;
using Rennonex.Localization;

namespace Rennonex.Controls
{
	public class ToolTipContent : UserControl
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Label labelMessage;
		public System.Windows.Forms.LinkLabel lnkBtnOk;
		public System.Windows.Forms.LinkLabel lnkBtnGotIt;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;

		public ToolTipContent()
		{
			InitializeComponent();
			// Runs after InitializeComponent because the designer assigns placeholder text that
			// this overwrites with localized strings.
			InitializeControls();
		}

		private void InitializeControls()
		{
			this.BackColor = Color.Transparent;
			labelMessage.Text = Strings.VideoOrPlaylistDropdownToolTipText;
			lnkBtnOk.Text = Strings.Ok;
			lnkBtnGotIt.Text = Strings.VideoOrPlaylistDropdownToolTipLinkLabel2Text;
		}

		/// <summary>
		/// Hide binds at run time on the parent's actual type; with no parent the call throws.
		/// </summary>
		private void OnOkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			((dynamic)this.Parent).Hide();
		}

		private void OnGotItClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			((dynamic)this.Parent).Hide();
			// Only this link clears the setting; the Ok link just hides the parent.
			Settings.Instance.ShowVideoOrPlaylistPreferenceTooltip = false;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The designer code never assigns components, so it stays null and this disposal
				// is skipped.
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.labelMessage = new System.Windows.Forms.Label();
			this.lnkBtnOk = new System.Windows.Forms.LinkLabel();
			this.lnkBtnGotIt = new System.Windows.Forms.LinkLabel();
			this.tableLayoutPanel.SuspendLayout();
			this.SuspendLayout();

			// tableLayoutPanel
			this.tableLayoutPanel.ColumnCount = 2;
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 19.66667F));
			this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 80.33334F));
			this.tableLayoutPanel.Controls.Add(this.labelMessage, 0, 0);
			this.tableLayoutPanel.Controls.Add(this.lnkBtnOk, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.lnkBtnGotIt, 1, 1);
			this.tableLayoutPanel.Dock = DockStyle.Fill;
			this.tableLayoutPanel.Location = new Point(0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			this.tableLayoutPanel.RowCount = 2;
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 74.78261F));
			this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 25.21739F));
			this.tableLayoutPanel.Size = new System.Drawing.Size(300, 100);
			this.tableLayoutPanel.TabIndex = 3;
			this.tableLayoutPanel.SetColumnSpan(this.labelMessage, 2);

			// labelMessage
			this.labelMessage.Dock = DockStyle.Fill;
			this.labelMessage.Location = new Point(4, 0);
			this.labelMessage.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(292, 74);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.Text = "<placeholder text>";

			// lnkBtnOk
			this.lnkBtnOk.Location = new Point(4, 74);
			this.lnkBtnOk.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lnkBtnOk.Size = new System.Drawing.Size(43, 26);
			this.lnkBtnOk.TabIndex = 1;
			this.lnkBtnOk.TabStop = true;
			this.lnkBtnOk.Name = "lnkBtnOk";
			this.lnkBtnOk.Text = "<placeholder text>";
			this.lnkBtnOk.TextAlign = ContentAlignment.MiddleCenter;
			this.lnkBtnOk.LinkClicked += new LinkLabelLinkClickedEventHandler(OnOkClicked);

			// lnkBtnGotIt
			this.lnkBtnGotIt.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.lnkBtnGotIt.Location = new Point(124, 74);
			this.lnkBtnGotIt.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.lnkBtnGotIt.Size = new System.Drawing.Size(172, 26);
			this.lnkBtnGotIt.TabIndex = 2;
			this.lnkBtnGotIt.TabStop = true;
			this.lnkBtnGotIt.Name = "lnkBtnGotIt";
			this.lnkBtnGotIt.Text = "<placeholder text>";
			this.lnkBtnGotIt.TextAlign = ContentAlignment.MiddleCenter;
			this.lnkBtnGotIt.LinkClicked += new LinkLabelLinkClickedEventHandler(OnGotItClicked);

			// AutoScaleDimensions
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(tableLayoutPanel);
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "ToolTipContent";
			this.Size = new System.Drawing.Size(300, 100);
			this.tableLayoutPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
