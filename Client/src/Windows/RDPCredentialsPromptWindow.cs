/*
 * Asks for RDP credentials for one connection and hands back the entered values. The title and the
 * user name and domain fields are prefilled from the connection, and the password starts empty.
 * Both OK and Cancel copy the three fields into the public properties, so the caller must check
 * the response type to tell them apart.
 */
using Gtk;
using Client.Helpers;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;

namespace Client.Windows
{
    public class RDPCredentialsPromptWindow : BaseModalDialog
    {
        [Builder.Object]
        private Entry txtUsername;

        [Builder.Object]
        private Entry txtDomain;

        [Builder.Object]
        private Entry txtPassword;

        [Builder.Object]
        private Label lblTitle;

        private readonly Connection connection;

        #region Constructors

        /// <summary>
        /// Each of these stays null until OK or Cancel has run.
        /// </summary>
        public string Username { get; private set; }
        public string Password { get; private set; }
        public string Domain { get; private set; }

        public RDPCredentialsPromptWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.RDPCredentialsPromptWindow"))
        {
        }

        private RDPCredentialsPromptWindow(Connection connection
            , Builder builder) : base(builder.GetRawOwnedObject("RDPCredentialsPromptWindow"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            
            this.connection = connection;
            // The connection name is inserted into the localized prompt format.
            lblTitle.Text = string.Format(MsgResources.PleaseEnterYourCredentialsForX, connection.Name);
            txtUsername.Text = this.connection.RDP.UserName;
            txtDomain.Text = this.connection.RDP.Domain;
        }
        #endregion

        #region Event

        public void OnCancel(object sender, System.EventArgs args)
        {
            Respond(ResponseType.Cancel);
            // The fields are captured even on cancel, but only after Respond has already been
            // sent.
            Username = txtUsername.Text;
            Password = txtPassword.Text;
            Domain = txtDomain.Text;
            
            Hide();
        }

        public void OnOk(object sender, System.EventArgs args)
        {
            // Values are copied before Respond so that they are already set when the OK response
            // is handled.
            Username = txtUsername.Text;
            Password = txtPassword.Text;
            Domain = txtDomain.Text;
            
            Respond(ResponseType.Ok);

            // hide the windows after responding to close all the old api GTK
            Hide();
        }

        #endregion
    }
}
