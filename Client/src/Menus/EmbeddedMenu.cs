/*
 * Builds the context menu of an embedded connection view from a GTK Builder description. Its close
 * handler asks ActionManager to close the view's connection. A submenu is filled with the special
 * command items the view supplies, and each activation is sent back to the view keyed by the
 * item's Name.
 */
using System;
using Client.Helpers;
using Gtk;
using Client.Model;
using Client.Interfaces;
using Client.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Client.Menus
{
	public class EmbeddedMenu : Menu
	{
		[Builder.Object]
		readonly MenuItem mnuSpecialCommand;
		[Builder.Object]
		readonly Menu specialCommandSubmenu;

		readonly IEmbeddedView embeddedView;

		public EmbeddedMenu(IEmbeddedView embedded) : this(embedded, BuilderHelper.CreateBuilder("Menus.EmbeddedMenu"))
		{
		}

		EmbeddedMenu(IEmbeddedView embedded, Gtk.Builder builder) : base(builder.GetRawOwnedObject("EmbeddedMenu"))
		{
			// Autoconnect fills the [Builder.Object] fields such as mnuSpecialCommand and
			// specialCommandSubmenu, so it must run before the constructor touches them.
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.embeddedView = embedded;

            var specialCommands = embedded.GetSpecialCommands();

            // With an empty array nothing is added, and the special command item keeps whatever
            // visibility the Builder description gives it.
            if(specialCommands.Length > 0)
			{
				this.mnuSpecialCommand.Visible = true;

				foreach (var menuItem in specialCommands)
				{
                    menuItem.Activated += OnSpecialCommand;
                    specialCommandSubmenu.Add(menuItem);
				}

                specialCommandSubmenu.ShowAll();
                this.mnuSpecialCommand.Submenu = specialCommandSubmenu;
			}		
		}

		void OnClose(object sender, EventArgs args)
		{
			ActionManager.CloseConnection(this.embeddedView.Connection);
		}

        void OnSpecialCommand(object sender, EventArgs args)
        {
            var menuItem = sender as Gtk.MenuItem;

            if (menuItem == null)
            {
                return;
            }

			// The item's Name is the key the view uses to pick which special command to run.
			this.embeddedView.ExecuteSpecialCommand(menuItem.Name);
        }
	}
}
