/*
 * Edits the general settings of one Connection in a Gtk grid loaded from a builder resource: name,
 * group, jump label, display mode and monitor, and the credential source with its linked
 * credential. The constructor fills every control from the connection, and Save writes the
 * controls back into the same object. Save returns false when the name is empty or no display mode
 * or monitor is chosen. The credential source is stored as a string in CredentialConnectionID:
 * GetCredentialID turns the selected mode into that string, and GetCredentialSource reads it back
 * when the list is filled. Change handlers keep the credential list, the settings button and the
 * monitor box in step with the chosen modes.
 */
using System;
using Gtk;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;

using Client.Helpers;
using Client.Windows;
using Client.Interfaces;

using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Services;

namespace Client.Views.Connections.ConnectionSettings
{
    public partial class ConnectionGeneralSettingsView : Grid, ISettingPage
    {
        private const int COLUMN_CREDENTIAL_VALUE = 1;
        private const int COLUMN_CREDENTIAL_SOURCE_VALUE = 1;
        private const int COLUMN_DISPALY_MODE_VALUE = 1;
        private const int COLUMN_DISPLAY_MONITOR_VALUE = 1;

        /// <summary>
        /// Fields marked Builder.Object are filled by builder.Autoconnect in the constructor from
        /// the builder objects of the same name, so they are null until that call has run.
        /// </summary>
        [Builder.Object]
        private readonly Button butCredentialSettings;

        [Builder.Object]
        private readonly Button btnJump;

        [Builder.Object]
        private readonly ComboBox cbFolderList;

        [Builder.Object]
        private readonly ComboBox cbCredentials;

        [Builder.Object] 
        private readonly ComboBox cbCredentialSource;

        [Builder.Object]
        private readonly ComboBox cbDisplayMode;

        [Builder.Object]
        private readonly ComboBox cbDisplayMonitor;

        [Builder.Object]
        private readonly Entry txtName;

        [Builder.Object]
        private readonly Image imgConnectionImage;

        /// <summary>
        /// Loads the layout from the named builder resource and hands it to the private
        /// constructor; selectedGroup, when given, is passed on to LoadGroups.
        /// </summary>
        public ConnectionGeneralSettingsView(Connection connection, string selectedGroup = null) : this(connection, BuilderHelper.CreateBuilder("Views.Connections.ConnectionSettings.ConnectionGeneralSettingsView"), selectedGroup)
        {
        }

        /// <summary>
        /// The grid wraps the builder's MainWidget, so the builder must exist before base runs,
        /// which is why the public constructor creates it in its chain.
        /// </summary>
        private ConnectionGeneralSettingsView(Connection connection, Builder builder, string selectedGroup = null) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Autoconnect must come first, since every step below reads or writes the
            // builder-bound fields.
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Connection is set before the Fill calls because FillCredentialSource and
            // FillDisplayMonitor read it through the property rather than the parameter.
            Connection = connection;
            this.imgConnectionImage.Pixbuf = connection.LargeImage.ToPixbuf();
            this.txtName.Text = connection.Name;
            this.LoadGroups(connection, selectedGroup);

            switch (connection.Jump.JumpType)
            {
                case JumpType.Off:
                    this.btnJump.Label = UIResources.lblOff;
                    break;
                case JumpType.Inherited:
                    this.btnJump.Label = UIResources.lblInherited;
                    break;
                default:
                    // Any other jump type names the jump connection by ID; when the lookup finds
                    // nothing, the generic session label is shown instead.
                    var jumpConnection = ConnectionManager.FindConnection(connection.Jump.ConnectionID);
                    this.btnJump.Label = jumpConnection?.NameExpanded ?? UIResources.lblSession;
                    break;
            }

            this.FillDisplayMode();
            this.FillDisplayMonitor();
            this.FillCredentialSource();

            // The monitor choice is disabled for Console display mode; OnDisplayModeChanged keeps
            // this in step after the user changes the mode.
            if (connection.DisplayMode == ConnectionDisplayMode.Console)
            {
                this.cbDisplayMonitor.Sensitive = false;
            }
        }

        private Connection Connection { get; }

        public bool Save()
        {
            // Validation comes before any write, so an empty name leaves the connection untouched
            // and the user sees the error.
            if (string.IsNullOrEmpty(this.txtName.Text))
            {
                UIService.ShowErrorMessage(MsgResources.SessionNameIsRequired);
                return false;
            }

            Connection.Name = this.txtName.Text;

            if (this.cbFolderList.GetActiveIter(out TreeIter iter))
            {
                var groupName = this.cbFolderList.Model.GetValue(iter, 0) as string;
                // The no-group item of the list is stored as an empty group, not as its label
                // text.
                Connection.Group = groupName == UIResources.lblNoGroup ? string.Empty : groupName ;
            }

            if (this.cbDisplayMode.GetActiveIter(out iter))
            {
                Connection.DisplayMode = (ConnectionDisplayMode)cbDisplayMode.Model.GetValue(iter, 1);
            }
            else
            {
                // Name and Group are already written by now, so a false return here leaves those
                // two changed on the connection; no message is shown for a missing display mode or
                // monitor.
                return false;
            }

            if (this.cbDisplayMonitor.GetActiveIter(out iter))
            {
                Connection.DisplayMonitor = (DisplayMonitor)cbDisplayMonitor.Model.GetValue(iter, 1);
            }
            else
            {
                return false;
            }

            // Both credential links are reset before the new mode is applied, so switching away
            // from a chosen entry leaves no stale link or saved path behind.
            Connection.PersonalConnectionID = string.Empty;
            Connection.CredentialConnectionSavedPath = string.Empty;

            // With no source selected this yields PasswordManagement, so Save then sets
            // PromptCredentials to true.
            CredentialSourceMode mode = this.GetCurrentCredentialSourceMode();
            // CredentialConnectionID first gets the fixed string for the mode; for SessionEntry
            // the chosen entry's ID replaces it below.
            Connection.CredentialConnectionID = this.GetCredentialID(mode);
            // The prompt choice reaches the session (RDPControl asks for the credentials).
            Connection.PromptCredentials = mode == CredentialSourceMode.PasswordManagement;
            if (mode == CredentialSourceMode.SessionEntry || mode == CredentialSourceMode.MyPersonalCredentials)
            {
                if (this.cbCredentials.GetActiveIter(out TreeIter data))
                {
                    var credential = this.cbCredentials.Model.GetValue(data, 1) as Connection;
                    // When the selected row holds no Connection, the saved path stays empty.
                    Connection.CredentialConnectionSavedPath = credential?.NameFull ?? string.Empty;
                    // A private vault entry is linked by PersonalConnectionID; the source keeps its
                    // own ID.
                    if (mode == CredentialSourceMode.MyPersonalCredentials)
                    {
                        Connection.PersonalConnectionID = credential?.ID.ToString() ?? string.Empty;
                    }
                    else
                    {
                        // If the selected row holds no Connection, the placeholder from
                        // GetCredentialID is kept.
                        Connection.CredentialConnectionID = credential?.ID.ToString() ?? Connection.CredentialConnectionID;
                    }
                }
            }

            return true;
        }

        private void BrowseCredentials()
        {
            var mode = this.GetCurrentCredentialSourceMode();

            if (mode != CredentialSourceMode.SessionEntry)
            {
                var data = PrivateConnectionService.CredentialsAndCredentialDataEntries;
            }
            else
            {
                var data = ConnectionService.CredentialsAndCredentialDataEntries;
            }
        }

        private void EditEmbeddedCredentialEntry()
        {
            // Editing works on a clone typed as a Credential entry, so cancelling either dialog
            // leaves this.Connection unchanged; only an accepted edit copies the credentials back.
            var entry = this.Connection.Clone(true, false);
            entry.ConnectionType = ConnectionType.Credential;

            // With no embedded credentials yet, the user first picks a credential kind in a dialog
            // limited to SessionDynamicCredential; its type and subtype decide which editor opens
            // next, and Cancel ends the whole edit.
            if (this.Connection.Credentials.IsEmptyEmbeddedCredentials)
            {
                var window = new AddConnectionWindow(new ItemTypeEnum[]
                                                                {
                                                                    ItemTypeEnum.SessionDynamicCredential
                                                                }, false);
                try
                {
                    var result = window.Run();

                    if (result != (int)ResponseType.Accept)
                    {
                        return;
                    }

                    entry.Credentials.CredentialType = window.SelectedConnection.Credentials.CredentialType;
                    entry.Credentials.ConnectionSubType = window.SelectedConnection.Credentials.ConnectionSubType;
                }
                finally
                {
                    // Destroy sits in finally so the window is released on the early return and on
                    // exceptions alike.
                    window.Destroy();
                }
            }

            {
                // The bare block keeps this window and result apart from the ones above; the
                // editor is chosen from the credential type and subtype now set on the clone.
                var window = ConnectionEditorManager.GetEditor(entry, CredentialTypeManager.Find(entry.Credentials.CredentialType, entry.Credentials.ConnectionSubType), false, false, true);
                try
                {
                    var result = window.Run();

                    if (result != (int)ResponseType.Accept)
                    {
                        return;
                    }

                    this.Connection.Credentials = entry.Credentials;
                }
                finally
                {
                    window.Destroy();
                }
            }
        }

        private void FillCredentialSource()
        {
            // Options are added in a fixed order and only when their condition holds; the last
            // four are always offered.
            List<CredentialSourceMode> sources = new List<CredentialSourceMode>();

            // Inherited is offered only when the connection has no Parent.
            if (this.Connection.Parent == null)
            {
                sources.Add(CredentialSourceMode.Inherited);
            }

            if (this.Connection.ConnectionType == ConnectionType.RootCredentialGroup)
            {
                sources.Add(CredentialSourceMode.ParentEntry);
            }

            // When the private service is current only Windows is added; when it is neither
            // current nor supported both Windows and MyPersonalCredentials are; when supported but
            // not current only MyPersonalCredentials is.
            if (PrivateConnectionService.IsCurrent || !PrivateConnectionService.IsSupported)
            {
                sources.Add(CredentialSourceMode.Windows);
            }

            if (!PrivateConnectionService.IsCurrent)
            {
                sources.Add(CredentialSourceMode.MyPersonalCredentials);
            }

            // A data source that is not RDMS, including a null cast result, always gets
            // PasswordManagementSettings; an RDMS source gets it when PAM is off on the server,
            // not supported, or the connection is private.
            BaseConnectionDataSource ds = DataSourceManager.DataSource as BaseConnectionDataSource;

            if (ds is RDMSConnectionDataSource rds)
            {
                if (!rds.ServerInfo.PamEnabled || !rds.SupportPAM || this.Connection.IsPrivate)
                {
                    sources.Add(CredentialSourceMode.PasswordManagementSettings);
                }
            }
            else
            {
                sources.Add(CredentialSourceMode.PasswordManagementSettings);
            }

            sources.Add(CredentialSourceMode.AskCredentialManager);
            sources.Add(CredentialSourceMode.UsernamePasswordCredentialManager);
            sources.Add(CredentialSourceMode.CertificateCredentialManager);
            sources.Add(CredentialSourceMode.SmartCardCredentialManager);

            // The stored ID is decoded back to a mode and PopulateLocalized selects the option
            // equal to it; if that mode is not in the list, no option matches.
            CredentialSourceMode credMode = GetCredentialSource(Connection.CredentialConnectionID);

            EnumHelper.PopulateLocalized(this.cbCredentialSource, value => value == credMode, sources.ToArray());
        }

        private void FillDisplayMonitor()
        {
            // Unlike FillCredentialSource, no value list is passed here; the option equal to the
            // connection's current monitor is preselected.
            EnumHelper.PopulateLocalized(this.cbDisplayMonitor, value => value == this.Connection.DisplayMonitor);
        }

        private string GetCredentialID(CredentialSourceMode mode)
        {
            // Each mode with a case maps to a fixed string that GetCredentialSource maps back to
            // the same mode; modes with no case, such as the four credential-manager modes, get an
            // empty string, which GetCredentialSource reads back as None.
            switch (mode)
            {
                case CredentialSourceMode.SessionCredentials:
                    return "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA";

                case CredentialSourceMode.ParentEntry:
                    return "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF";

                case CredentialSourceMode.MyPersonalSetting:
                    return "9F3C3BCF-068A-4927-B996-CA52154CAE3B";

                case CredentialSourceMode.PasswordManagement:
                    return "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F";

                case CredentialSourceMode.Inherited:
                    return "E2CC9029-CA3A-4308-BA54-16D5029BC8ED";

                case CredentialSourceMode.MyPersonalCredentials:
                    return "245A4245-48E7-4DF5-9C4C-11861D8E1F81";

                case CredentialSourceMode.Windows:
                    return "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC";
                    
                // Guid.Empty asks for an entry at opening; Save replaces it with the ID of the
                // entry chosen in the list, whose full name is also kept in
                // CredentialConnectionSavedPath to reselect it.
                case CredentialSourceMode.SessionEntry:
                    return Guid.Empty.ToString();

                case CredentialSourceMode.PasswordManagementSettings:
                    return "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE";

                default:
                    return string.Empty;
            }
        }

        private CredentialSourceMode GetCredentialSource(string id)
        {
            // Null or empty means no source was stored.
            if (string.IsNullOrEmpty(id))
            {
                return CredentialSourceMode.None;
            }
            switch (id)
            {
                case "0C0C8D0A-CE6D-40E7-84D0-343D488E2DBA":
                    return CredentialSourceMode.SessionCredentials;

                case "E2CC9029-CA3A-4308-BA54-16D5029BC8ED":
                    return CredentialSourceMode.Inherited;

                case "1310CF82-6FAB-4B7A-9EEA-3E2E451CA2CF":
                    return CredentialSourceMode.ParentEntry;

                case "9F3C3BCF-068A-4927-B996-CA52154CAE3B":
                    return CredentialSourceMode.MyPersonalSetting;

                case "245A4245-48E7-4DF5-9C4C-11861D8E1F81":
                    return CredentialSourceMode.MyPersonalCredentials;

                case "B87B29D9-9239-4D7B-86D8-9B53DCD3BA9F":
                    return CredentialSourceMode.PasswordManagement;

                case "88E4BE76-4C5B-4694-AA9C-D53B7E0FE0DC":
                    return CredentialSourceMode.Windows;

                case "56EDBCA3-E76A-457B-8F6A-6B78F3D084CE":
                    return CredentialSourceMode.PasswordManagementSettings;

                // Any other string, such as a real entry ID written by Save for SessionEntry, is
                // taken as a linked entry.
                default:
                    return CredentialSourceMode.SessionEntry;
            }
        }

        private CredentialSourceMode GetCurrentCredentialSourceMode()
        {
            // Column 1 of the source list holds the enum value; with no active row the method
            // falls back to PasswordManagement.
            if (this.cbCredentialSource.GetActiveIter(out TreeIter credITter))
            {
                return (CredentialSourceMode)cbCredentialSource.Model.GetValue(credITter, 1);
            }
            return CredentialSourceMode.PasswordManagement;
        }

        private void LoadCredentials(CredentialSourceMode mode)
        {
            // If the combo's model is not a ListStore, nothing is appended and each iter is
            // TreeIter.Zero.
            ListStore store = this.cbCredentials.Model as ListStore;

            store?.Clear();

            // SessionEntry lists the shared credentials; the only other mode passed in by
            // OnCredentialModeChanged, MyPersonalCredentials, lists the personal ones.
            var credentials = mode == CredentialSourceMode.SessionEntry ? UIHelper.GetAvailableCredentials() : UIHelper.GetAvailablePersonalCredentials();
            // linked fixes the match rule for the whole list: by ID if any credential carries the
            // stored ID, otherwise by saved path. Example: with A, B, C and B's ID stored, A is
            // selected first and B then replaces it; with no ID match and C's full name saved, C
            // ends up selected.
            bool linked = credentials.Any(c => c.ID.ToString() == this.Connection.CredentialConnectionID);
            bool first = true;
            foreach (Connection cred in credentials)
            {
                TreeIter credITter = store?.AppendValues(new object[] { cred.NameFull, cred }) ?? TreeIter.Zero;

                // The first credential is selected by default, and a later one replaces it when
                // its ID is the linked one, or, where no ID matches, its full name the saved path.
                if (first || (linked ? cred.ID.ToString() == this.Connection.CredentialConnectionID : cred.NameFull == this.Connection.CredentialConnectionSavedPath))
                {
                    this.cbCredentials.SetActiveIter(credITter);
                }

                first = false;
            }
        }

        private void LoadGroups(Connection connection, string selectedGroup)
        {
            var store = this.cbFolderList.Model as ListStore;
            // A given group with an unnamed connection takes the else branch, which shows only
            // that group and locks the list; otherwise every eligible group is listed.
            if (selectedGroup == null || connection.Name != string.Empty)
            {
                // Groups come from the private cache when the private manager is current, else
                // from the shared one, and only from entries whose group allows adding entries;
                // Distinct keeps each path once.
                var cacheGroup = PrivateConnectionManager.IsCurrent ? PrivateConnectionManager.ConnectionsCache : ConnectionManager.ConnectionsCache;
                var listGroup = new List<Connection>();

                foreach (var group in cacheGroup)
                {
                    if (group.GroupDetails.AllowAddEntryInGroup)
                    {
                        listGroup.Add(group);
                    }
                }
                foreach (var group in listGroup.Select(conn => conn.Group).Distinct().ToArray())
                {
                    // Paths ending with this entry's name, once it has one, are left out of the list.
                    if (connection.Name == string.Empty || !group.EndsWith(connection.Name))
                    {
                        TreeIter iter = store?.AppendValues(new object[] { group }) ?? TreeIter.Zero;
                        // selectedGroup, when given, wins over the connection's own group for the
                        // preselection.
                        if (group == (selectedGroup ?? connection.Group))
                        {
                            cbFolderList.SetActiveIter(iter);
                        }
                    }
                }

                // The no-group item is always appended last and selected only when the stored
                // group equals its label text.
                TreeIter groupRoot = store?.AppendValues(new object[] { UIResources.lblNoGroup }) ?? TreeIter.Zero;
                if (connection.Group == UIResources.lblNoGroup)
                {
                    cbFolderList.SetActiveIter(groupRoot);
                }
            }
            else
            {
                var iter = store?.AppendValues(new object[] { selectedGroup }) ?? TreeIter.Zero;
                this.cbFolderList.SetActiveIter(iter);
                this.cbFolderList.Sensitive = false;
            }
        }

        private void OnBrowseFolder(object sender, EventArgs args)
        {
        }

        private void OnConfigureJump(object sender, EventArgs args)
        {
        }

        private void OnCredentialChanged(object sender, EventArgs args)
        {
        }

        private void OnCredentialModeChanged(object sender, EventArgs args)
        {
            CredentialSourceMode mode = this.GetCurrentCredentialSourceMode();

            // The credential list appears only for the two modes that link a chosen entry; the
            // settings button also appears for the two modes edited through a dialog.
            this.cbCredentials.Visible = mode == CredentialSourceMode.SessionEntry || mode == CredentialSourceMode.MyPersonalCredentials;
            this.butCredentialSettings.Visible = mode == CredentialSourceMode.MyPersonalSetting 
                                                    || mode == CredentialSourceMode.SessionCredentials
                                                    || mode == CredentialSourceMode.SessionEntry
                                                    || mode == CredentialSourceMode.MyPersonalCredentials;
            // The list is rebuilt on every switch into these modes, so its contents follow the
            // chosen source.
            if (mode == CredentialSourceMode.SessionEntry || mode == CredentialSourceMode.MyPersonalCredentials)
            {
                LoadCredentials(mode);
            }
        }

        private void OnCredentialSettings(object sender, EventArgs args)
        {
            // Modes other than these four do nothing; OnCredentialModeChanged hides the button for
            // them.
            switch(GetCurrentCredentialSourceMode())
            { 
                case CredentialSourceMode.SessionEntry:
                case CredentialSourceMode.MyPersonalCredentials:
                    this.BrowseCredentials();
                    break;

                case CredentialSourceMode.SessionCredentials:
                    this.EditEmbeddedCredentialEntry();
                    break;

                case CredentialSourceMode.MyPersonalSetting:
                    ActionManager.EditMyPersonalCredentials();
                    break;
            }
        }

        private void OnDisplayModeChanged(object sender, EventArgs args)
        {
            // Reads column 0 of the display-mode list as text and parses it with Enum.TryParse; an
            // unparsable value or no active row leaves the monitor box's sensitivity as it is.
            ListStore store = this.cbDisplayMode.Model as ListStore;

            TreeIter iter;
            if (!this.cbDisplayMode.GetActiveIter(out iter))
            {
                return;
            }
            try
            {
                ConnectionDisplayMode mode;
                if (!Enum.TryParse((string)store?.GetValue(iter, 0), out mode))
                {
                    return;
                }

                this.cbDisplayMonitor.Sensitive = mode != ConnectionDisplayMode.Console;
            }
            catch (Exception e)
            {
                // Exceptions, such as a column 0 value that is not a string, are written to the
                // console rather than raised.
                Console.WriteLine(e.Message);
            }
        }
    }
}
