/*
 * Asks the user for a comment about a connection being opened, under the given name. OK is enabled
 * only while the comment has non-blank text or no comment is required, and this is rechecked on
 * every text change. A button copies the first entry of the last-comment MRU list into the box,
 * and its tooltip previews that entry. On OK the text is exposed through Comment; if it is
 * non-blank and the box is editable, it is also added to that list and the options are saved.
 */
using System;
using Client.Helpers;
using Client.Resources;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Managers;
using static Daldevel.RemoteDesktopManager.Managers.OptionManager;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Login
{
    public class ConnectionLogOpenConnectionCommentWindow : BaseModalDialog
    {
        [Builder.Object] private readonly Button butLastComment;
        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly TextView txtComment;
        [Builder.Object] private readonly Entry txtName;
        private readonly bool isRequired;
        
        public ConnectionLogOpenConnectionCommentWindow(string name, bool isRequired, bool readOnly = false, string comment = "") : this(name, isRequired, readOnly, comment, BuilderHelper.CreateBuilder("Views.Login.ConnectionLogOpenConnectionCommentWindow"))
        {
        }

        /// <summary>
        /// readOnly disables the comment box and hides the last-comment button. The button is also
        /// disabled when the MRU list has no first entry, that is, when it is null or empty.
        /// </summary>
        private ConnectionLogOpenConnectionCommentWindow(string name, bool isRequired, bool readOnly, string comment, Builder builder) :
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            this.txtName.Text = name;
            this.txtComment.Sensitive = !readOnly;
            this.isRequired = isRequired;
            // For example, comment "" with isRequired true leaves OK disabled, while the same
            // comment with isRequired false enables it.
            this.butOk.Sensitive = !IsEmpty(comment) || !isRequired;
            this.butLastComment.Visible = !readOnly;
            
            this.butLastComment.Sensitive = !string.IsNullOrEmpty(OptionExtension.LastOpenPromptMru.First);
            if(this.butLastComment.Sensitive)
            {
                this.butLastComment.TooltipText = OptionExtension.LastOpenPromptMru.First;
            }
        }
        
        public string Comment { get; private set; }

        /// <summary>
        /// CRLF pairs are replaced by spaces before trimming, so text made only of blanks and line
        /// breaks counts as empty; "\r\n  " becomes "   " and trims to "".
        /// </summary>
        private static bool IsEmpty(string s)
        {
            return s == null || string.IsNullOrEmpty(s.Replace("\r\n", " ").Trim());
        }
        
        /// <summary>
        /// Comment is not touched here, so it keeps its previous value, null unless OK ran before.
        /// </summary>
        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }
        
        private void OnCommentChanged(object sender, EventArgs args)
        {
            string sComment = this.txtComment.Buffer.Text;
            // Clearing the text disables OK only when a comment is required.
            this.butOk.Sensitive = !IsEmpty(sComment) || !this.isRequired;
        }
        
        private void OnLastComment(object sender, EventArgs args)
        {
            this.txtComment.Buffer.Text = OptionExtension.LastOpenPromptMru.First;
        }
        
        private void OnOk(object sender, EventArgs args)
        {
            this.Comment = this.txtComment.Buffer.Text;
            
            // A read-only box never adds to the MRU list, although Comment is still set from the
            // buffer.
            if (!IsEmpty(this.Comment) && this.txtComment.Sensitive)
            {
                OptionExtension.LastOpenPromptMru.Add(this.Comment);
                OptionManager.SaveOptionExtension();
            }
            
            this.Respond(ResponseType.Ok);
            this.Hide();
        } 
    }
}
