/*
 * Edits the five security question and answer pairs of a connection's data entry. The constructor
 * copies each pair from connection.DataEntry into two entries and attaches a show/hide toggle to
 * each answer entry. OnOk writes all ten entries back to that same DataEntry object. The changes
 * land on the connection passed in, so the caller sees them without reading anything from the
 * dialog.
 */
using System;
using Gdk;
using Gtk;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager;
using Client.Controls;
using Client.Helpers;
using Client.Views.Controls;

namespace Client.Windows
{
    public class WebDataEntrySecurityQuestionsWindow : BaseModalDialog
    {
        [Builder.Object] readonly Entry txtQuestion1;
        [Builder.Object] readonly Entry txtQuestion2;
        [Builder.Object] readonly Entry txtQuestion3;
        [Builder.Object] readonly Entry txtQuestion4;
        [Builder.Object] readonly Entry txtQuestion5;

        [Builder.Object] readonly Entry txtAnswer1;
        [Builder.Object] readonly Entry txtAnswer2;
        [Builder.Object] readonly Entry txtAnswer3;
        [Builder.Object] readonly Entry txtAnswer4;
        [Builder.Object] readonly Entry txtAnswer5;

        /// <summary>
        /// Kept from construction so that OnOk writes to the same DataEntry that filled the fields.
        /// </summary>
        readonly Connection connection;

        public WebDataEntrySecurityQuestionsWindow(Connection connection) : this(connection, BuilderHelper.CreateBuilder("Windows.WebDataEntrySecurityQuestionsWindow"))
        {
        }

        private WebDataEntrySecurityQuestionsWindow(Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // The toggle objects are not stored. Each one pairs a named button from the same
            // builder with the answer entry it controls, and must be created after Autoconnect so
            // the txtAnswer fields are set.
            new PasswordVisibiltyButton(builder.GetRawOwnedObject("butView1"), txtAnswer1);
            new PasswordVisibiltyButton(builder.GetRawOwnedObject("butView2"), txtAnswer2);
            new PasswordVisibiltyButton(builder.GetRawOwnedObject("butView3"), txtAnswer3);
            new PasswordVisibiltyButton(builder.GetRawOwnedObject("butView4"), txtAnswer4);
            new PasswordVisibiltyButton(builder.GetRawOwnedObject("butView5"), txtAnswer5);
            this.connection = connection;
            this.txtQuestion1.Text = connection.DataEntry.SecurityQuestion1;
            this.txtQuestion2.Text = connection.DataEntry.SecurityQuestion2;
            this.txtQuestion3.Text = connection.DataEntry.SecurityQuestion3;
            this.txtQuestion4.Text = connection.DataEntry.SecurityQuestion4;
            this.txtQuestion5.Text = connection.DataEntry.SecurityQuestion5;

            this.txtAnswer1.Text = connection.DataEntry.SecurityAnswer1;
            this.txtAnswer2.Text = connection.DataEntry.SecurityAnswer2;
            this.txtAnswer3.Text = connection.DataEntry.SecurityAnswer3;
            this.txtAnswer4.Text = connection.DataEntry.SecurityAnswer4;
            this.txtAnswer5.Text = connection.DataEntry.SecurityAnswer5;
        }

        /// <summary>
        /// Writes every field back whatever it holds, empty ones included, and calls neither
        /// Respond nor Hide itself.
        /// </summary>
        void OnOk(object sender, EventArgs args)
        {
            this.connection.DataEntry.SecurityQuestion1 = this.txtQuestion1.Text;
            this.connection.DataEntry.SecurityQuestion2 = this.txtQuestion2.Text;
            this.connection.DataEntry.SecurityQuestion3 = this.txtQuestion3.Text;
            this.connection.DataEntry.SecurityQuestion4 = this.txtQuestion4.Text;
            this.connection.DataEntry.SecurityQuestion5 = this.txtQuestion5.Text;

            this.connection.DataEntry.SecurityAnswer1 = this.txtAnswer1.Text;
            this.connection.DataEntry.SecurityAnswer2 = this.txtAnswer2.Text;
            this.connection.DataEntry.SecurityAnswer3 = this.txtAnswer3.Text;
            this.connection.DataEntry.SecurityAnswer4 = this.txtAnswer4.Text;
            this.connection.DataEntry.SecurityAnswer5 = this.txtAnswer5.Text;
        }
    }
}
