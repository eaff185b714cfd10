using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The tools section of an entry: the credentials its tools (remote commands, file
    /// transfers, ...) run with, either its own or taken from a credential entry.
    /// </summary>
    [Serializable]
    public class ToolsConnection
    {
        /// <summary>
        /// The tool a session tool entry runs.
        /// </summary>
        public SessionToolConnectionType ConnectionType { get; set; }

        /// <summary>
        /// The folder the credential picker of the tools lists, when their credential is chosen
        /// at connect time.
        /// </summary>
        public string CredentialConnectionGroup { get; set; }

        /// <summary>
        /// The ID of the entry (or the fixed ID of a special choice) the tools' credentials are
        /// taken from.
        /// </summary>
        public string CredentialConnectionID { get; set; }

        /// <summary>
        /// The item of the linked credential's outside vault the tools use.
        /// </summary>
        public string CredentialDynamicValue { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The private vault entry the tools' credentials come from.
        /// </summary>
        public string PersonalConnectionID { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Where the tools' credentials come from.
        /// </summary>
        public ToolCredentialSource CredentialSource { get; set; }

        /// <summary>
        /// The tools' domain once resolved for a run ($TOOL_DOMAIN$); not kept.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PreparedDomain { get; set; }

        /// <summary>
        /// The tools' password once resolved for a run ($TOOL_PASSWORD$); not kept.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PreparedPassword { get; set; }

        /// <summary>
        /// The tools' user name once resolved for a run ($TOOL_USERNAME$); set means the
        /// credentials were prepared. Not kept.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string PreparedUserName { get; set; }

        public ToolsConnection Clone()
        {
            return (ToolsConnection)this.MemberwiseClone();
        }
    }
}
