/*
 * Shows a modal dialog that collects contact details and a message to send along with a log or
 * schema submission. The constructor splits a stored "Company/Name" value into its two parts,
 * fills the entries, and puts the body into the details view. OnOk validates the email and copies
 * the controls back into the EmailInfo. The EmailInfo getter then joins company and name again and
 * converts the message for the web before returning the same object.
 */
using System;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Client.Windows
{
    public class ViewLogsFileWindow : BaseModalDialog
    {
        [Builder.Object]
        private readonly Entry txtCompany;

        [Builder.Object]
        private readonly Entry txtEmail;

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Label lblTitle;

        [Builder.Object]
        private readonly TextView txtViewDetails;

        private EmailInfo emailInfo;

        #region Constructor

        public ViewLogsFileWindow(EmailInfo emailInfo, string body, Core.IWindow window) : this(emailInfo, body, window, BuilderHelper.CreateBuilder("Windows.ViewLogsFileWindow"))
        {
        }

        private ViewLogsFileWindow(EmailInfo emailInfo, string body, Core.IWindow window, Builder builder) : base(builder.GetRawOwnedObject("Main"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            // The private setter only stores the object, so every later change edits the caller's
            // instance.
            EmailInfo = emailInfo;

            // Only a slash after the first character splits the value, and only at the first
            // slash. For example, "A/B/C" becomes company "A" and name "B/C".
            if (this.emailInfo.CompanyName.IndexOf('/') > 0)
            {
                var split = this.emailInfo.CompanyName.Split(new[] { '/' }, 2);
                this.emailInfo.CompanyName = split[0];
                this.emailInfo.Name = split[1];
            }

            txtEmail.Text = StringUtils.NullToEmpty(this.emailInfo.Email);
            txtName.Text = StringUtils.NullToEmpty(this.emailInfo.Name);
            txtCompany.Text = StringUtils.NullToEmpty(this.emailInfo.CompanyName);

            // An empty body leaves the message in the passed EmailInfo unchanged.
            if (!string.IsNullOrEmpty(body))
            {
                this.emailInfo.Message = body;
                txtViewDetails.Buffer.Text = body;
            }

            lblTitle.Text = UIResources.FrmRDMOSendDBSchemaMessage_WizardTitle;
        }

        #endregion
        
        #region Properties

        public EmailInfo EmailInfo
        {
            get
            {
                // Reading this property mutates the object. The email is trimmed and null becomes
                // empty.
                emailInfo.Email = StringUtils.NullToEmpty(emailInfo.Email).Trim();

                // Company and name are joined as "Company/Name", the form the constructor splits.
                // If only one of them is set, that value alone becomes the company.
                if (!string.IsNullOrEmpty(emailInfo.CompanyName) && !string.IsNullOrEmpty(emailInfo.Name))
                {
                    emailInfo.CompanyName = (emailInfo.CompanyName + "/" + emailInfo.Name).Trim();
                }
                else if (!string.IsNullOrEmpty(emailInfo.CompanyName) && string.IsNullOrEmpty(emailInfo.Name))
                {
                    emailInfo.CompanyName = emailInfo.CompanyName.Trim();
                }
                else if (string.IsNullOrEmpty(emailInfo.CompanyName) && !string.IsNullOrEmpty(emailInfo.Name))
                {
                    emailInfo.CompanyName = emailInfo.Name.Trim();
                }
                emailInfo.Message = AdaptDetailsForWeb(emailInfo.Message);
                return emailInfo;
            }
            private set
            {
                emailInfo = value;
            }
        }

        #endregion

        #region Methods

        static string AdaptDetailsForWeb(string text)
        {
            // Null or empty text becomes an empty string. Any other text gets a leading "<br/>"
            // and its line breaks replaced for web display.
            if (string.IsNullOrEmpty(text)) return string.Empty;
            return "<br/>" + StringUtils.ReplaceEnterForWeb(text);
        }

        #endregion
        #region Event

        private void OnCancel(object sender, EventArgs args)
        {
            Respond(ResponseType.Cancel);
            Hide();
        }

        private void OnOk(object sender, EventArgs args)
        {
            // The controls are copied only after the email passes validation. Otherwise the dialog
            // stays open and sends no response.
            if (CanSaveFromControls())
            {
                emailInfo.Email = txtEmail.Text;
                emailInfo.Name = txtName.Text;
                emailInfo.CompanyName = txtCompany.Text;
                emailInfo.Message = txtViewDetails.Buffer.Text;
                
                Respond(ResponseType.Accept);
                Hide();
            }
        }

        private bool CanSaveFromControls()
        {
            // An empty email and a malformed email each get their own validation message.
            if (string.IsNullOrEmpty(txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsRequired);
                return false;
            }

            if (!ValidationHelper.IsValidEmail(txtEmail.Text))
            {
                UIService.ShowValidationMessage(MsgResources.TheEmailIsInvalid);
                return false;
            }

            return true;
        }

        #endregion
    }
}
