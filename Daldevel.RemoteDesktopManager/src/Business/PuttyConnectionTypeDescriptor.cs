/*
 * Describes the ConnectionType.Putty entry type: its capability flags, sub modes, and how host,
 * port, user name and password are read from and written to connection.Putty. The getters and
 * setters share one routing rule. When Putty.UseSession is set and SubMode is SubModePuttyIndex,
 * the Session* fields are used; otherwise the plain Host, Port, LoginName and Password fields are
 * used. A value written by a setter is therefore read back by the matching getter only while the
 * mode is the same. PreparePrivateKey fills the key settings in connection.Putty from a referenced
 * credential entry or the personal key template, and SendCommands types the configured script
 * through SendKeyService.
 */
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Kernel.Context;
using Daldevel.RemoteDesktopManager.Localization;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Themes;
using Daldevel.RemoteDesktopManager.UserInterface;
using Daldevel.RemoteDesktopManager.Utils;
using Daldevel.Utils;
using RemoteDesktopManager.AddOn;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.App;

namespace Daldevel.RemoteDesktopManager.Business
{
	public class PuttyConnectionTypeDescriptor : ConnectionTypeDescriptor
	{
		public const string APPLICATION_NAME = "Putty";
		public const string PUTTY_APPLICATION_FILE_NAME = "putty.exe";
		public const string KITTY_APPLICATION_FILE_NAME = "kitty.exe";
		public const string PLINK_APPLICATION_FILE_NAME = "plink.exe";

		public const string PUTTY_PROCESS_NAME = @"putty";
		public const string PLINK_PROCESS_NAME = @"plink";
		public const string KITTY_PROCESS_NAME = @"kitty";
		public const int SSH_DEFAULT_PORT = 22;
		public const int TELNET_DEFAULT_PORT = 23;

		/// <summary>
		/// Sub mode indexes; they are compared with Connection.SubMode and match the positions of
		/// the names returned by GetSubModes.
		/// </summary>
		public const int SubModePuttyIndex = 0;
		public const int SubModeTelnetIndex = 1;
		public const int SubModeSshShellIndex = 2;
		public const int SubModeSshTunnelIndex = 3;

		/// <summary>
		/// Maps a value from 0 to 15 to its uppercase hexadecimal digit for EncodeJavascript.
		/// </summary>
		private const string s_hexDigits = "0123456789ABCDEF";

		public PuttyConnectionTypeDescriptor()
			: base(BusinessResources.ConnectionType_Putty, ConnectionType.Putty, SvgNames.Putty)
		{
			SupportEmbedded = true;
			SupportExternal = true;
			SupportPreConnect = true;
			SupportConnectionOverrides = true;
			SupportNoCredentialLogon = true;
			SupportLogCloseExternal = ConnectionLogCloseMode.ConnectionClosed;
			SupportBuiltIn = true;
			SupportPrivateKey = true;
			SupportedApplications = new[] { APPLICATION_NAME, "PLink" };

			RegisterInstallationPaths();
		}

		public override string[] Keywords => new[] { "PUTTY",
			"PLINK",
			"PAGEANT",
			"KITTY"};

		public override ConnectionSubTemplateDescriptor[] SubTemplateDescriptors
		{
			// Builds new descriptor objects on every read; the three entries cover native telnet,
			// SSH shell and SSH tunnel.
			get
			{
				ConnectionSubTemplateDescriptor putty = new ConnectionSubTemplateDescriptor("NativeTelnet", "Telnet (native)", ConnectionSubTemplateMode.NativeTelnetMode, true);
				ConnectionSubTemplateDescriptor sshShell = new ConnectionSubTemplateDescriptor("NativeSSHShell", "SSH Shell (native)", ConnectionSubTemplateMode.NativeSSHShellMode, true);
				ConnectionSubTemplateDescriptor sshTunnel = new ConnectionSubTemplateDescriptor("NativeSSH", "SSH Tunnel (native)", ConnectionSubTemplateMode.NativeSSHMode, true);

				return new[] { putty, sshShell, sshTunnel };
			}
		}

		/// <summary>
		/// Percent-escapes a string in the form of JavaScript's escape(): ASCII letters, digits and
		/// the seven characters * + - . / @ _ pass through, characters below 256 become %XX and all
		/// others become %uXXXX, using uppercase hex. For example, "a b" gives "a%20b" and U+20AC
		/// gives "%u20AC". Null or empty input is returned unchanged, and any exception is logged
		/// and gives null.
		/// </summary>
		public static string EncodeJavascript(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			try
			{
				int len = value.Length;
				// The capacity is only a starting size; escaped characters take three or six
				// output characters, and the builder grows as needed.
				StringBuilder stringBuilder = new StringBuilder(len * 2);
				int i = -1;
				while (++i < len)
				{
					char c = value[i];
					int code = c;
					if ((code >= 0x41 && code <= 0x5A) ||							// A..Z
						(code >= 0x61 && code <= 0x7A) ||							// a..z
						(code >= 0x30 && code <= 0x39))								// 0..9
					{
						// NOP
					}
					else
					{
						bool escape = true;
						switch (c)
						{
							case '*':
							case '+':
							case '-':
							case '.':
							case '/':
							case '@':
							case '_':
								{
									escape = false;
									break;
								}
						}

						if (escape)
						{
							stringBuilder.Append('%');
							// Below 256, code / 16 is at most 15, so both digits index into
							// s_hexDigits. Example: a space (32) gives 2 and 0, so "%20".
							if (code < 256)
							{
								stringBuilder.Append(s_hexDigits[code / 16]);
								// The last hex digit is put in c rather than appended, so the
								// shared Append at the end of the loop writes it; characters that
								// are not escaped reach that same Append unchanged.
								c = s_hexDigits[code % 16];
							}
							else
							{
								// Four hex digits, high nibble first, taken by shifting 12, 8, 4
								// and 0 bits. Example: 0x20AC gives 2, 0, A and C, so "%u20AC". A
								// character outside the basic plane arrives as two UTF-16
								// surrogates, and each is escaped on its own.
								stringBuilder.Append('u');
								stringBuilder.Append(s_hexDigits[(code >> 12) % 16]);
								stringBuilder.Append(s_hexDigits[(code >> 8) % 16]);
								stringBuilder.Append(s_hexDigits[(code >> 4) % 16]);
								c = s_hexDigits[code % 16];
							}
						}
					}
					stringBuilder.Append(c);
				}
				return stringBuilder.ToString();
			}
			catch (Exception ex)
			{
				LogManager.LogDebug(ex);
			}

			return null;
		}

		/// <summary>
		/// Send specific commands configured from the connection panel
		/// </summary>
		/// <param name="connection">Connection</param>
		public static void SendCommands(Connection connection)
		{
			if (connection == null)
			{
				return;
			}

			if (ArrayUtils.IsNullOrEmpty(connection.Putty.Scripting))
			{
				return;
			}

			int delay = connection.Putty.ScriptingDelay;
			string commandSequence = string.Empty;

			// Null, empty or whitespace-only entries are skipped. Each remaining command is
			// followed by {ENTER}{DELAY} when ScriptingEnterAfterCommand is set, or by {DELAY}
			// alone otherwise. Example: ["ls", " ", "pwd"] with Enter on gives
			// "ls{ENTER}{DELAY}pwd{ENTER}{DELAY}".
			foreach (string command in connection.Putty.Scripting)
			{
				if (!string.IsNullOrEmpty(command) && !string.IsNullOrEmpty(command.Trim()))
				{
					commandSequence += (connection.Putty.ScriptingEnterAfterCommand ? command + "{ENTER}{DELAY}" : command + "{DELAY}");
				}
			}

			// When every entry was blank the sequence stays empty and nothing is sent.
			if (!string.IsNullOrEmpty(commandSequence))
			{
				// ScriptingDelay is passed as both delay arguments. Password variables are allowed
				// only when both SecurityManager.AllowSendKeyPassword and the connection's
				// AllowPasswordVariable are true.
				SendKeyService.Send(
					commandSequence,
					delay,
					delay,
					connection,
					SecurityManager.AllowSendKeyPassword && connection.AllowPasswordVariable);
			}
		}

		/// <summary>
		/// In session mode, a null or empty SessionHost falls back to CachedSessionHost.
		/// </summary>
		public override string GetHost(Connection connection)
		{
			if (connection.Putty.UseSession && (connection.SubMode == SubModePuttyIndex))
			{
				if (string.IsNullOrEmpty(connection.Putty.SessionHost))
				{
					var _ = connection.Putty.CachedSessionHost;
					return connection.Putty.CachedSessionHost;
				}
				return connection.Putty.SessionHost;
			}
			return connection.Putty.Host;
		}

		/// <summary>
		/// The domain has a single field and is used in every mode.
		/// </summary>
		public override string GetHostDomain(Connection connection)
		{
			return connection.Putty.Domain;
		}

		public override string GetHostPassword(Connection connection, bool resolving = true)
		{
			if (connection.Putty.UseSession && (connection.SubMode == SubModePuttyIndex))
			{
				return connection.Putty.SessionPassword;
			}
			return connection.Putty.Password;
		}

		public override int GetHostPort(Connection connection)
		{
			if (connection.Putty.UseSession && connection.SubMode == SubModePuttyIndex)
			{
				return connection.Putty.SessionPort;
			}
			return connection.Putty.Port;
		}

		public override string GetHostUserName(Connection connection)
		{
			if (connection.Putty.UseSession && connection.SubMode == SubModePuttyIndex)
			{
				return connection.Putty.SessionLoginName;
			}
			return connection.Putty.LoginName;
		}

		/// <summary>
		/// Combines GetHost and GetHostPort, so both parts follow the session-mode routing.
		/// </summary>
		public override string GetHostWithPort(Connection connection)
		{
			return BusinessHelper.BuildHost(GetHost(connection), GetHostPort(connection));
		}

		/// <summary>
		/// Gathers entries for processes named PLINK_PROCESS_NAME first, then PUTTY_PROCESS_NAME.
		/// Null or empty results are skipped, so the result is an empty array when neither process
		/// is found.
		/// </summary>
		public override OpenedConnection[] GetOpenedConnections()
		{
			List<OpenedConnection> lOpenedConnections = new List<OpenedConnection>();

			OpenedConnection[] lResults = GetOpenedConnectionsFromProcess(PLINK_PROCESS_NAME);
			if (!ArrayUtils.IsNullOrEmpty(lResults))
			{
				lOpenedConnections.AddRange(lResults);
			}

			lResults = GetOpenedConnectionsFromProcess(PUTTY_PROCESS_NAME);
			if (!ArrayUtils.IsNullOrEmpty(lResults))
			{
				lOpenedConnections.AddRange(lResults);
			}

			return lOpenedConnections.ToArray();
		}

		/// <summary>
		/// In session mode, parameter is still empty at the first check, so the result is
		/// SessionHost even when that is null or empty; otherwise the result is Host.
		/// </summary>
		public override string GetParameter(Connection connection)
		{
			string parameter = string.Empty;
			if (connection.Putty.UseSession && connection.SubMode == SubModePuttyIndex)
			{
				if (string.IsNullOrEmpty(parameter))
				{
					return connection.Putty.SessionHost;
				}

				if (string.IsNullOrEmpty(parameter))
				{
					return connection.Putty.SessionName;
				}
			}
			else
			{
				parameter = connection.Putty.Host;
			}

			return parameter;
		}

		/// <summary>
		/// Gives null for a null connection or any ConnectionType other than Putty.
		/// </summary>
		public override DataPrivateKey GetPrivateKey(Connection connection)
		{
			if (connection == null)
			{
				return null;
			}

			if (connection.ConnectionType != ConnectionType.Putty)
			{
				return null;
			}

			return connection.Putty.ToPrivateKey();
		}

		/// <summary>
		/// Positions 0 to 3 correspond to SubModePuttyIndex through SubModeSshTunnelIndex.
		/// </summary>
		public override string[] GetSubModes()
		{
			return new[] { APPLICATION_NAME, "Telnet (Native)", "SSH Shell (Native)", "SSH Tunnel (Native)" };
		}

		/// <summary>
		/// For PrivateKeyType Connection or PrivateConnection, the entry with
		/// PrivateKeyConnectionID is looked up in the shared or the private store. If no entry is
		/// found and the type is not PersonalPrivateKey, nothing changes. PrivateKeyType is then
		/// replaced by the resolved credential's own type.
		/// </summary>
		public override void PreparePrivateKey(Connection connection)
		{
			if (connection == null)
			{
				return;
			}

			Connection credentialsConnection = null;

			if (connection.Putty.PrivateKeyType == PrivateKeyType.Connection)
			{
				credentialsConnection = ConnectionService.FindConnection(connection.PrivateKeyConnectionID);
			}
			else if (connection.Putty.PrivateKeyType == PrivateKeyType.PrivateConnection)
			{
				credentialsConnection = PrivateConnectionService.FindConnection(connection.PrivateKeyConnectionID);
			}

			if (credentialsConnection != null)
			{
				// ApplyOverride with OverrideMode.currentAccount runs on the result of Copy(), not
				// on the entry returned by FindConnection.
				credentialsConnection = credentialsConnection.Copy();

				ConnectionOverrideService.ApplyOverride(credentialsConnection, OverrideMode.currentAccount, true);
				connection.Putty.PrivateKeyType = credentialsConnection.Credentials.PrivateKeyType;
				connection.Putty.PrivateKeyData = credentialsConnection.Credentials.PrivateKeyData;
				connection.Putty.PrivateKeyFileName = credentialsConnection.Credentials.PrivateKeyFileName;
				connection.Putty.PrivateKeyPassPhrase = credentialsConnection.Credentials.PrivateKeyPassPhrase;
				connection.Putty.PrivateKeyPromptForPassPhrase = credentialsConnection.Credentials.PrivateKeyPromptForPassPhrase;

				// The override user name and password replace the connection's host credentials
				// only when non-empty; an empty override keeps the existing values.
				if (!string.IsNullOrEmpty(credentialsConnection.Credentials.PrivateKeyOverrideUsername))
				{
					connection.HostUserName = credentialsConnection.Credentials.PrivateKeyOverrideUsername;
				}

				if (!string.IsNullOrEmpty(credentialsConnection.Credentials.PrivateKeyOverridePassword))
				{
					connection.HostPassword = credentialsConnection.Credentials.PrivateKeyOverridePassword;
				}
			}
			else if (connection.Putty.PrivateKeyType == PrivateKeyType.PersonalPrivateKey)
			{
				Connection templateConnection = TemplateService.CreateMyPersonalPrivateKey();

				connection.Putty.PrivateKeyType = templateConnection.Credentials.PrivateKeyType;
				connection.Putty.PrivateKeyData = templateConnection.Credentials.PrivateKeyData;
				connection.Putty.PrivateKeyFileName = templateConnection.Credentials.PrivateKeyFileName;
				connection.Putty.PrivateKeyPassPhrase = templateConnection.Credentials.PrivateKeyPassPhrase;
				// Unlike the referenced-credential branch, the prompt stays on only if the
				// template asks for it and holds no pass phrase; a stored pass phrase turns the
				// prompt off.
				connection.Putty.PrivateKeyPromptForPassPhrase = templateConnection.Credentials.PrivateKeyPromptForPassPhrase && string.IsNullOrEmpty(templateConnection.Credentials.PrivateKeyPassPhrase);

				if (!string.IsNullOrEmpty(templateConnection.Credentials.PrivateKeyOverrideUsername))
				{
					connection.HostUserName = templateConnection.Credentials.PrivateKeyOverrideUsername;
				}

				if (!string.IsNullOrEmpty(templateConnection.Credentials.PrivateKeyOverridePassword))
				{
					connection.HostPassword = templateConnection.Credentials.PrivateKeyOverridePassword;
				}
			}
		}

		/// <summary>
		/// Any port is trimmed off first, so "host:port" stores only the host; SetHostWithPort
		/// keeps the port as well.
		/// </summary>
		public override void SetHost(Connection connection, string host)
		{
			host = BusinessHelper.TrimPort(host);
			if (connection.Putty.UseSession && (connection.SubMode == SubModePuttyIndex))
			{
				connection.Putty.SessionHost = host;
			}
			else
			{
				connection.Putty.Host = host;
			}
		}

		public override void SetHostDomain(Connection connection, string domain)
		{
			connection.Putty.Domain = domain;
		}

		/// <summary>
		/// Returns false only for a null connection.
		/// </summary>
		public override bool SetHostPassword(Connection connection, string password)
		{
			if (connection == null)
			{
				return false;
			}

			if (connection.Putty.UseSession && (connection.SubMode == SubModePuttyIndex))
			{
				connection.Putty.SessionPassword = password;
			}
			else
			{
				connection.Putty.Password = password;
			}
			return true;
		}

		public override void SetHostPort(Connection connection, int port)
		{
			if (connection == null)
			{
				return;
			}

			// A negative port leaves the stored port unchanged.
			if (port < 0)
			{
				return;
			}

			if (connection.Putty.UseSession && (connection.SubMode == SubModePuttyIndex))
			{
				connection.Putty.SessionPort = port;
			}
			else
			{
				connection.Putty.Port = port;
			}
		}

		/// <summary>
		/// Stores the host without its port, then the port read from the same string. When
		/// ExtractPort gives a negative value, SetHostPort leaves the stored port as it was.
		/// </summary>
		public override void SetHostWithPort(Connection connection, string host)
		{
			SetHost(connection, host);
			SetHostPort(connection, BusinessHelper.ExtractPort(host, -1));
		}

		public override void SetPrivateKey(Connection connection, DataPrivateKey dataPrivateKey)
		{
			if (connection == null)
			{
				return;
			}

			if (connection.ConnectionType != ConnectionType.Putty)
			{
				return;
			}

			connection.Putty.SetPrivateKey(dataPrivateKey);
		}

		/// <summary>
		/// Returns true for every sub mode value, listed or not.
		/// </summary>
		public override bool SupportEmbeddedInSubMode(int subMode)
		{
			switch (subMode)
			{
				case SubModePuttyIndex:
                case SubModeTelnetIndex:
				case SubModeSshShellIndex:
				case SubModeSshTunnelIndex:
					return true;
			}

			return true;
		}

		/// <summary>
		/// External launch is allowed for index 0, telnet and SSH shell; the SSH tunnel index and
		/// any unknown value return false.
		/// </summary>
		public override bool SupportExternalInSubMode(int subMode)
		{
			switch (subMode)
			{
				case SubModePuttyIndex:
				case SubModeSshShellIndex:
					return true;
				case SubModeTelnetIndex:
					return true;
			}

			return false;
		}

		private static void SendEnter()
		{
			SendKeyService.SendEnter();
		}

		private static void SendText(string command)
		{
			SendKeyService.Send(command);
		}

		private void RegisterInstallationPaths()
		{
		}
	}
}
