/*
 * Dialog that shows a given name in an editable field and, once closed, gives back whatever text
 * the field then holds through Name.
 */
using System;
using Client.Helpers;
using Gtk;

namespace Client.Windows
{
    /// <summary>
    /// Asks for a new name; answers Yes with the name entered.
    /// </summary>
    public class EnterNewNameDialog : BaseModalDialog
    {
        [Builder.Object]
        private readonly Entry txtName;

        public EnterNewNameDialog(string name) : this(name, BuilderHelper.CreateBuilder("Windows.EnterNewNameDialog"))
        {
        }

        private EnterNewNameDialog(string name, Builder builder) : base(builder.GetRawOwnedObject("EnterNewNameDialog"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            // A null name shows as an empty field.
            this.txtName.Text = name ?? string.Empty;
        }

        /// <summary>
        /// Hides the base Name and reads the field live, so it returns the edited text.
        /// </summary>
        public new string Name => this.txtName.Text;
    }
}
