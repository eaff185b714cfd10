using System;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// The password generator: makes a password of the chosen kind, length and characters, shows
    /// its strength, copies it, and with OK hands it to the caller (Password).
    /// </summary>
    public class PasswordGeneratorWindow : BaseModalDialog
    {
        [Builder.Object] private readonly ComboBox cbMode;
        [Builder.Object] private readonly SpinButton sbLength;
        [Builder.Object] private readonly CheckButton chkLowerCase;
        [Builder.Object] private readonly CheckButton chkUpperCase;
        [Builder.Object] private readonly CheckButton chkDigits;
        [Builder.Object] private readonly CheckButton chkSymbols;
        [Builder.Object] private readonly Entry txtPassword;
        [Builder.Object] private readonly Label lblStrength;
        [Builder.Object] private readonly Button butCopy;
        [Builder.Object] private readonly Button butOk;

        private readonly bool loaded;

        /// <summary>
        /// canSelect shows OK, which hands the password to the caller; without it the window only
        /// makes and copies passwords. The configuration gives the first settings.
        /// </summary>
        public PasswordGeneratorWindow(bool canSelect, PasswordConfiguration configuration) : this(canSelect, configuration ?? new PasswordConfiguration(), BuilderHelper.CreateBuilder("Windows.PasswordGeneratorWindow"))
        {
        }

        private PasswordGeneratorWindow(bool canSelect, PasswordConfiguration configuration, Builder builder) : base(builder.GetRawOwnedObject("PasswordGeneratorWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.cbMode.PopulateLocalized<PasswordGeneratorMode>(mode => mode == configuration.Mode);
            this.sbLength.Value = configuration.Length;
            this.chkLowerCase.Active = configuration.UseLowerCase;
            this.chkUpperCase.Active = configuration.UseUpperCase;
            this.chkDigits.Active = configuration.UseDigits;
            this.chkSymbols.Active = configuration.UseSymbols;
            this.butOk.Visible = canSelect;

            this.loaded = true;
            this.Generate();
        }

        /// <summary>
        /// The settings as they are chosen now.
        /// </summary>
        public PasswordConfiguration Configuration
        {
            get
            {
                var mode = PasswordGeneratorMode.Default;
                if (this.cbMode.GetActiveIter(out var iter))
                {
                    mode = (PasswordGeneratorMode)Enum.ToObject(typeof(PasswordGeneratorMode), this.cbMode.Model.GetValue(iter, 1));
                }

                return new PasswordConfiguration
                {
                    Mode = mode,
                    Length = this.sbLength.ValueAsInt,
                    UseLowerCase = this.chkLowerCase.Active,
                    UseUpperCase = this.chkUpperCase.Active,
                    UseDigits = this.chkDigits.Active,
                    UseSymbols = this.chkSymbols.Active
                };
            }
        }

        /// <summary>
        /// The password shown; the caller reads it after an Ok response.
        /// </summary>
        public string Password => this.txtPassword.Text;

        /// <summary>
        /// Makes a new password. Hexadecimal passwords have their own characters, so the
        /// character choices do not apply to them; any other kind needs at least one.
        /// </summary>
        private void Generate()
        {
            var configuration = this.Configuration;
            var hexadecimal = configuration.Mode == PasswordGeneratorMode.Hexadecimal;
            foreach (var check in new[] { this.chkLowerCase, this.chkUpperCase, this.chkDigits, this.chkSymbols })
            {
                check.Sensitive = !hexadecimal;
            }

            if (!hexadecimal && !configuration.UseLowerCase && !configuration.UseUpperCase && !configuration.UseDigits && !configuration.UseSymbols)
            {
                this.txtPassword.Text = string.Empty;
                this.lblStrength.Text = MsgResources.ChooseAtLeastOneKindOfCharacter;
                this.butCopy.Sensitive = this.butOk.Sensitive = false;
                return;
            }

            this.txtPassword.Text = PasswordGenerator.Generate(configuration);
            this.lblStrength.Text = Daldevel.RemoteDesktopManager.Kernel.ServiceLocator.Get<Daldevel.RemoteDesktopManager.Services.IPasswordStrengthService>().GetQualityText(PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(this.txtPassword.Text));
            this.butCopy.Sensitive = this.butOk.Sensitive = true;
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
        }

        private void OnCopy(object sender, EventArgs args)
        {
            ClipboardManager.SetText(this.txtPassword.Text);
        }

        private void OnGenerate(object sender, EventArgs args)
        {
            this.Generate();
        }

        private void OnOk(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Ok);
        }

        private void OnSettingChanged(object sender, EventArgs args)
        {
            if (this.loaded)
            {
                this.Generate();
            }
        }
    }
}
