/*
 * Describes the SNMP report entry type: an embedded misc item in the Active category, with
 * overrides and credentials, that also holds the file names of its command-line tools.
 */
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class SNMPReportConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public SNMPReportConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_SNMPReport, ConnectionType.SNMPReport, SvgNames.SNMP)
		{
			IsMisc = true;
			SupportExternal = false;
			SupportEmbedded = true;
			SupportFullscreen = false;
			SupportPing = false;
			ConnectionCategory = ConnectionCategory.Active;
			SupportConnectionOverrides = true;
			SupportCredentialRepository = true;
			SupportCredentials = true;
			SupportBuiltIn = true;
		}

		/// <summary>
		/// File names of the get, status and walk command-line tools.
		/// </summary>
		public const string APPLICATION_NAME = "Net-SNMP";
		public const string APPLICATION_FILE_NAME_GET = "snmpget.exe";
		public const string APPLICATION_FILE_NAME_STATUS = "snmpstatus.exe";
		public const string APPLICATION_FILE_NAME_WALK = "snmpwalk.exe";

		public override string[] Keywords => new[] { "SNMP",
			"INVENTORY",
			"REMOTE",
			"INFORMATION"};

		/// <summary>
		/// The report has no launch parameter, so every connection gives an empty string.
		/// </summary>
		public override string GetParameter(Connection connection)
		{
			return string.Empty;
		}
	}
}
