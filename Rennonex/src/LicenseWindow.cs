/*
 * Runs the license dialog, where the user can buy a subscription, request a trial code and then
 * activate it, or activate a product key through TurboActivate. The constructor picks the starting
 * radio button and visible panel from the Cause argument and from the license state in
 * LicenseHelper and Settings. The Next button acts on whichever radio button is checked. The two
 * trial steps send HTTP requests through HttpUtil, and their callbacks pass every UI change
 * through ThreadHelper.ExecuteOnUiThread, while key activation runs inline.
 * Settings.Instance.TrialRequested is the shared flag that decides whether the trial path asks for
 * name and email or for the emailed code.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Rennonex.Common;
using Rennonex.Debug;
using Rennonex.License;
using wyDay.TurboActivate;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Rennonex.Localization;
using Microsoft.Win32;
using Rennonex.Ads;

namespace Rennonex
{
    /// <summary>
    /// Implements ILocalizableForm through ApplyCurrentLocalization, which writes the localized
    /// texts into the controls built by InitializeComponent.
    /// </summary>
    public sealed class LicenseWindow : System.Windows.Forms.Form, ILocalizableForm
    {
        /// <summary>
        /// Tells the constructor why the window was opened; each value chooses the first checked
        /// radio button and the visible trial panel, and only Normal adds the version line to the
        /// title.
        /// </summary>
        public enum Cause
        {
            Normal,
            ProOnlyFeature,
            ActivateTrial,
            UpgradeToPro
        }

        /// <summary>
        /// Used by ValidateEmail; the \A and \Z anchors make the whole text match or fail, so empty
        /// text or text with no '@' is rejected.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex _validEmailRegex = new Regex(@"\A(?:[a-z0-9!#$%&'*+=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z");
        /// <summary>
        /// Applied by OnProductKeyValidating to the trimmed key text; IgnoreCase lets lower-case
        /// letters match the A-Z classes.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex _productKeyRegex = new Regex("^([0-9A-Z]{4})-([0-9A-Z]{4})-([0-9A-Z]{4})-([0-9A-Z]{4}[^0-9A-Z])$", RegexOptions.IgnoreCase);

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.PictureBox pictureBoxBrand;
        private System.Windows.Forms.Panel panelControlButtons;
        private System.Windows.Forms.Button buttonNext;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelSeparator;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelReminder;
        private System.Windows.Forms.TextBox textBoxEmail;
        private System.Windows.Forms.Label labelEmail;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.TextBox textBoxProductKey;
        private System.Windows.Forms.RadioButton radioBtnActivate;
        private System.Windows.Forms.RadioButton radioBtnTrial;
        private System.Windows.Forms.RadioButton radioBtnPurchase;
        private System.Windows.Forms.Panel panelRequestTrial;
        private System.Windows.Forms.Panel panelTrialActivation;
        private System.Windows.Forms.Label labelEnterActivationCode;
        private System.Windows.Forms.Label labelCode;
        private System.Windows.Forms.TextBox textBoxCode;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Panel panelTrialDaysRemain;
        private System.Windows.Forms.ProgressBar progressBarTrialDaysLeft;
        private System.Windows.Forms.Label labelTrialDaysLeft;
        private System.Windows.Forms.Label lblEnterActivationCode;
        private System.Windows.Forms.Label lblResendCode;

        public LicenseWindow(Cause cause = Cause.Normal)
        {
            InitializeComponent();
            // Must come after InitializeComponent because it writes into the controls created
            // there; it also puts the placeholder text into textBoxProductKey.
            ApplyCurrentLocalization();
            Text = LicenseHelper.GetAppTitle(false);

            labelTitle.Text = LicenseHelper.GetAppTitle(false);

            if (cause == Cause.Normal)
            {
                labelTitle.Text = labelTitle.Text
                    + Environment.NewLine
                    + Localization.Strings.Version + " " + Application.ProductVersion;
            }

            labelTitle.Text = labelTitle.Text
                + Environment.NewLine
                + string.Format("© {0}", DateTime.Now.Year);

            switch (cause)
            {
                case Cause.ActivateTrial:
                    radioBtnTrial.Checked = true;
                    panelRequestTrial.Visible = false;
                    panelTrialActivation.Visible = true;
                    panelTrialActivation.Enabled = true;
                    panelTrialDaysRemain.Visible = false;
                    break;

                case Cause.Normal:
                    // Next stays disabled until a radio button changes. In the TrialRequested
                    // branch below, checking radioBtnTrial raises the CheckedChanged handler,
                    // which turns Next back on.
                    buttonNext.Enabled = false;

                    if (LicenseHelper.IsGenuine)
                    {
                        if (!string.IsNullOrEmpty(LicenseHelper.LicensedTo))
                        {
                            labelTitle.Text = labelTitle.Text
                                + Environment.NewLine
                                + Localization.Strings.RegisteredTo + " " + LicenseHelper.LicensedTo;
                        }

                        // With a genuine license all three choices are disabled, so no radio ever
                        // changes and Next stays disabled; the dialog then only shows the license
                        // holder.
                        radioBtnPurchase.Enabled = radioBtnTrial.Enabled = radioBtnActivate.Enabled = false;
                        panelRequestTrial.Enabled = false;
                    }
                    else if (Settings.Instance.TrialRequested && !LicenseHelper.IsTrialActivated)
                    {
                        panelTrialDaysRemain.Visible = false;
                        panelRequestTrial.Visible = false;
                        panelTrialActivation.Visible = true;
                        radioBtnTrial.Checked = true;
                    }
                    break;

                case Cause.ProOnlyFeature:
                    this.labelTitle.Text = Localization.LicenseWindow.Strings.ProOnlyGetTheTrial;
                    radioBtnTrial.Checked = true;
                    panelRequestTrial.Visible = true;
                    panelRequestTrial.Enabled = true;
                    panelTrialActivation.Visible = false;
                    panelTrialDaysRemain.Visible = false;
                    break;
                case Cause.UpgradeToPro:
                    radioBtnActivate.Checked = true;
                    break;
            }

            // A trial that is activated or expired hides both trial entry panels and shows the
            // days-left panel instead, even for the ActivateTrial cause.
            if (!LicenseHelper.IsGenuine && (LicenseHelper.IsTrialActivated || LicenseHelper.IsTrialExpired))
            {
                panelRequestTrial.Visible = panelTrialActivation.Visible = false;

                if (LicenseHelper.IsTrialExpired)
                {
                    this.labelTrialDaysLeft.Text = (Localization.LicenseWindow.Strings.TrialHasExpired);
                }
                else
                {
                    this.labelTrialDaysLeft.Text = (String.Format(Localization.LicenseWindow.Strings.TrialActivated_DaysLeft, LicenseHelper.TrialDaysLeft.Value));
                }

                try
                {
                    // The bar's Maximum is 7, so 10 days left makes the setter throw
                    // ArgumentOutOfRangeException, an ArgumentException; the catch leaves the bar
                    // at its old value while the label still shows 10.
                    progressBarTrialDaysLeft.Value = (int)LicenseHelper.TrialDaysLeft.Value;
                }
                catch (ArgumentException)
                {
                }

                panelTrialDaysRemain.Visible = true;

                radioBtnTrial.Enabled = false;

                if (cause != Cause.UpgradeToPro)
                {
                    // Checking Purchase runs the CheckedChanged handler, which disables the key
                    // box and the request panel and enables Next; UpgradeToPro keeps the Activate
                    // choice set in the switch.
                    radioBtnPurchase.Checked = true;
                }
            }
        }

        /// <summary>
        /// Shared by all three radio buttons. It runs both for the button that becomes checked and
        /// for the one that loses its check, and it derives all state from the sender alone.
        /// </summary>
        private void OnRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            if (sender == radioBtnActivate)
            {
                textBoxProductKey.Enabled = true;
            }
            else
            {
                textBoxProductKey.Enabled = false;

                if (sender == radioBtnPurchase)
                {
                    panelRequestTrial.Enabled = false;
                }
            }

            // Disables the request panel for every sender, so only the trial button enables it
            // again below.
            panelRequestTrial.Enabled = false;

            if (sender == radioBtnTrial)
            {
                textBoxProductKey.Enabled = false;
                panelRequestTrial.Enabled = true;
            }

            // Any radio change enables Next, which is how the Normal cause gets it back after the
            // constructor disabled it.
            buttonNext.Enabled = true;
        }

        /// <summary>
        /// Because the form uses AutoValidate.EnableAllowFocusChange, setting Cancel marks the
        /// field as invalid but still lets focus leave it.
        /// </summary>
        private void OnNameValidating(object sender, CancelEventArgs e)
        {
            string reason;

            if (!this.ValidateName(out reason))
            {
                e.Cancel = true;
                errorProvider.SetError(textBoxName, reason);
            }
            else
            {
                // Clear removes the error icons of every control on the provider, not only this
                // text box.
                errorProvider.Clear();
            }
        }

        /// <summary>
        /// Empty text fails and text longer than 60 characters fails, so 61 characters are rejected
        /// and 60 pass; whitespace-only text passes.
        /// </summary>
        private bool ValidateName(out string reason)
        {
            if (string.IsNullOrEmpty(textBoxName.Text))
            {
                reason = Localization.LicenseWindow.Strings.NameIsEmpty;
                return false;
            }
            if (textBoxName.Text.Length > 60)
            {
                reason = Localization.LicenseWindow.Strings.NameIsTooBig;
                return false;
            }

            reason = null;
            return true;
        }

        private void OnEmailValidating(object sender, CancelEventArgs e)
        {
            string reason;

            if (!this.ValidateEmail(out reason))
            {
                e.Cancel = true;
                errorProvider.SetError(this.textBoxEmail, reason);
            }
            else
            {
                errorProvider.Clear();
            }
        }

        private bool ValidateEmail(out string reason)
        {
            if (!_validEmailRegex.IsMatch(textBoxEmail.Text))
            {
                // The rejected text is placed into the message format, so the user sees what they
                // typed.
                reason = string.Format(Localization.LicenseWindow.Strings.NotAValidEmail, textBoxEmail.Text);
                return false;
            }
            reason = null;
            return true;
        }

        private void OnCodeValidating(object sender, CancelEventArgs e)
        {
            // Only the trimmed length counts: "12345" fails, while " 123456 " passes with 6
            // characters.
            if (this.textBoxCode.Text.Trim().Length < 6)
            {
                e.Cancel = true;
                errorProvider.SetError(textBoxCode, Localization.LicenseWindow.Strings.ValidationCodeIsTooShort);
            }
            else
            {
                errorProvider.Clear();
            }
        }

        private void OnProductKeyValidating(object sender, CancelEventArgs e)
        {
            string message = textBoxProductKey.Text.Trim();

            // While the box still holds the localized placeholder there is nothing to check, so
            // only stale errors are cleared.
            if (message != Localization.LicenseWindow.Strings.EnterTheProductKey)
            {
                if (!_productKeyRegex.IsMatch(message))
                {
                    e.Cancel = true;
                    errorProvider.SetError(textBoxProductKey, Localization.LicenseWindow.Strings.IncorrectProductKey);
                }
                else
                {
                    errorProvider.Clear();
                }
            }
            else
            {
                errorProvider.Clear();
            }
        }

        /// <summary>
        /// Also resets textBoxProductKey to the placeholder, so calling it again throws away a key
        /// the user has typed.
        /// </summary>
        public void ApplyCurrentLocalization()
        {
            buttonNext.Text = Localization.LicenseWindow.Strings.Next;
            this.radioBtnPurchase.Text = Localization.LicenseWindow.Strings.PurchaseProSubscription;
            this.radioBtnTrial.Text = Localization.LicenseWindow.Strings.EvaluateProSubscription;
            this.radioBtnActivate.Text = Localization.LicenseWindow.Strings.ActivateProSubscription;
            this.lblEnterActivationCode.Text = Localization.LicenseWindow.Strings.IAlreadyHaveTrialCode;
            this.buttonCancel.Text = Localization.Strings.Cancel;
            this.lblResendCode.Text = Localization.LicenseWindow.Strings.ResendActivationCode;

            this.labelEnterActivationCode.Text = Localization.LicenseWindow.Strings.ActivateTrialTitleText;
            this.labelReminder.Text = Localization.LicenseWindow.Strings.MakeSureNameAndEmailAreValid;
            this.labelName.Text = Localization.LicenseWindow.Strings.Name;
            this.labelCode.Text = Localization.LicenseWindow.Strings.Code;
            textBoxProductKey.Text = Localization.LicenseWindow.Strings.EnterTheProductKey;
        }

        /// <summary>
        /// The four blocks are separate ifs that test the radio buttons and TrialRequested when
        /// each block is reached. Trial request and trial activation finish in HTTP callbacks,
        /// while key activation and purchase act right away.
        /// </summary>
        private void OnNextButtonClick(object sender, EventArgs e)
        {
            string reason;

            if (radioBtnTrial.Checked && !Settings.Instance.TrialRequested)
            {
                // Name and email are sent Base64-encoded under the keys "Name" and "E-w".
                string base64Name = textBoxName.Text.ToBase64();
                string b64email = textBoxEmail.Text.ToBase64();

                // Returns without a message; the Validating handlers are what show errors next to
                // the fields.
                if (!this.ValidateName(out reason))
                {
                    return;
                }

                if (!this.ValidateEmail(out reason))
                {
                    return;
                }

                // Next and the trial-code link stay disabled and the wait cursor stays on until
                // OnTrialRequestFinished restores them.
                this.buttonNext.Enabled = false;
                lblEnterActivationCode.Enabled = false;
                Cursor = Cursors.WaitCursor;

                HttpUtil.Instance.GetData("https://www.licensing.example/RennonexReqID/",
                    new Action<string>(OnTrialRequestResponse),
                    "json",
                    new Dictionary<string, object>() {
                                    {
                                        "Name",
                                        base64Name
                                    },
                                    {
                                        "E-w",
                                        b64email
                                    }
                    });
            }

            if (radioBtnTrial.Checked && Settings.Instance.TrialRequested)
            {
                // The code is sent Base64-encoded; OnTrialActivationFinished re-enables Next and
                // the resend link.
                string base64Code = textBoxCode.Text.ToBase64();

                this.buttonNext.Enabled = false;
                this.lblResendCode.Enabled = false;
                Cursor = Cursors.WaitCursor;

                HttpUtil.Instance.GetData("https://www.licensing.example/RennonexActivateTrial/",
                    new Action<string>(OnTrialActivationResponse),
                    "json",
                    new Dictionary<string, object>() {
                                    {
                                        "Code",
                                        base64Code
                                    }
                    });
            }

            if (radioBtnActivate.Checked)
            {
                string productKey = textBoxProductKey.Text.Trim();

                // The key is saved, activated and then rechecked in this order; any
                // TurboActivateException is logged and shown, and the steps after the failing call
                // are skipped.
                try
                {
                    LicenseHelper.TurboActivate.CheckAndSavePKey(productKey, TA_Flags.TA_SYSTEM);
                    LicenseHelper.TurboActivate.Activate(null);
                    LicenseHelper.CheckGenuineness();
                }
                catch (TurboActivateException ex)
                {
                    Log.Error("Product key activation failed: " + ex.Message, null);
                    MessageBox.Show(this, ex.Message, Localization.Strings.ActivateProVersion, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }

                // Runs even after a failure above, so the result comes from LicenseHelper's state
                // and not from whether an exception was thrown.
                if (LicenseHelper.IsGenuine)
                {
                    AdsHelper.HideBottomAd();
                    AdsHelper.HideRightAd();

                    MessageBox.Show(this, Localization.Strings.ProVersionIsActivated, Localization.Strings.ActivateProVersion, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Program.MainWindow.SetStatusStrip(string.Empty);
                    // Stores a DWord flag under the current user's key alongside the in-memory
                    // license state.
                    RegistryManager.SetValue(Registry.CurrentUser, "Software\\Rennonex", "ProActivated", true, RegistryValueKind.DWord);

                    Settings.Instance.EnableHardwareAcceleration = true;
                    MainWindow ancestor = Owner as MainWindow;

                    if (ancestor != null)
                    {
                        ancestor.OnProActivated();
                    }

                    // Setting DialogResult closes a form shown with ShowDialog; Close also covers
                    // a form shown without it.
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else if (LicenseHelper.IsExpired)
                {
                    // An expired key is deactivated first; a failure to deactivate is ignored so
                    // the prompt still appears.
                    try
                    {
                        LicenseHelper.TurboActivate.Deactivate(true);
                    }
                    catch (TurboActivateException)
                    {
                    }

                    DialogResult result = new PromptWindow(Application.ProductName, Localization.Strings.KeyExpiredMessage, null).ShowDialog();

                    // Ignore opens nothing, Yes opens the renew page, and any other answer opens
                    // the account page.
                    if (result != DialogResult.Ignore)
                    {
                        if (result == DialogResult.Yes)
                        {
                            MainWindow.RunDefaultApp("https://www.rennonex.example/renew", false, false);
                        }
                        else
                        {
                            MainWindow.RunDefaultApp("https://www.rennonex.example/account", false, false);
                        }
                    }

                    // Ignore tells the caller that the key was expired rather than activated.
                    DialogResult = DialogResult.Ignore;
                }
            }

            if (radioBtnPurchase.Checked)
            {
                // Opens the purchase page in the default browser and reports OK right away.
                MainWindow.RunDefaultApp("https://www.rennonex.example/purchase", false, false);
                DialogResult = DialogResult.OK;
            }
        }

        private void OnButtonCancelClick(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Clears the placeholder only if it is still there, and switches from the placeholder's
        /// 7.5 pt italic to a 7.8 pt regular font for the real key.
        /// </summary>
        private void OnProductKeyFocus(object sender, EventArgs e)
        {
            if (textBoxProductKey.Text == Localization.LicenseWindow.Strings.EnterTheProductKey)
            {
                textBoxProductKey.Text = string.Empty;
                textBoxProductKey.Font = new System.Drawing.Font(textBoxProductKey.Font.FontFamily, 7.8f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            }
        }

        /// <summary>
        /// Lets a user who already has a code skip the request; the flag is saved so the next Next
        /// click takes the code activation path.
        /// </summary>
        private void OnEnterActivationCodeClick(object sender, EventArgs e)
        {
            panelRequestTrial.SendToBack();
            panelTrialActivation.BringToFront();
            panelRequestTrial.Visible = false;
            panelTrialActivation.Visible = true;
            Settings.Instance.TrialRequested = true;
        }

        /// <summary>
        /// Reverses OnEnterActivationCodeClick and clears the flag, so Next sends a new
        /// name-and-email request.
        /// </summary>
        private void OnResendCodeClick(object sender, EventArgs e)
        {
            panelTrialActivation.Visible = false;
            panelTrialActivation.SendToBack();
            panelRequestTrial.Visible = true;
            panelRequestTrial.BringToFront();
            Settings.Instance.TrialRequested = false;
        }

        /// <summary>
        /// Disposes the designer container, which owns errorProvider.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Enter in the name, email or code box acts like clicking Next; these three handlers are
        /// the same.
        /// </summary>
        private void OnTextBoxNameKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.buttonNext.PerformClick();
            }
        }

        private void OnTextBoxEmailKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.buttonNext.PerformClick();
            }
        }

        private void OnTextBoxCodeKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.buttonNext.PerformClick();
            }
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds and places the controls. panelRequestTrial, panelTrialActivation and
        /// panelTrialDaysRemain all sit at (8, 163), so only one of them should be visible at a
        /// time. The request panel and the key box start disabled, the days bar has a Maximum of 7,
        /// and AutoValidate lets focus leave a field that failed validation.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseWindow));
            this.labelSeparator = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelRequestTrial = new System.Windows.Forms.Panel();
            this.labelName = new System.Windows.Forms.Label();
            this.labelEmail = new System.Windows.Forms.Label();
            this.labelReminder = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.textBoxEmail = new System.Windows.Forms.TextBox();
            this.labelTitle = new System.Windows.Forms.Label();
            this.textBoxProductKey = new System.Windows.Forms.TextBox();
            this.radioBtnActivate = new System.Windows.Forms.RadioButton();
            this.radioBtnTrial = new System.Windows.Forms.RadioButton();
            this.radioBtnPurchase = new System.Windows.Forms.RadioButton();
            this.pictureBoxBrand = new System.Windows.Forms.PictureBox();
            this.panelControlButtons = new System.Windows.Forms.Panel();
            this.buttonNext = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.panelTrialActivation = new System.Windows.Forms.Panel();
            this.labelEnterActivationCode = new System.Windows.Forms.Label();
            this.lblEnterActivationCode = new System.Windows.Forms.Label();
            this.labelCode = new System.Windows.Forms.Label();
            this.textBoxCode = new System.Windows.Forms.TextBox();
            this.lblResendCode = new System.Windows.Forms.Label();
            this.panelTrialDaysRemain = new System.Windows.Forms.Panel();
            this.labelTrialDaysLeft = new System.Windows.Forms.Label();
            this.progressBarTrialDaysLeft = new System.Windows.Forms.ProgressBar();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBrand)).BeginInit();
            this.panelControlButtons.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.panelRequestTrial.SuspendLayout();
            this.panelTrialDaysRemain.SuspendLayout();
            this.panelTrialActivation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // labelSeparator
            // 
            this.labelSeparator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelSeparator.Location = new System.Drawing.Point(12, 0);
            this.labelSeparator.Name = "labelSeparator";
            this.labelSeparator.Size = new System.Drawing.Size(575, 2);
            this.labelSeparator.TabIndex = 0;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.panelRequestTrial);
            this.panelMain.Controls.Add(this.labelTitle);
            this.panelMain.Controls.Add(this.textBoxProductKey);
            this.panelMain.Controls.Add(this.radioBtnActivate);
            this.panelMain.Controls.Add(this.radioBtnTrial);
            this.panelMain.Controls.Add(this.radioBtnPurchase);
            this.panelMain.Controls.Add(this.panelTrialDaysRemain);
            this.panelMain.Controls.Add(this.panelTrialActivation);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(200, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(399, 366);
            this.panelMain.TabIndex = 14;
            // 
            // panelRequestTrial
            // 
            this.panelRequestTrial.Controls.Add(this.lblEnterActivationCode);
            this.panelRequestTrial.Controls.Add(this.textBoxName);
            this.panelRequestTrial.Controls.Add(this.labelName);
            this.panelRequestTrial.Controls.Add(this.labelEmail);
            this.panelRequestTrial.Controls.Add(this.labelReminder);
            this.panelRequestTrial.Controls.Add(this.textBoxEmail);
            this.panelRequestTrial.Enabled = false;
            this.panelRequestTrial.Location = new System.Drawing.Point(8, 163);
            this.panelRequestTrial.Name = "panelRequestTrial";
            this.panelRequestTrial.Size = new System.Drawing.Size(390, 126);
            this.panelRequestTrial.TabIndex = 24;
            // 
            // labelName
            // 
            this.labelName.AutoSize = true;
            this.labelName.Location = new System.Drawing.Point(7, 6);
            this.labelName.Name = "labelName";
            this.labelName.Size = new System.Drawing.Size(45, 17);
            this.labelName.TabIndex = 18;
            this.labelName.Text = "Name:";
            // 
            // labelEmail
            // 
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new System.Drawing.Point(7, 45);
            this.labelEmail.Name = "labelEmail";
            this.labelEmail.Size = new System.Drawing.Size(42, 17);
            this.labelEmail.TabIndex = 19;
            this.labelEmail.Text = "Email:";
            // 
            // labelReminder
            // 
            this.labelReminder.Font = new System.Drawing.Font("Microsoft Sans Serif", 7F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.labelReminder.Location = new System.Drawing.Point(24, 76);
            this.labelReminder.Name = "labelReminder";
            this.labelReminder.Size = new System.Drawing.Size(352, 24);
            this.labelReminder.TabIndex = 21;
            this.labelReminder.Text = "Make sure name and email are valid!";
            this.labelReminder.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // textBoxName
            // 
            this.textBoxName.Location = new System.Drawing.Point(69, 3);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(297, 22);
            this.textBoxName.TabIndex = 17;
            this.textBoxName.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTextBoxNameKeyPress);
            this.textBoxName.Validating += new System.ComponentModel.CancelEventHandler(this.OnNameValidating);
            // 
            // textBoxEmail
            // 
            this.textBoxEmail.Location = new System.Drawing.Point(69, 42);
            this.textBoxEmail.Name = "textBoxEmail";
            this.textBoxEmail.Size = new System.Drawing.Size(297, 22);
            this.textBoxEmail.TabIndex = 20;
            this.textBoxEmail.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTextBoxEmailKeyPress);
            this.textBoxEmail.Validating += new System.ComponentModel.CancelEventHandler(this.OnEmailValidating);
            // 
            // labelTitle
            // 
            this.labelTitle.Location = new System.Drawing.Point(8, 9);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(390, 78);
            this.labelTitle.TabIndex = 23;
            this.labelTitle.Text = "License";
            // 
            // textBoxProductKey
            // 
            this.textBoxProductKey.Location = new System.Drawing.Point(18, 322);
            this.textBoxProductKey.Name = "textBoxProductKey";
            this.textBoxProductKey.Size = new System.Drawing.Size(356, 22);
            this.textBoxProductKey.TabIndex = 16;
            this.textBoxProductKey.Text = "Enter the product key";
            this.textBoxProductKey.Font = new Font("Microsoft Sans Serif", 7.5f, FontStyle.Italic, GraphicsUnit.Point, 204);
            this.textBoxProductKey.Enter += new System.EventHandler(this.OnProductKeyFocus);
            this.textBoxProductKey.Enabled = false;
            this.textBoxProductKey.Validating += new System.ComponentModel.CancelEventHandler(this.OnProductKeyValidating);
            // 
            // radioBtnActivate
            // 
            this.radioBtnActivate.AutoSize = true;
            this.radioBtnActivate.Location = new System.Drawing.Point(8, 295);
            this.radioBtnActivate.Name = "radioBtnActivate";
            this.radioBtnActivate.Size = new System.Drawing.Size(333, 21);
            this.radioBtnActivate.TabIndex = 15;
            this.radioBtnActivate.TabStop = true;
            this.radioBtnActivate.Text = "I already have a Product Key";
            this.radioBtnActivate.UseVisualStyleBackColor = true;
            this.radioBtnActivate.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
            // 
            // radioBtnTrial
            // 
            this.radioBtnTrial.AutoSize = true;
            this.radioBtnTrial.Location = new System.Drawing.Point(8, 127);
            this.radioBtnTrial.Name = "radioBtnTrial";
            this.radioBtnTrial.Size = new System.Drawing.Size(338, 21);
            this.radioBtnTrial.TabIndex = 14;
            this.radioBtnTrial.TabStop = true;
            this.radioBtnTrial.Text = "TRIAL: Evaluate the new subscription";
            this.radioBtnTrial.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
            this.radioBtnTrial.UseVisualStyleBackColor = true;
            // 
            // radioBtnPurchase
            // 
            this.radioBtnPurchase.AutoSize = true;
            this.radioBtnPurchase.Location = new System.Drawing.Point(8, 90);
            this.radioBtnPurchase.Name = "radioBtnPurchase";
            this.radioBtnPurchase.Size = new System.Drawing.Size(343, 21);
            this.radioBtnPurchase.TabIndex = 13;
            this.radioBtnPurchase.TabStop = true;
            this.radioBtnPurchase.Text = "PURCHASE: Activate Pro subscription";
            this.radioBtnPurchase.CheckedChanged += new System.EventHandler(this.OnRadioButtonCheckedChanged);
            this.radioBtnPurchase.UseVisualStyleBackColor = true;
            // 
            // pictureBoxBrand
            // 
            this.pictureBoxBrand.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBoxBrand.Image = global::Rennonex.Properties.Resources.installer_old;
            this.pictureBoxBrand.Location = new System.Drawing.Point(0, 0);
            this.pictureBoxBrand.Name = "pictureBoxBrand";
            this.pictureBoxBrand.Size = new System.Drawing.Size(200, 416);
            this.pictureBoxBrand.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBoxBrand.TabIndex = 0;
            this.pictureBoxBrand.TabStop = false;
            // 
            // panelControlButtons
            // 
            this.panelControlButtons.Controls.Add(this.buttonNext);
            this.panelControlButtons.Controls.Add(this.buttonCancel);
            this.panelControlButtons.Controls.Add(this.labelSeparator);
            this.panelControlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControlButtons.Location = new System.Drawing.Point(200, 366);
            this.panelControlButtons.Name = "panelControlButtons";
            this.panelControlButtons.Size = new System.Drawing.Size(399, 50);
            this.panelControlButtons.TabIndex = 13;
            // 
            // buttonNext
            // 
            this.buttonNext.Location = new System.Drawing.Point(201, 9);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(93, 29);
            this.buttonNext.TabIndex = 2;
            this.buttonNext.Text = "Next >";
            this.buttonNext.UseVisualStyleBackColor = true;
            this.buttonNext.Click += new System.EventHandler(this.OnNextButtonClick);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(300, 9);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(84, 29);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.OnButtonCancelClick);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // panelTrialActivation
            // 
            this.panelTrialActivation.Controls.Add(this.lblResendCode);
            this.panelTrialActivation.Controls.Add(this.labelCode);
            this.panelTrialActivation.Controls.Add(this.textBoxCode);
            this.panelTrialActivation.Controls.Add(this.labelEnterActivationCode);
            this.panelTrialActivation.Location = new System.Drawing.Point(8, 163);
            this.panelTrialActivation.Name = "panelTrialActivation";
            this.panelTrialActivation.Size = new System.Drawing.Size(387, 126);
            this.panelTrialActivation.TabIndex = 25;
            // 
            // labelEnterActivationCode
            // 
            this.labelEnterActivationCode.Location = new System.Drawing.Point(3, 3);
            this.labelEnterActivationCode.Name = "labelEnterActivationCode";
            this.labelEnterActivationCode.Size = new System.Drawing.Size(363, 56);
            this.labelEnterActivationCode.TabIndex = 11;
            this.labelEnterActivationCode.Text = "Enter the activation code usually included in the email you will receive upon com" +
    "pleting the form above.";
            this.labelEnterActivationCode.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblEnterActivationCode
            // 
            this.lblEnterActivationCode.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblEnterActivationCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblEnterActivationCode.ForeColor = System.Drawing.Color.Blue;
            this.lblEnterActivationCode.Location = new System.Drawing.Point(27, 103);
            this.lblEnterActivationCode.Name = "lblEnterActivationCode";
            this.lblEnterActivationCode.Size = new System.Drawing.Size(349, 17);
            this.lblEnterActivationCode.TabIndex = 22;
            this.lblEnterActivationCode.Text = "I already have a trial code.";
            this.lblEnterActivationCode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblEnterActivationCode.Click += new System.EventHandler(this.OnEnterActivationCodeClick);
            // 
            // labelCode
            // 
            this.labelCode.AutoSize = true;
            this.labelCode.Location = new System.Drawing.Point(105, 65);
            this.labelCode.Name = "labelCode";
            this.labelCode.Size = new System.Drawing.Size(41, 17);
            this.labelCode.TabIndex = 13;
            this.labelCode.Text = "Code:";
            // 
            // textBoxCode
            // 
            this.textBoxCode.Location = new System.Drawing.Point(152, 62);
            this.textBoxCode.Name = "textBoxCode";
            this.textBoxCode.Size = new System.Drawing.Size(107, 22);
            this.textBoxCode.TabIndex = 12;
            this.textBoxCode.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnTextBoxCodeKeyPress);
            this.textBoxCode.Validating += new System.ComponentModel.CancelEventHandler(this.OnCodeValidating);
            // 
            // lblResendCode
            // 
            this.lblResendCode.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblResendCode.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.lblResendCode.ForeColor = System.Drawing.Color.Blue;
            this.lblResendCode.Location = new System.Drawing.Point(33, 97);
            this.lblResendCode.Name = "lblResendCode";
            this.lblResendCode.Size = new System.Drawing.Size(330, 23);
            this.lblResendCode.TabIndex = 14;
            this.lblResendCode.Text = "Resend Code";
            this.lblResendCode.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblResendCode.Click += new System.EventHandler(this.OnResendCodeClick);
            // 
            // panelTrialDaysRemain
            // 
            this.panelTrialDaysRemain.Controls.Add(this.labelTrialDaysLeft);
            this.panelTrialDaysRemain.Controls.Add(this.progressBarTrialDaysLeft);
            this.panelTrialDaysRemain.Location = new System.Drawing.Point(8, 163);
            this.panelTrialDaysRemain.Name = "panelTrialDaysRemain";
            this.panelTrialDaysRemain.Size = new System.Drawing.Size(390, 100);
            this.panelTrialDaysRemain.TabIndex = 26;
            this.panelTrialDaysRemain.Visible = false;
            // 
            // labelTrialDaysLeft
            // 
            this.labelTrialDaysLeft.Location = new System.Drawing.Point(36, 14);
            this.labelTrialDaysLeft.Name = "labelTrialDaysLeft";
            this.labelTrialDaysLeft.Size = new System.Drawing.Size(316, 34);
            this.labelTrialDaysLeft.TabIndex = 1;
            this.labelTrialDaysLeft.Text = "Trial expired";
            this.labelTrialDaysLeft.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBarTrialDaysLeft
            // 
            this.progressBarTrialDaysLeft.Location = new System.Drawing.Point(36, 65);
            this.progressBarTrialDaysLeft.Maximum = 7;
            this.progressBarTrialDaysLeft.Name = "progressBarTrialDaysLeft";
            this.progressBarTrialDaysLeft.Size = new System.Drawing.Size(316, 23);
            this.progressBarTrialDaysLeft.TabIndex = 0;
            // 
            // LicenseWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnableAllowFocusChange;
            this.ClientSize = new System.Drawing.Size(599, 416);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelControlButtons);
            this.Controls.Add(this.pictureBoxBrand);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LicenseWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LicenseWindow";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBrand)).EndInit();
            this.panelControlButtons.ResumeLayout(false);
            this.panelMain.ResumeLayout(false);
            this.panelMain.PerformLayout();
            this.panelRequestTrial.ResumeLayout(false);
            this.panelRequestTrial.PerformLayout();
            this.panelTrialDaysRemain.ResumeLayout(false);
            this.panelTrialActivation.ResumeLayout(false);
            this.panelTrialActivation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Only the exact text "Activated" starts the trial. Settings are updated and
        /// LicenseHelper.UseTrial runs on the callback's thread, while every UI change goes through
        /// ThreadHelper.ExecuteOnUiThread.
        /// </summary>
        private void OnTrialActivationResponse(string s)
        {
            if (string.Equals(s, "Activated"))
            {
                try
                {
                    Settings.Instance.TrialActivated = true;
                    LicenseHelper.UseTrial();
                    ThreadHelper.ExecuteOnUiThread(this, new Action(CompleteTrialActivation));
                }
                catch (TurboActivateException ex)
                {
                    ThreadHelper.ExecuteOnUiThread(this, new Action(() =>
                        MessageBox.Show(this, Localization.LicenseWindow.Strings.FailedToStartTheTrial + ": " + ex.Message)));
                }
            }
            else
            {
                string errorMessage = string.Empty;

                // "NotEnoughTrialRequests" is the only reply with a message next to the code box;
                // any other reply shows nothing.
                if (s == "NotEnoughTrialRequests")
                {
                    errorMessage = Localization.LicenseWindow.Strings.WrongActivationCode;
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ThreadHelper.ExecuteOnUiThread(this, new Action(() => errorProvider.SetError(textBoxCode, errorMessage)));
                }
            }

            // Runs after every reply, success or failure, so Next and the resend link are always
            // re-enabled.
            ThreadHelper.ExecuteOnUiThread(this, new Action(OnTrialActivationFinished));
        }

        /// <summary>
        /// Runs on the UI thread after the trial has started. It shows the days left, tells the
        /// owning MainWindow if there is one, and closes with OK.
        /// </summary>
        private void CompleteTrialActivation()
        {
            panelTrialActivation.Visible = false;
            labelTrialDaysLeft.Text = string.Format(Localization.LicenseWindow.Strings.TrialActivated_DaysLeft, LicenseHelper.TrialDaysLeft.Value);

            try
            {
                // Same range guard as in the constructor: a value above 7 leaves the bar
                // unchanged.
                progressBarTrialDaysLeft.Value = (int)LicenseHelper.TrialDaysLeft.Value;
            }
            catch (ArgumentException)
            {
            }

            MessageBox.Show(this, Localization.LicenseWindow.Strings.TrialActivated, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            MainWindow ancestor = Owner as MainWindow;

            if (ancestor != null)
            {
                ancestor.OnTrialActivated();
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Undoes what the trial activation branch of OnNextButtonClick disabled.
        /// </summary>
        private void OnTrialActivationFinished()
        {
            buttonNext.Enabled = true;
            lblResendCode.Enabled = true;
            Cursor = DefaultCursor;
        }

        /// <summary>
        /// A numeric reply means the request was accepted. The activation panel is then shown and
        /// TrialRequested is saved, so the next Next click sends the code.
        /// </summary>
        private void OnTrialRequestResponse(string s)
        {
            if (s.IsNumber())
            {
                ThreadHelper.ExecuteOnUiThread(this, new Action(ShowTrialActivationPanel));
                Settings.Instance.TrialRequested = true;
            }
            else
            {
                // "EmailExists" and "LimitReached" put a message on the email box; any other
                // non-numeric reply gets a generic message box instead.
                string errorMessage = string.Empty;

                if (s == "EmailExists")
                {
                    errorMessage = Localization.LicenseWindow.Strings.ThisEmailHasBeenUsed;
                }
                else if (s == "LimitReached")
                {
                    errorMessage = Localization.LicenseWindow.Strings.TrialRequestsExceeded;
                }
                else
                {
                    ThreadHelper.ExecuteOnUiThread(this, new Action(ShowCannotRequestTrial));
                }

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    ThreadHelper.ExecuteOnUiThread(this, new Action(() => errorProvider.SetError(textBoxEmail, errorMessage)));
                }
            }

            // Always runs so the controls disabled by the request are usable again whatever the
            // reply.
            ThreadHelper.ExecuteOnUiThread(this, new Action(OnTrialRequestFinished));
        }

        /// <summary>
        /// Undoes the Next, link and cursor changes made before the trial request was sent.
        /// </summary>
        private void OnTrialRequestFinished()
        {
            buttonNext.Enabled = true;
            lblEnterActivationCode.Enabled = true;
            Cursor = DefaultCursor;
        }

        /// <summary>
        /// Swaps visibility only; the TrialRequested flag is set by the caller.
        /// </summary>
        private void ShowTrialActivationPanel()
        {
            panelTrialActivation.Visible = true;
            panelRequestTrial.Visible = false;
        }

        private void ShowCannotRequestTrial()
        {
            MessageBox.Show(this, Localization.LicenseWindow.Strings.CannotRequestTrial);
        }
    }
}
