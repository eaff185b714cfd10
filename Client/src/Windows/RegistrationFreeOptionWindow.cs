/*
 * Lets the user choose how to register: online through an account, by entering a name and serial,
 * or later. The constructor reads RegistrationManager to choose the preselected option and the
 * days-left text. The radio handlers record the chosen mode in registrationMode, and OnOk calls
 * ValidateRegistration, which writes the result into OptionManager.Options. The dialog responds
 * with Ok only when validation succeeds.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gdk;
using Gtk;
using Application = Gtk.Application;
using License = Daldevel.RemoteDesktopManager.Business.License;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows
{
    public class RegistrationFreeOptionWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Button butCancel;

        [Builder.Object]
        private readonly Image imgRDMLogo;

        [Builder.Object]
        private readonly Label lblDaysLeft;

        [Builder.Object]
        private readonly RadioButton rbRegisterLater;

        [Builder.Object]
        private readonly RadioButton rbSerialRegistration;

        [Builder.Object]
        private readonly SizeGroup sgUseSerial;

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Entry txtSerial;

        /// <summary>
        /// Starts as Online, the enum's zero value, until one of the radio handlers assigns a mode.
        /// </summary>
        private RegistrationMode registrationMode;

        public RegistrationFreeOptionWindow() : this(BuilderHelper.CreateBuilder("Windows.RegistrationFreeOptionWindow"))
        {

        }

        private RegistrationFreeOptionWindow(Builder builder) : base(builder.GetRawOwnedObject("RegistrationFreeOptionWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            imgRDMLogo.Pixbuf = ImageResources.ApplicationLarge;

            rbRegisterLater.Sensitive = IsRegisterLaterEnabled;
            rbRegisterLater.Visible = IsRegisterLaterVisible;

            // With no stored serial and trial days still available, "later" is preselected.
            // Otherwise the serial option is shown filled with the stored name and serial.
            if(string.IsNullOrEmpty(RegistrationManager.Serial) && IsRegisterLaterEnabled)
            {
                rbRegisterLater.Active = true;
            }
            else
            {
                rbSerialRegistration.Active = true;
                txtName.Text = OptionManager.Options.RegistrationName;
                txtSerial.Text = RegistrationManager.Serial;
            }

            SetRegistrationLabel();
        }

        #region Propeties

        private bool IsRegisterLaterEnabled
        {
            get
            {
                // Deferring is offered only while free-registration days remain and the user is
                // not already registered free.
                return RegistrationManager.FreeRegistrationDaysLeft > 0 && !RegistrationManager.IsRegisteredFree;
            }
        }

        private bool IsRegisterLaterVisible
        {
            get
            {
                return !RegistrationManager.IsRegisteredFree;
            }
        }

        #endregion

        #region Event

        private void OnCancel(object sender, EventArgs args)
        {
            // An already-registered user closing the dialog gets DeleteEvent instead of Cancel, so
            // the caller can tell the two cases apart.
            Respond(RegistrationManager.IsRegisteredFree ? ResponseType.DeleteEvent : ResponseType.Cancel);
            Hide();
        }

        private void OnCreateFreeAccount(object sender, EventArgs args)
        {
            ActionManager.CreateRDMOAccount();
        }

        private void OnInsert(object sender, TextInsertedArgs args)
        {
            if (!(sender is Entry entry)) return;

            // The length is taken before formatting so the insertion position can follow
            // characters the formatter adds or removes. For example, if formatting makes the text
            // one character longer, the position moves one character further.
            var length = entry.Text.Length;

            entry.Text = SerialFormatter.FormatSerial(entry.Text);

            if (length != entry.Text.Length)
            {
                args.Position += entry.Text.Length - length;
            }
        }

        private void OnOk(object sender, EventArgs args)
        {
            if (ValidateRegistration())
            {
                Respond(ResponseType.Ok);
                Hide();
                Hide();
            }
        }

        private void OnOnlineRegistration(object sender, EventArgs args)
        {
            registrationMode = RegistrationMode.Online;
        }

        private void OnRegisterLater(object sender, EventArgs args)
        {
            registrationMode = RegistrationMode.Later;
        }

        private void OnSerialRegistration(object sender, EventArgs args)
        {
            registrationMode = RegistrationMode.Serial;

            var button = sender as RadioButton;

            // The serial-entry widgets are editable only while this radio button is active.
            sgUseSerial.Widgets.ForEach(widget =>
            {
                // A sender that is not a radio button disables the widgets.
                widget.Sensitive = button?.Active ?? false;
            });
        }

        private void OnViewEnterpriseFeatures(object sender, EventArgs args)
        {
            TrackingManager.OpenUrl(ApplicationManager.Descriptor.WebSiteFeatures, TrackingManager.CampaignRegistration);
        }

        private void SetRegistrationLabel()
        {
            if (RegistrationManager.IsRegisteredFree)
            {
                lblDaysLeft.Text = UIResources.lblRegisteredTo + " " + OptionManager.Options.RegistrationName;
                butCancel.Label = UIResources.butCancel;
            }
            else
            {
                // For a count below 2, including 0 or a negative number, the singular message is
                // used, so 1 gives the singular form. For a count above 1, such as 5, the plural
                // message is used.
                var daysLeft = RegistrationManager.FreeRegistrationDaysLeft;

                if (daysLeft < 2)
                {
                    lblDaysLeft.Text = string.Format(MsgResources.YouHaveXDayLeftToRegister, daysLeft);
                }
                else if (daysLeft > 1)
                {
                    lblDaysLeft.Text = string.Format(MsgResources.YouHaveXDaysLeftToRegister, daysLeft);
                }
                else
                {
                    lblDaysLeft.Text = MsgResources.YouNeedToRegister;
                }
            }
        }

        private bool ValidateRegistration()
        {
            // Deferring registration clears any stored serial and name, and the dialog can close.
            if (registrationMode == RegistrationMode.Later)
            {
                OptionManager.Options.RegistrationSerial = string.Empty;
                OptionManager.Options.RegistrationName = string.Empty;
                return true;
            }

            if (registrationMode == RegistrationMode.Online)
            {
                // Online registration succeeds only if the user license applies and a user name
                // can be read from the session. That name is the "usr" claim of the bearer token,
                // which is parsed as a JWT.
                if (RDMOManager.ApplyUserLicense())
                {
                    string username = string.Empty;

                    if (!string.IsNullOrEmpty(RDMOManager.WebProxy?.BearerToken)) {
                        string token = RDMOManager.WebProxy.BearerToken;
                        var handler = new JwtSecurityTokenHandler();
                        var jwtSecurityToken = handler.ReadJwtToken(token);
                        username = jwtSecurityToken.Claims.First(claim => claim.Type == "usr").Value;
                    }

                    if (string.IsNullOrEmpty(username)) {
                        return false;
                    }

                    // A key is generated for that user name, the product name, the product version
                    // and the current time, with a count of 1. Its serial and the user name are
                    // stored, and the registration is reported.
                    OptionManager.Options.RegistrationSerial = License.GenerateKey(username, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion, DateTime.Now, 1).Serial;
                    OptionManager.Options.RegistrationName = username;
                    RDMOManager.SendRegistrationStandard(username);
                    return true;
                }
                return false;
            }
            
            // The serial path requires a non-empty name and a serial that RegistrationManager
            // accepts, and shows a validation message otherwise.
            if (string.IsNullOrEmpty(txtName.Text))
            {
                UIManager.ShowValidationMessage(MsgResources.PleaseEnterAYourNameOrCompanyName);
                return false;
            }
            
            var name = txtName.Text;
            var serial = txtSerial.Text;

            if (!RegistrationManager.IsValidLicense(serial))
            {
                UIManager.ShowValidationMessage(MsgResources.TheSerialNumberIsNotValid);
                return false;
            }

            // Only a non-trial serial entered in Serial mode is reported through
            // SendRegistrationStandard.
            if (registrationMode == RegistrationMode.Serial && !License.IsTrial(serial, ApplicationManager.Descriptor.LicenseProductName, ApplicationManager.Descriptor.LicenseProductVersion))
            {
                RDMOManager.SendRegistrationStandard(name);
            }
            
            if (serial != OptionManager.Options.RegistrationSerial)
            {
                OptionManager.Options.RegistrationSerial = serial;
            }

            OptionManager.Options.RegistrationName = name;

            return true;
        }

        #endregion

        enum RegistrationMode
        {
            Online,
            Serial,
            Later,
        }
    }
}
