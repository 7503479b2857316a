/*
 * Shows a borderless 550 by 390 popup with an embedded browser in a panel and a close button
 * overlaid at its top-right corner. The form loads the page at Url, centres itself over its owner
 * whenever its visibility changes, and passes any new-window request from the page to
 * RunDefaultApp before closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Rennonex.Ads;
using Rennonex.Controls;


namespace Rennonex;

public class BrowserWindow : Form
{
	private string url;

	private IContainer components;

	private WebBrowserEx webBrowser;

	private Panel panel;

	public string Url
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		get
		{
			return url;
		}
		[MethodImpl(MethodImplOptions.NoInlining)]
		private set
		{
			url = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public BrowserWindow()
	{
		InitializeComponent();
		int width = 550;
		int height = 390;
		ClientSize = new Size(width, height);
		webBrowser.NewWindow3 += WebBrowserNewWindow3;
		// The button starts at x = width - 16, so with a width of 550 it sits at x 534, at the
		// form's right edge.
		PictureBox pictureBox = (PictureBox)AdsHelper.CreateCloseButton(width - 16, 0);
		pictureBox.Visible = true;
		pictureBox.Click += CloseButtonClick;
		panel.Controls.Add(pictureBox);
		panel.Controls.SetChildIndex(pictureBox, 1);
		pictureBox.BringToFront();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		webBrowser.Navigate(Url);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void SetVisibleCore(bool value)
	{
		base.SetVisibleCore(value);
		Form owner = Owner;
		// An owner at x 100 that is 800 wide gives 100 + 400 - 275 = 225 for this 550-wide form.
		Location = new Point(owner.Location.X + owner.Width / 2 - Width / 2, owner.Location.Y + owner.Height / 2 - Height / 2);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(BrowserWindow));
		webBrowser = new WebBrowserEx();
		panel = new Panel();
		panel.SuspendLayout();
		SuspendLayout();
		webBrowser.Dock = DockStyle.Fill;
		webBrowser.Location = new Point(0, 0);
		webBrowser.MinimumSize = new Size(20, 20);
		webBrowser.Name = "webBrowser";
		webBrowser.ScriptErrorsSuppressed = true;
		webBrowser.ScrollBarsEnabled = false;
		webBrowser.Size = new Size(550, 390);
		webBrowser.TabIndex = 0;
		panel.Controls.Add(webBrowser);
		panel.Dock = DockStyle.Fill;
		panel.Location = new Point(0, 0);
		panel.Name = "panel";
		panel.Size = new Size(550, 390);
		panel.TabIndex = 1;
		AutoScaleDimensions = new SizeF(8f, 16f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(550, 390);
		Controls.Add(panel);
		FormBorderStyle = FormBorderStyle.None;
		Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
		Name = "Rennonex!";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.Manual;
		Text = "Rennonex!";
		panel.ResumeLayout(false);
		ResumeLayout(false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void WebBrowserNewWindow3(object sender, WebBrowserExNewWindow3EventArgs args)
	{
		// Cancelling stops the browser from opening its own window; the URL goes to RunDefaultApp
		// instead.
		args.Cancel = true;
		MainWindow.RunDefaultApp(args.Url, false, false);
		Close();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void CloseButtonClick(object sender, EventArgs args)
	{
		Close();
	}
}
