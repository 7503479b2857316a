using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Rennonex.Localization;

namespace Rennonex;

/// <summary>
/// A window form for bulk downloading multiple URLs.
/// </summary>
public class BulkDownloadWindow : Form, ILocalizableForm
{
    /// <summary>
    /// Created by InitializeComponent, which the constructor always runs first; only disposed here
    /// if non-null, and InitializeComponent never assigns it.
    /// </summary>
    private IContainer? components = null;
    private Label? labelEnterUrls;
    private Button? buttonCancel;
    private Button? buttonOk;
    private Label? labelFormat;

    /// <summary>
    /// Public so the caller can read the pasted links and the chosen format after ShowDialog
    /// returns OK.
    /// </summary>
    public TextBox? textBoxUrls;
    public ComboBox? comboBoxFormat;

    /// <summary>
    /// Initializes a new instance of the <see cref="BulkDownloadWindow"/> class.
    /// </summary>
    public BulkDownloadWindow()
    {
        InitializeComponent();
        // Runs after InitializeComponent so it overwrites the designer's English placeholder texts
        // with the current language.
        ApplyCurrentLocalization();

        if (comboBoxFormat != null)
        {
            // Index 0 is the localized audio-only entry and is selected by default; callers that
            // map SelectedIndex to a format depend on this order.
            comboBoxFormat.Items.Add(Strings.AudioOnly);
            comboBoxFormat.Items.Add("MP4");
            comboBoxFormat.Items.Add("Format 3");
            comboBoxFormat.Items.Add("Format 4");
            comboBoxFormat.Items.Add("Format 5");
            comboBoxFormat.Items.Add("Format 6");
            // The list is DropDownList, so setting an index here ensures a format is always
            // selected and no free text can be typed.
            comboBoxFormat.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Handles the download button click event, setting the dialog result to OK.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void OnDownloadButtonClick(object sender, EventArgs e)
    {
        // Setting DialogResult on a modal form closes it and returns this value from ShowDialog.
        DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Handles the cancel button click event, setting the dialog result to Cancel.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The event data.</param>
    private void OnButtonCancelClick(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// Applies the current localization to the form controls.
    /// </summary>
    public void ApplyCurrentLocalization()
    {
        Text = Strings.BulkDownload;
        if (labelEnterUrls != null) labelEnterUrls.Text = Strings.EnterYourLinks;
        if (labelFormat != null) labelFormat.Text = Strings.Format;
        if (buttonOk != null) buttonOk.Text = Strings.Download;
        if (buttonCancel != null) buttonCancel.Text = Strings.Cancel;
    }

    /// <summary>
    /// Releases the unmanaged resources used by the form and its controls.
    /// </summary>
    /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Initializes the components and layout of the form.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(BulkDownloadWindow));
        labelEnterUrls = new Label();
        textBoxUrls = new TextBox();
        buttonCancel = new Button();
        comboBoxFormat = new ComboBox();
        buttonOk = new Button();
        labelFormat = new Label();
        SuspendLayout();
        // 
        // labelEnterUrls
        // 
        labelEnterUrls.AutoSize = true;
        labelEnterUrls.Location = new Point(13, 13);
        labelEnterUrls.Name = "labelEnterUrls";
        labelEnterUrls.Size = new Size(106, 17);
        labelEnterUrls.TabIndex = 0;
        labelEnterUrls.Text = "Enter your URLs:";
        // 
        // textBoxUrls
        // 
        textBoxUrls.Location = new Point(12, 43);
        textBoxUrls.Multiline = true;
        textBoxUrls.Name = "textBoxUrls";
        textBoxUrls.Size = new Size(703, 320);
        textBoxUrls.TabIndex = 1;
        // 
        // buttonCancel
        // 
        buttonCancel.Location = new Point(624, 405);
        buttonCancel.Name = "buttonCancel";
        buttonCancel.Size = new Size(90, 33);
        buttonCancel.TabIndex = 3;
        buttonCancel.Text = "Cancel";
        buttonCancel.UseVisualStyleBackColor = true;
        buttonCancel.Click += OnButtonCancelClick;
        // 
        // comboBoxFormat
        // 
        comboBoxFormat.DropDownStyle = ComboBoxStyle.DropDownList;
        comboBoxFormat.FormattingEnabled = true;
        comboBoxFormat.Location = new Point(71, 369);
        comboBoxFormat.Name = "comboBoxFormat";
        comboBoxFormat.Size = new Size(194, 24);
        comboBoxFormat.TabIndex = 2;
        // 
        // buttonOk
        // 
        buttonOk.Location = new Point(498, 405);
        buttonOk.Name = "buttonOk";
        buttonOk.Size = new Size(120, 33);
        buttonOk.TabIndex = 4;
        buttonOk.Text = "Download";
        buttonOk.UseVisualStyleBackColor = true;
        buttonOk.Click += OnDownloadButtonClick;
        // 
        // labelFormat
        // 
        labelFormat.AutoSize = true;
        labelFormat.Location = new Point(13, 372);
        labelFormat.Name = "labelFormat";
        labelFormat.Size = new Size(52, 17);
        labelFormat.TabIndex = 5;
        labelFormat.Text = "Format:";
        // 
        // BulkDownloadWindow
        // 
        AutoScaleDimensions = new SizeF(8F, 16F);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(727, 450);
        Controls.Add(labelFormat);
        Controls.Add(buttonOk);
        Controls.Add(buttonCancel);
        Controls.Add(comboBoxFormat);
        Controls.Add(textBoxUrls);
        Controls.Add(labelEnterUrls);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        Icon = (Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        Name = "BulkDownloadWindow";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Bulk Download";
        ResumeLayout(false);
        PerformLayout();
    }
}
