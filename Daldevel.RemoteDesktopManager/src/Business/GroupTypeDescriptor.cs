/*
 * Describes the group entry type: a container that cannot be opened, pinged or shown full screen.
 * It supplies a helper that joins two group paths. Its connection-string accessors act only on
 * connections whose type is Group and go through the GroupDetails sub-object. The password lookup
 * is passed on to GroupConnectionTypeManager.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class GroupTypeDescriptor : ConnectionTypeDescriptor
    {
        public GroupTypeDescriptor()
            : base(Properties.BusinessResources.ConnectionType_Group, Daldevel.RemoteDesktopManager.ConnectionType.Group, Daldevel.RemoteDesktopManager.Managers.SvgNames.Group)
        {
            // All opening modes are off, so a group is never launched as a session.
            SupportOpen = false;
            SupportExternal = false;
            SupportEmbedded = false;
            SupportFullscreen = false;
            SupportPing = false;
            ConnectionCategory = Daldevel.RemoteDesktopManager.ConnectionCategory.Management;
        }

        /// <summary>
        /// Joins a parent and child group path, applying EnsureTraillingSlash to the first before
        /// appending the second.
        /// </summary>
        public static string Merge(string groupName1, string groupName2)
        {
            // An empty side is dropped. For example, Merge(null, "B") gives "B" and Merge("A", "")
            // gives "A". When both are empty, the second argument is returned as given.
            if (string.IsNullOrEmpty(groupName1))
            {
                return groupName2;
            }

            if (string.IsNullOrEmpty(groupName2))
            {
                return groupName1;
            }

            return string.Format("{0}{1}", Daldevel.Utils.StringUtils.EnsureTraillingSlash(groupName1), groupName2);
        }

        public override DataConnectionString GetConnectionString(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // A non-group connection has no GroupDetails string to offer, so null is returned.
            if (connection.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.Group)
            {
                return null;
            }

            return connection.GroupDetails.ToDataConnectionString();
        }

        public override string GetHostPassword(Connection connection, bool resolving = true)
        {

            // The group type keeps no password of its own; resolution is left to the manager, and
            // the resolving flag is not passed on.
            return Daldevel.RemoteDesktopManager.Managers.GroupConnectionTypeManager.GetHostPassword(connection);
        }

        public override string GetParameter(Connection connection)
        {
            // Groups show no parameter text.
            return string.Empty;
        }

        public override void SetConnectionString(Connection connection, DataConnectionString connectionString)
        {
            if (connection == null)
            {
                return;
            }

            // Connection strings are only written to Group connections; any other type is ignored.
            if (connection.ConnectionType != Daldevel.RemoteDesktopManager.ConnectionType.Group)
            {
                return;
            }
            connection.GroupDetails.SetConnectionString(connectionString);
        }
    }
}
