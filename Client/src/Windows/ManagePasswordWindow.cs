/*
 * Collects a new password in a modal dialog with a confirm field, a generator button and a live
 * strength label. OnOk accepts only when the first field is non-blank, passes the SQLite data
 * source's character check and equals the confirm field. OnNoPassword clears both fields and
 * accepts at once, so a caller reading Password after an Ok response gets an empty string in that
 * case. OnPasswordChange scores the text with the method set in the data source settings, and
 * SetPasswordStrength turns that score into a translated label and a CSS class.
 */
using System;
using Gdk;
using Gtk;

using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Presenters;
using Daldevel.RemoteDesktopManager.Presenters.Dialog;
using Daldevel.RemoteDesktopManager.Presenters.Interface;
using Daldevel.RemoteDesktopManager.Presenters.Windows;
using Daldevel.RemoteDesktopManager.Properties;
using Client.Extensions;
using Client.Helpers;
using Client.Views.DataSourceSettings;
using Client.Interfaces;
using Client.Controls;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager;
using Daldevel.Utils;

namespace Client.Windows
{
    public class ManagePasswordWindow : BaseModalDialog
    {
        [Builder.Object] readonly Entry txtPassword;
        [Builder.Object] readonly Entry txtReEnterPassword;
        [Builder.Object] readonly Entry txtPasswordStrength;
        [Builder.Object] readonly Button butGenerate;
        [Builder.Object] readonly Button butNoPassword;
        [Builder.Object] readonly Button butCancel;
        [Builder.Object] readonly Button butOk;
        [Builder.Object] readonly Image imgPassword;
        [Builder.Object] readonly Image imgGeneratePassword;

        public ManagePasswordWindow() : this(BuilderHelper.CreateBuilder("Windows.ManagePasswordWindow"))
        {
        }

        private ManagePasswordWindow(Builder builder) : base(builder.GetRawOwnedObject("ManagePasswordWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgPassword.Pixbuf = ImageResources.RibbonChangePasswordLarge;
            imgGeneratePassword.Pixbuf = ImageResources.RibbonPasswordGeneratorSmall;
            // -1 is a score that SetPasswordStrength shows as blank, so the label starts out
            // empty.
            SetPasswordStrength(-1);
        }

        /// <summary>
        /// Reads and writes the first entry directly. The setter leaves the confirm field alone, so
        /// a generated password must still be typed there to pass IsPasswordMatch.
        /// </summary>
        public string Password { get { return txtPassword.Text; } private set { txtPassword.Text = value; } }

        private void OnNoPassword(object sender, EventArgs args)
        {
            this.txtPassword.Text = string.Empty;
            this.txtReEnterPassword.Text = string.Empty;
            // An Ok response with an empty Password stands for no password; the validity and match
            // checks are skipped on this path.
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // A blank first field returns without any message and leaves the dialog open.
            if (string.IsNullOrWhiteSpace(this.txtPassword.Text)) return;
            if (!this.IsPasswordValid())
            {
                // The message is formatted with the forbidden character list, so the user sees
                // which characters to remove.
                UIManager.ShowErrorMessage(String.Format(MsgResources.ThePasswordContainsAnInvalidCharacter, SQLiteConnectionDataSource.ForbiddenCharacters));
                return;
            }

            if (!this.IsPasswordMatch())
            {
                UIManager.ShowValidationMessage(MsgResources.YourPasswordsDonTMatch);
                return;
            }
            this.Respond(ResponseType.Ok);
            this.Hide();
        }

        private void OnGeneratePassword(object sender, EventArgs args)
        {
            this.Password = UIManager.ShowPasswordGenerator(true);
        }

        private bool IsPasswordValid()
        {
            return SQLiteConnectionDataSource.ValidatePassword(this.txtPassword.Text);
        }

        private bool IsPasswordMatch()
        {
            return String.Equals(this.txtPassword.Text, this.txtReEnterPassword.Text);
        }

        private void OnPasswordChange(object sender, EventArgs args)
        {
            // Popular uses the same zxcvbn estimator; any other setting leaves the label as it
            // was.
            switch (DataSourceManager.DataSourceSettings.PasswordStrengthMethod)
            {
                case PasswordStrengthCalculator.Google:
                    this.SetPasswordStrength(PasswordQualityHelper.EstimatePasswordWithGoogleMethod(this.Password));
                    break;
                case PasswordStrengthCalculator.Zxcvbn:
                case PasswordStrengthCalculator.Popular:
                    this.SetPasswordStrength(PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(this.Password));
                    break;
            }
        }

        /// <summary>
        /// Maps a score to a label and a CSS class through ordered range checks, so each later test
        /// needs only an upper bound. -1 and 2 blank the label, 1 means a popular password, 0 and
        /// 3..10 are very weak, 11..30 weak, 31..50 good, 51..70 strong, 71..99 very strong and 100
        /// perfect. For example, 45 fails the tests for -1, 2, 1, &lt;=10 and &lt;=30, then stops
        /// at good. Scores below -1 fall into very weak. Above 100 the old classes are cleared and
        /// the text is left unchanged.
        /// </summary>
        private void SetPasswordStrength(int strengthValue)
        {
            ((Widget)this.txtPasswordStrength).StyleContext.ClearClasses();
            if (strengthValue == -1 || strengthValue == 2)
            {
                this.txtPasswordStrength.Text = string.Empty;
                return;
            }
            if (strengthValue == 1)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_PopularPassword", LocalizationManager.UICulture);
                ((Widget)this.txtPasswordStrength).StyleContext.AddClass("passwordPopular");
                return;
            }
            if (strengthValue <= 10)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryWeak", LocalizationManager.UICulture);
                ((Widget)this.txtPasswordStrength).StyleContext.AddClass("passwordVeryWeak");
                return;
            }
            if (strengthValue <= 30)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Weak", LocalizationManager.UICulture);
                ((Widget)this.txtPasswordStrength).StyleContext.AddClass("passwordWeak");
                return;
            }
            if (strengthValue <= 50)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Good", LocalizationManager.UICulture);
                ((Widget)this.txtPasswordStrength).StyleContext.AddClass("passwordGood");
                return;
            }
            if (strengthValue <= 70)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Strong", LocalizationManager.UICulture);
                ((Widget)this.txtPasswordStrength).StyleContext.AddClass("passwordStrong");
                return;
            }
            if (strengthValue < 100)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_VeryStrong", LocalizationManager.UICulture);
                ((Widget)this.txtPasswordStrength).StyleContext.AddClass("passwordVeryStrong");
                return;
            }
            if (strengthValue == 100)
            {
                this.txtPasswordStrength.Text = LocalizationManager.Source.GetTranslationWithNull("PasswordQualityEstimator_Perfect", LocalizationManager.UICulture);
                ((Widget)this.txtPasswordStrength).StyleContext.AddClass("passwordPerfect");
            }
        }
    }
}
