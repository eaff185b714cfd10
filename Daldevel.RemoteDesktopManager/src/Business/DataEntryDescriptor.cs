/*
 * Describes the data entry type, a Documents-category item that cannot be opened, launched or
 * pinged, whose host information comes from the connection's DataEntry settings. The three
 * custom-clipboard members share one pattern: ask DataEntryConnectionTypeService for the clipboard
 * actions enabled on the connection, then act on the action at the given index if it exists.
 * Password access is disabled in both directions. The user name becomes the e-mail address for
 * e-mail accounts, and the host is parsed out of the stored URL.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    using System.Collections.Generic;
    public class DataEntryDescriptor : ConnectionTypeDescriptor
    {
        public DataEntryDescriptor()
            : base(Daldevel.RemoteDesktopManager.Properties.BusinessResources.ConnectionType_DataEntry, ConnectionType.DataEntry, Daldevel.RemoteDesktopManager.Managers.SvgNames.Account)
        {
            this.SupportOpen = false;
            this.SupportExternal = false;
            this.SupportEmbedded = false;
            this.SupportFullscreen = false;
            this.SupportPing = false;
            this.ConnectionCategory = ConnectionCategory.Documents;
            this.SupportConnectionOverrides = false;
        }

        public override string DefaultOS
        {
            get { return "None"; }
        }

        public override void ExecuteCustomClipboard(Connection connection, int index)
        {
            // The action list is fetched again on every call, so an index refers to whichever
            // actions are enabled at that moment.
            var actions = Daldevel.RemoteDesktopManager.Kernel.DataEntryConnectionTypeService.GetEnabledClipboardCustomAction(connection);

            // An index past the end is ignored: with three actions, index 3 returns without doing
            // anything.
            if (index > actions.Length - 1)
            {
                return;
            }

            actions[index].Execute(connection);
        }

        public override string GetCustomClipboardSvgName(Connection connection, int index)
        {
            var actions = Daldevel.RemoteDesktopManager.Kernel.DataEntryConnectionTypeService.GetEnabledClipboardCustomAction(connection);

            if (index > actions.Length - 1)
            {
                return null;
            }

            return actions[index].SvgName;
        }

        public override string GetCustomClipboardText(Connection connection, int index)
        {
            var actions = Daldevel.RemoteDesktopManager.Kernel.DataEntryConnectionTypeService.GetEnabledClipboardCustomAction(connection);

            if (index > actions.Length - 1)
            {
                return null;
            }

            var text = actions[index].Text;

            // An action with no text yields null instead of a label made only of the copy caption.
            if(string.IsNullOrEmpty(text))
            {
                return null;
            }
            // The label is the localized copy caption, a space, and then the action text.
            return Daldevel.RemoteDesktopManager.Properties.UIResources.butCopy + " " + text;
        }

        public override string GetHost(Connection connection)
        {
            // Parse failures, including a missing or relative URL, produce a null host instead of
            // an exception.
            try
            {
                var uri = new System.Uri(connection.DataEntry.Url);
                return uri.Host;
            }
            catch
            {
                return null;
            }
        }

        public override string GetHostDomain(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            return connection.DataEntry.Domain;
        }

        /// <summary>
        /// This descriptor never exposes a password; SetHostPassword likewise refuses and returns
        /// false.
        /// </summary>
        public override string GetHostPassword(Connection connection, bool resolving = true)
        {
            return null;
        }

        public override string GetHostUrl(Connection connection)
        {
            return connection.DataEntry.Url;
        }

        public override string GetHostUrlMain(Connection connection)
        {
            return connection.DataEntry.UrlMain;
        }

        public override string GetHostUserName(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // For e-mail accounts the address stands in as the user name, although SetHostUserName
            // always writes UserName.
            if(connection.DataEntry.CommonConnectionType() == DataEntryConnectionType.EmailAccount)
            {
                return connection.DataEntry.Email;
            }
            else
            {
                return connection.DataEntry.UserName;
            }
        }

        public override string[] GetMissingAddOnID(Connection connection)
        {
            // Nothing is ever added to the list, so the result is always an empty array.
            List<string> list = new List<string>();

            return list.ToArray();
        }

        public override string GetParameter(Connection connection)
        {
            return string.Empty;
        }

        public override void SetHostDomain(Connection connection, string domain)
        {
            if (connection == null)
            {
                return;
            }

            connection.DataEntry.Domain = domain;
        }

        public override bool SetHostPassword(Connection connection, string password)
        {
            return false;
        }

        public override void SetHostUrl(Connection connection, string url)
        {
            connection.DataEntry.Url = url;
        }

        public override void SetHostUserName(Connection connection, string userName)
        {
            if (connection == null)
            {
                return;
            }

            connection.DataEntry.UserName = userName;
        }
    }
}
