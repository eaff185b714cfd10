/*
 * Asks a question with Yes, No and Cancel buttons, and each button answers with its matching
 * response id before hiding the dialog. The short constructor keeps the builder's button labels
 * and passes no informative text. The long one lets the caller replace any label and add a second
 * line of text.
 */
using System;
using Gdk;
using Gtk;
using Client.Helpers;

namespace Client.Windows
{
    public class YesNoCancelMessageDialog : BaseModalDialog
    {
        [Builder.Object] readonly Button butYes;
        [Builder.Object] readonly Button butNo;
        [Builder.Object] readonly Button butCancel;
        [Builder.Object] readonly Image imgDialog;
        [Builder.Object] readonly Label lblMessage;
        [Builder.Object] readonly Label lblInformative;

        public YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message, string yesText, string noText, string cancelText, string informativeText) : this(image, message, yesText, noText, cancelText, informativeText, BuilderHelper.CreateBuilder("Windows.YesNoCancelMessageDialog"))
        {
        }

        /// <summary>
        /// Null labels keep the builder's labels, and the empty informativeText leaves
        /// lblInformative as the builder file set it.
        /// </summary>
        public YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message) : this(image, message, null, null, null, string.Empty, BuilderHelper.CreateBuilder("Windows.YesNoCancelMessageDialog"))
        {
        }

        private YesNoCancelMessageDialog(Daldevel.Drawing.Image image, string message, string yesText, string noText, string cancelText , string informativeText, Builder builder) : base(builder.GetRawOwnedObject("YesNoCancelMessageDialog"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // A null image keeps whatever image the builder file gives imgDialog.
            if (image != null)
            {
                this.imgDialog.Pixbuf = image;
            }

            this.lblMessage.Text = message;
            // Null and empty text both leave the label's visibility and text as the builder set
            // them.
            if (!string.IsNullOrEmpty(informativeText))
            {
                this.lblInformative.Visible = true;
                this.lblInformative.Text = informativeText;
            }
            // Each button keeps its builder label when its text is null; an empty string is
            // non-null, so it does replace the label.
            if (yesText != null)
            {
                this.butYes.Label = yesText;
            }

            if (noText != null)
            {
                this.butNo.Label = noText;
            }

            if (cancelText != null)
            {
                this.butCancel.Label = cancelText;
            }
        }

        private void OnYes(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Yes);
            this.Hide();
        }

        private void OnNo(object sender, EventArgs args)
        {
            this.Respond(ResponseType.No);
            this.Hide();
        }

        private void OnCancel(object sender, EventArgs args)
        {
            this.Respond(ResponseType.Cancel);
            this.Hide();
        }
    }
}
