/*
 * Describes the configured RDP connection type: capability flags, default port 3389, sub modes and
 * CSV export of the console flag. Host and port are kept together in connection.Url. GetHost and
 * GetHostPort split it with TrimPort and ExtractPort, and the setters rebuild it with BuildHost,
 * while domain, user name and password live in connection.RDP. Most members give an empty value,
 * or do nothing, for a null connection or null RDP settings.
 */
using Daldevel.RemoteDesktopManager.Kernel.Context;
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class RDPConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public const string APPLICATION_NAME = "Microsoft Remote Desktop Client";
		public const string APPLICATION_FILE_NAME = "mstsc.exe";
		public const string PROCESS_NAME = @"mstsc";

		//List of sub Mode supported for this connection type and the index corresponding to them
		public const int SubModeCustomIndex = 0;
		public const int SubModeLinkedFileIndex = 1;
		public const int SubModeEmbeddedFileIndex = 2;

		public RDPConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_RDPConfigured, ConnectionType.RDPConfigured, SvgNames.RDP)
		{
			SupportAfterDisconnectEvent = true;
			SupportConsole = true;
			SupportLogoff = true;
			SupportNoConsole = true;
			SupportEmbedded = true;
			SupportExternal = true;
			SupportFullscreen = true;
			SupportPing = true;
			SupportNoCredentialLogon = true;
			SupportBatchEdit = true;
			SupportConnectionOverrides = true;
			SupportReconnectEmbedded = true;
			SupportLogCloseExternal = ConnectionLogCloseMode.ConnectionClosed;
			SupportBuiltIn = true;
			IsGeneral = true;
			SupportSessionRecording = true;
			ConnectionCategory = ConnectionCategory.RemoteDesktop;
			RegisterInstallationPaths();
		}

		public static int DefaultPort => 3389;

		public override string DefaultOS => "Windows";

		public override string[] Keywords => new[] { "RDP", 
			"MICROSOFT", 
			"HYPERV", 
			"HYPER-V", 
			"AZURE"};

		/// <summary>
		/// Clears the registered installation path entries and registers them again, so they are
		/// rebuilt after a culture change.
		/// </summary>
		public override void CultureChanged()
		{
			this.InstallationPathInfoList.Clear();
			this.RegisterInstallationPaths();
		}

		public override int GetDefaultPort(Connection connection)
		{
			return RDPConnectionTypeDescriptor.DefaultPort;
		}

		public override string GetHost(Connection connection)
		{
			if (connection == null)
			{
				return string.Empty;
			}

			return BusinessManager.HelperService.TrimPort(connection.Url);
		}

		public override string GetHostDomain(Connection connection)
		{
			if (connection == null || connection.RDP == null)
			{
				return string.Empty;
			}
			return connection.RDP.Domain;
		}

		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			if (connection == null || connection.RDP == null)
			{
				return string.Empty;
			}
			return connection.RDP.Password;
		}

		/// <summary>
		/// Returns 0 for a null connection; otherwise whatever ExtractPort reads from Url, with -1
		/// as its second argument.
		/// </summary>
		public override int GetHostPort(Connection connection)
		{
			if (connection == null)
			{
				return 0;
			}

			return BusinessManager.HelperService.ExtractPort(connection.Url, -1);
		}

		public override string GetHostUserName(Connection connection)
		{
			return connection?.RDP == null ? string.Empty : connection.RDP.UserName;
		}

		public override string GetHostWithPort(Connection connection)
		{
			if (connection == null)
			{
				return string.Empty;
			}

			return connection.Url;
		}

		public override OpenedConnection[] GetOpenedConnections()
		{
			return this.GetOpenedConnectionsFromProcess(PROCESS_NAME);
		}

		public override string GetParameter(Connection connection)
		{
			return connection.Url;
		}

		public override string[] GetSubModes()
		{
			return new[] { UIResources.lblConfigured, UIResources.lblRDPFileLink, UIResources.lblEmbeddedRDPFile };
		}

		/// <summary>
		/// Replaces only the host and keeps the port already in Url. Example: Url "srv1:3390" and
		/// host "srv2:4000" give BuildHost("srv2", 3390). When Url holds no port above 0, Url
		/// becomes just the trimmed host.
		/// </summary>
		public override void SetHost(Connection connection, string host)
		{
			if (connection == null)
			{
				return;
			}

            int port = BusinessManager.HelperService.ExtractPort(connection.Url, -1);
            string trimmedHost = BusinessManager.HelperService.TrimPort(host);
            connection.Url = port > 0 ? BusinessManager.HelperService.BuildHost(trimmedHost, port) : trimmedHost;
        }

		public override void SetHostDomain(Connection connection, string domain)
		{
			if (connection == null || connection.RDP == null)
			{
				return;
			}
			connection.RDP.Domain = domain;
		}

		public override bool SetHostPassword(Connection connection, string password)
		{
			if (connection == null || connection.RDP == null)
			{
				return false;
			}
			connection.RDP.Password = password;
			return true;
		}

		/// <summary>
		/// Rebuilds Url from the current host without its port plus the given port, then stores it
		/// through SetHostWithPort.
		/// </summary>
		public override void SetHostPort(Connection connection, int port)
		{
			SetHostWithPort(connection, BusinessManager.HelperService.BuildHost(BusinessManager.HelperService.TrimPort(connection.Url), port));
		}

		public override void SetHostUserName(Connection connection, string userName)
		{
			if (connection == null || connection.RDP == null)
			{
				return;
			}
			connection.RDP.UserName = userName;
		}

		/// <summary>
		/// The string becomes the whole Url, port included, without parsing.
		/// </summary>
		public override void SetHostWithPort(Connection connection, string host)
		{
			if (connection == null)
			{
				return;
			}

			connection.Url = host;
		}

		/// <summary>
		/// Only index 0 (configured) and lower values embed; the linked and embedded RDP file modes
		/// do not.
		/// </summary>
		public override bool SupportEmbeddedInSubMode(int subMode)
		{
			return subMode < SubModeLinkedFileIndex;
		}

		public override bool SupportExternalInSubMode(int subMode)
		{
			// External launch is allowed in every sub mode.
			return true;
		}
        
        protected override void ExportToXmlCustom(Connection connection, StringBuilder xml)
        {
        }

		/// <summary>
		/// GetCsvValuesCustom adds the matching value at the same position, taken from
		/// connection.Console through GetYesNo.
		/// </summary>
		protected override void GetCsvColumnsCustom(Connection connection, List<string> columns)
		{
			columns.Add("OpenInConsole");
		}

		protected override void GetCsvValuesCustom(Connection connection, List<string> values)
		{
			values.Add(BusinessManager.LocalizationService.GetYesNo(connection.Console));
		}

		private void RegisterInstallationPaths()
		{
		}
	}
}
