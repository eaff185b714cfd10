using System;
using System.Collections.Generic;
using System.Linq;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// The general page of the entries that have only a name and a folder (data entries and
    /// credential entries): the name is required, and the folder is one of the folders of the
    /// data source or the root.
    /// </summary>
    public abstract class EntryGeneralSettingsView : Grid, ISettingPage
    {
        private readonly Entry txtName;

        private readonly ComboBox cbFolderList;

        protected EntryGeneralSettingsView(Connection connection, string selectedGroup, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            Client.Helpers.BuilderHelper.Translate(this);
            this.Connection = connection;
            this.txtName = (Entry)builder.GetObject("txtName");
            this.cbFolderList = (ComboBox)builder.GetObject("cbFolderList");
            ((Image)builder.GetObject("imgConnectionImage")).Pixbuf = connection.LargeImage?.ToPixbuf();
            this.txtName.Text = connection.Name ?? string.Empty;
            this.LoadGroups(selectedGroup ?? connection.Group);
        }

        protected Connection Connection { get; }

        /// <summary>
        /// Refuses an empty name, telling the user; else writes the name and the folder.
        /// </summary>
        public virtual bool Save()
        {
            var name = this.txtName.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                UIService.ShowValidationMessage(MsgResources.EntryNameIsRequired);
                return false;
            }

            this.Connection.Name = name;
            if (this.cbFolderList.GetActiveIter(out var iter))
            {
                var group = this.cbFolderList.Model.GetValue(iter, 0) as string;
                this.Connection.Group = group == UIResources.lblNoGroup ? string.Empty : group;
            }

            return true;
        }

        /// <summary>
        /// The folders of the data source (those that hold a folder entry and those that entries
        /// name), by path, after the root.
        /// </summary>
        private static string[] GetFolders()
        {
            var folders = new SortedSet<string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (var connection in ConnectionService.Connections)
            {
                var path = connection.GroupMain;
                var parts = path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < parts.Length; i++)
                {
                    folders.Add(string.Join("\\", parts, 0, i + 1));
                }
            }

            return folders.ToArray();
        }

        private void LoadGroups(string selectedGroup)
        {
            var store = (ListStore)this.cbFolderList.Model;
            store.Clear();
            var root = store.AppendValues(UIResources.lblNoGroup);
            this.cbFolderList.SetActiveIter(root);
            foreach (var folder in GetFolders())
            {
                var iter = store.AppendValues(folder);
                if (string.Equals(folder, selectedGroup, StringComparison.OrdinalIgnoreCase))
                {
                    this.cbFolderList.SetActiveIter(iter);
                }
            }
        }
    }
}
