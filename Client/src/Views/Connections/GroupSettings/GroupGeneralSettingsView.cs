/*
 * Edits and saves the general settings of a connection group: its name, parent folder, whether
 * entries may be added, its jump label and where its credentials come from. The constructor loads
 * the widgets from a builder definition and fills them from the Connection. Save later writes the
 * edited values back, and returns false when the name is empty or the user declines a duplicate
 * group. The credential source is stored on the Connection as an ID string: GetCredentialSource
 * turns the saved ID into a mode to preselect, and GetCredentialID turns the chosen mode back into
 * an ID. Changing the mode shows only the widgets that apply and reloads the entry list for entry
 * modes.
 */
using Client.Interfaces;
using Client.Windows;
using System;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Utils;
using Gtk;
using Client.Helpers;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Views.Connections.GroupSettings
{
    /// <summary>
    /// The Grid takes the builder's "MainWidget" as its content, and the ISettingPage contract is
    /// met through Save.
    /// </summary>
    public class GroupGeneralSettingsView : Grid, ISettingPage
    {
        /// <summary>
        /// In the credential list store, column 0 holds an entry's full name and column 1 holds the
        /// Connection object itself, as LoadCredentials appends them.
        /// </summary>
        private const int COLUMN_CREDENTIAL_VALUE = 1;
        /// <summary>
        /// Column of the source combo whose value is read and cast straight to
        /// CredentialSourceMode.
        /// </summary>
        private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;

        /// <summary>
        /// These fields are filled by builder.Autoconnect, so they are null until the private
        /// constructor has run it.
        /// </summary>
        [Builder.Object] private readonly Button btnJump;
        [Builder.Object] private readonly Button butCredentialSettings;
        [Builder.Object] private readonly CheckButton chkAllowCredsReveal;
        [Builder.Object] private readonly CheckButton chkAllowAddEntryInGroup;
        [Builder.Object] private readonly ComboBox cbFolderList;
        [Builder.Object] private readonly ComboBox cbCredentials;
        [Builder.Object] private readonly ComboBox cbCredentialSource;
        [Builder.Object] private readonly Entry txtName;
        [Builder.Object] private readonly Image imgConnectionImage;

        public GroupGeneralSettingsView(Connection connection, bool isNew) : this(connection, isNew, BuilderHelper.CreateBuilder("Views.Connections.GroupSettings.GroupGeneralSettingsView"))
        {
        }

        /// <summary>
        /// Autoconnect must run before any widget is touched. LoadGroups compares against
        /// Connection.Group, so it runs after Connection is set. FillCredentialSource runs last and
        /// decodes the saved credential ID to preselect a mode.
        /// </summary>
        private GroupGeneralSettingsView(Connection connection, bool isNew, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            Connection = connection;
            // A new group keeps its whole Group value as the parent folder. An existing group
            // keeps only the directory part, because GetCompleteGroupName appends the name again.
            Group = isNew ? connection.Group : FileService.GetDirectoryName(connection.Group);
            imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            txtName.Text = connection.Name;
            chkAllowAddEntryInGroup.Active = connection.GroupDetails.AllowAddEntryInGroup;
            LoadGroups();
            switch (connection.Jump.JumpType)
            {
                case JumpType.JumpOff:
                    btnJump.Label = UIResources.lblOff;
                    break;

                case JumpType.UsingParentJump:
                    btnJump.Label = UIResources.lblInherited;
                    break;

                default:
                    // A jump that is neither off nor inherited names a specific connection. If no
                    // connection has that ID, the label falls back to lblSession.
                    var jumpConnection = ConnectionManager.FindConnection(connection.Jump.ConnectionID);
                    btnJump.Label = jumpConnection?.NameExpanded ?? UIResources.lblSession;
                    break;
            }

            FillCredentialSource();
        }

        private Connection Connection { get; }

        private string Group { get; set; }

        /// <summary>
        /// Fields are written in order: name, AllowAddEntryInGroup, duplicate check, group path,
        /// then credentials. A false return after the name step leaves Name and
        /// AllowAddEntryInGroup already written to the Connection.
        /// </summary>
        public bool Save()
        {
            // TrimName turns null into an empty string, so a blank or all-backslash name fails the
            // check below.
            var name = TrimName(txtName.Text);
            if (string.IsNullOrEmpty(name))
            {
                Connection.Name = name = string.Empty;
            }

            if (string.IsNullOrEmpty(name))
            {
                UIService.ShowValidationMessage(MsgResources.GroupNameIsRequired);
                return false;
            }

            Connection.Name = name;

            Connection.GroupDetails.AllowAddEntryInGroup = chkAllowAddEntryInGroup.Active;

            var completeGroupName = GetCompleteGroupName();
            // Each other group with the same complete path, having a different ID, raises its own
            // yes/no question. The first "No" cancels the save. A null result skips the check.
            var connections = ConnectionService.FindConnectionGroups(completeGroupName);
            if (connections != null)
            {
                foreach (var connection in connections)
                {
                    if (connection.ID != Connection.ID && UIService.ShowYesNoQuestionMessage(MsgResources.DuplicateGroupExists) == System.Windows.Forms.DialogResult.No)
                    {
                        return false;
                    }
                }
            }
            Connection.Group = completeGroupName;
            // Saved references are cleared first; only an entry selection with an active row
            // writes a link and a path back.
            Connection.PersonalConnectionID = string.Empty;
            Connection.CredentialConnectionSavedPath = string.Empty;

            // A combo with no active row counts as HardCodedCredentials here, so that mode's fixed
            // ID is stored.
            var source = GetCurrentCredentialSourceMode();
            Connection.CredentialConnectionID = GetCredentialID(source);
            if ((source == CredentialSourceMode.EntrySelection || source == CredentialSourceMode.PrivateEntrySelection) && cbCredentials.GetActiveIter(out var path))
            {
                var conn = cbCredentials.Model.GetValue(path, COLUMN_CREDENTIAL_VALUE) as Connection;
                Connection.CredentialConnectionSavedPath = conn?.NameFull ?? string.Empty;
                // A private vault entry is linked by PersonalConnectionID; the source keeps its
                // own ID.
                if (source == CredentialSourceMode.PrivateEntrySelection)
                {
                    Connection.PersonalConnectionID = conn?.ID.ToString() ?? string.Empty;
                }
                else
                {
                    // If the selected row holds no Connection, the mode's own ID from
                    // GetCredentialID stays in place.
                    Connection.CredentialConnectionID = conn?.ID.ToString() ?? Connection.CredentialConnectionID;
                }
            }
            return true;
        }

        /// <summary>
        /// The entry-selection mode reads the shared service's list. Every other mode,
        /// PrivateEntrySelection included, reads the private service's list.
        /// </summary>
        private void BrowseCredentials()
        {
            if (GetCurrentCredentialSourceMode() != CredentialSourceMode.EntrySelection)
            {
                _ = PrivateConnectionService.CredentialsAndCredentialDataEntries;
            }
            else
            {
                _ = ConnectionService.CredentialsAndCredentialDataEntries;
            }
        }

        /// <summary>
        /// Edits a clone so that a cancelled dialog leaves Connection.Credentials untouched. Only
        /// on Accept is the clone's Credentials object copied back.
        /// </summary>
        private void EditEmbeddedCredentialEntry()
        {
            var clone = Connection.Clone(true, false);

            clone.ConnectionType = ConnectionType.CommandLineCredentials;
            // When nothing is embedded yet, there is no credential type to choose an editor by.
            // The user first picks a credential entry type, whose type and subtype the clone then
            // takes.
            if (Connection.Credentials.IsEmptyEmbeddedCredentials)
            {
                var selector = new AddConnectionWindow(new[] { ItemTypeEnum.CredentialEntry }, false);
                try
                {
                    if (selector.Run() != (int)ResponseType.Accept)
                    {
                        return;
                    }
                    clone.Credentials.CredentialType = selector.SelectedConnection.Credentials.CredentialType;
                    clone.Credentials.ConnectionSubType = selector.SelectedConnection.Credentials.ConnectionSubType;
                }
                finally
                {
                    // Destroy sits in finally so the window is released on the cancel return and
                    // on any exception alike.
                    selector.Destroy();
                }
            }

            var editor = ConnectionEditorManager.GetEditor(clone, CredentialTypeManager.Find(clone.Credentials.CredentialType, clone.Credentials.ConnectionSubType), false, false, true);
            try
            {
                if (editor.Run() != (int)ResponseType.Accept)
                {
                    return;
                }
                Connection.Credentials = clone.Credentials;
            }
            finally
            {
                editor.Destroy();
            }
        }

        private void FillCredentialSource()
        {
            // Modes that do not apply here are hidden: FromParent with no parent, KeePass for a
            // KeePass reference, and private or SolroTiark modes depending on the data source. The
            // last four are always hidden.
            var toHide = new List<CredentialSourceMode>();
            if (Connection.Parent == null)
            {
                toHide.Add(CredentialSourceMode.FromParent);
            }
            if (Connection.ConnectionType == ConnectionType.KeePassEntryReference)
            {
                toHide.Add(CredentialSourceMode.KeePass);
            }
            // TokenFactory shows only while the shared source is current and private vaults are
            // supported. PrivateEntrySelection shows only while the private vault is current, so
            // at most one of the two is offered.
            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported)
            {
                toHide.Add(CredentialSourceMode.TokenFactory);
            }
            if (!PrivateConnectionService.IsCurrent)
            {
                toHide.Add(CredentialSourceMode.PrivateEntrySelection);
            }
            // SolroTiark needs every one of these: a data source of type RDMSConnectionDataSource,
            // PAM enabled on its server, PAM supported by it, and a connection that is not
            // private.
            if (!(DataSourceManager.DataSource is RDMSConnectionDataSource source) || !source.ServerInfo.PamEnabled || !source.SupportPAM || Connection.IsPrivate)
            {
                toHide.Add(CredentialSourceMode.SolroTiark);
            }
            toHide.Add(CredentialSourceMode.Wayk);
            toHide.Add(CredentialSourceMode.KeyPass);
            toHide.Add(CredentialSourceMode.Delinea);
            toHide.Add(CredentialSourceMode.Gnome);

            var credMode = GetCredentialSource(Connection.CredentialConnectionID);
            // The predicate marks as selected the mode decoded from the stored ID, among the modes
            // not hidden.
            EnumHelper.PopulateLocalized(cbCredentialSource, value => value == credMode, toHide.ToArray());
        }

        private string GetCompleteGroupName()
        {
            // Group is the parent path set in the constructor, not the row chosen in cbFolderList.
            var parentGroup = Group;
            // At the root the name alone is returned; a group "A" in a folder "A" yields "A\A".
            if (string.IsNullOrEmpty(parentGroup))
            {
                return TrimName(Connection.Name);
            }

            return parentGroup + "\\" + TrimName(Connection.Name);
        }

        /// <summary>
        /// Each mode with a case maps to a fixed ID string that GetCredentialSource maps back to
        /// the same mode. A mode without a case, such as NoCredentials, yields an empty string,
        /// which GetCredentialSource reads back as NoCredentials.
        /// </summary>
        private string GetCredentialID(CredentialSourceMode mode)
        {
            switch (mode)
            {
                case CredentialSourceMode.EmbeddedConnection:
                    return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";
                case CredentialSourceMode.KeePass:
                    return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";
                case CredentialSourceMode.TokenFactory:
                    return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                case CredentialSourceMode.FromParent:
                    return "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";
                case CredentialSourceMode.HardCodedCredentials:
                    return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";
                case CredentialSourceMode.PrivateEntrySelection:
                    return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";
                case CredentialSourceMode.EntrySelection:
                    // The all-zero GUID asks for an entry at opening; Save replaces it with the ID
                    // of the entry chosen in the list (its full name also kept in
                    // CredentialConnectionSavedPath to reselect it).
                    return new Guid().ToString();
                case CredentialSourceMode.Prompt:
                    return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";
                case CredentialSourceMode.SolroTiark:
                    return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";
            }
            return string.Empty;
        }

        /// <summary>
        /// Null or empty gives NoCredentials. Any other string not among the fixed IDs is taken as
        /// the ID of a chosen entry and gives EntrySelection.
        /// </summary>
        private CredentialSourceMode GetCredentialSource(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return CredentialSourceMode.NoCredentials;
            }

            switch (id)
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    return CredentialSourceMode.EmbeddedConnection;
                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                    return CredentialSourceMode.FromParent;
                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    return CredentialSourceMode.KeePass;
                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    return CredentialSourceMode.TokenFactory;
                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    return CredentialSourceMode.Prompt;
                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    return CredentialSourceMode.HardCodedCredentials;
                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    return CredentialSourceMode.PrivateEntrySelection;
                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    return CredentialSourceMode.SolroTiark;
            }
            return CredentialSourceMode.EntrySelection;
        }

        private CredentialSourceMode GetCurrentCredentialSourceMode()
        {
            if (!cbCredentialSource.GetActiveIter(out var modeIter))
            {
                return CredentialSourceMode.HardCodedCredentials;
            }

            return (CredentialSourceMode)cbCredentialSource.Model.GetValue(modeIter, COLUMN_CREDENTIAL_SOURCE_VALUE);
        }

        private void LoadCredentials(CredentialSourceMode mode)
        {
            // Clearing first keeps repeated mode changes from stacking rows. If the model is not a
            // ListStore, nothing is appended and TreeIter.Zero is passed on.
            var store = cbCredentials.Model as ListStore;
            store?.Clear();

            // EntrySelection lists the shared credentials. Any other mode, in practice
            // PrivateEntrySelection, lists personal ones.
            var connections = mode == CredentialSourceMode.EntrySelection ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();
            // The ID match is checked over the whole list before the loop, so a matching ID always
            // wins over a matching saved path. For entries X, Y and Z where Y has the linked ID, X
            // is selected first and then Y, and Z is not.
            var linked = connections.Any(c => c.ID.ToString() == Connection.CredentialConnectionID);
            var first = true;
            foreach (var connection in connections)
            {
                var iter = store?.AppendValues(connection.NameFull, connection) ?? TreeIter.Zero;
                // The first entry is selected at first, then replaced by the entry whose ID is the
                // linked one, or, where no ID matches, whose full name matches the saved path.
                if (first || (linked ? connection.ID.ToString() == Connection.CredentialConnectionID : connection.NameFull == Connection.CredentialConnectionSavedPath))
                {
                    // When several rows match the saved path, each one is selected in turn, so the
                    // last match stays active.
                    cbCredentials.SetActiveIter(iter);
                }
                first = false;
            }
        }

        private void LoadGroups()
        {
            // The folder list comes from whichever cache is current. It holds each distinct Group
            // value once, and the row equal to the group's own Group value is preselected.
            var dataSource = PrivateConnectionService.IsCurrent ? PrivateConnectionService.ConnectionsCache : ConnectionService.ConnectionsCache;
            var folderlist = dataSource.Select(connection => connection.Group).Distinct().ToArray();

            foreach (var group in folderlist)
            {
                var iter = (cbFolderList.Model as ListStore)?.AppendValues(group) ?? TreeIter.Zero;
                if (group == Connection.Group)
                {
                    cbFolderList.SetActiveIter(iter);
                }
            }
        }

        private void OnConfigureJump(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// The list shows only for the two entry modes. The settings button shows for exactly the
        /// modes that OnCredentialSettings handles.
        /// </summary>
        private void OnCredentialModeChanged(object sender, EventArgs args)
        {
            var credMode = GetCurrentCredentialSourceMode();
            cbCredentials.Visible = credMode == CredentialSourceMode.EntrySelection || credMode == CredentialSourceMode.PrivateEntrySelection;
            butCredentialSettings.Visible = credMode == CredentialSourceMode.HardCodedCredentials || credMode == CredentialSourceMode.EmbeddedConnection || credMode == CredentialSourceMode.EntrySelection || credMode == CredentialSourceMode.PrivateEntrySelection;
            if (credMode == CredentialSourceMode.EntrySelection || credMode == CredentialSourceMode.PrivateEntrySelection)
            {
                LoadCredentials(credMode);
            }
        }

        /// <summary>
        /// Any mode not listed here, such as Prompt or FromParent, does nothing when the button is
        /// pressed.
        /// </summary>
        private void OnCredentialSettings(object sender, EventArgs args)
        {
            var credMode = GetCurrentCredentialSourceMode();
            switch (credMode)
            {
                case CredentialSourceMode.EntrySelection:
                case CredentialSourceMode.PrivateEntrySelection:
                    BrowseCredentials();
                    break;

                case CredentialSourceMode.EmbeddedConnection:
                    EditEmbeddedCredentialEntry();
                    break;

                case CredentialSourceMode.HardCodedCredentials:
                    ActionManager.EditMyPersonalCredentials();
                    break;
            }
        }

        /// <summary>
        /// Backslashes are stripped from both ends before trailing whitespace, so the order
        /// matters. For example, "\Team\ " becomes "Team\", because the trailing space stops the
        /// backslash trim.
        /// </summary>
        private static string TrimName(string name)
        {
            return StringUtils.NullToEmpty(name).Trim('\\').TrimEnd();
        }
    }
}
