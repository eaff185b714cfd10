using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// What an entry holds outside its XML form (its place among the entries, the values given
    /// for one run), taken before the entry goes through XML (VariableManager.ApplyVariables) and
    /// put back on the entry read from it.
    /// </summary>
    public class ConnectionSubData
    {
        private readonly List<Connection> children;
        private readonly bool isPrivate;
        private readonly Connection parent;
        private readonly string quickConnectValue;
        private readonly string toolsPreparedDomain;
        private readonly string toolsPreparedPassword;
        private readonly string toolsPreparedUserName;

        public ConnectionSubData(Connection connection)
        {
            this.children = connection.Children;
            this.isPrivate = connection.IsPrivate;
            this.parent = connection.Parent;
            this.quickConnectValue = connection.QuickConnectValue;
            this.toolsPreparedDomain = connection.Tools?.PreparedDomain;
            this.toolsPreparedPassword = connection.Tools?.PreparedPassword;
            this.toolsPreparedUserName = connection.Tools?.PreparedUserName;
        }

        public void Restore(Connection connection)
        {
            connection.Children = this.children;
            connection.IsPrivate = this.isPrivate;
            connection.Parent = this.parent;
            connection.QuickConnectValue = this.quickConnectValue;
            if (connection.Tools == null)
            {
                connection.Tools = new ToolsConnection();
            }

            connection.Tools.PreparedDomain = this.toolsPreparedDomain;
            connection.Tools.PreparedPassword = this.toolsPreparedPassword;
            connection.Tools.PreparedUserName = this.toolsPreparedUserName;
        }
    }
}
