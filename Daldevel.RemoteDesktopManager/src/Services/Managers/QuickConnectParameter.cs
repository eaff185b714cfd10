/*
 * Holds the settings for one quick connection as plain properties, with the port also exposed as
 * text.
 */
using System;
using System.Security;
using Daldevel.RemoteDesktopManager.Business;
using System.Globalization;

namespace Daldevel.RemoteDesktopManager.Services.Managers
{
    public class QuickConnectParameter
    {
	    public QuickConnectParameter()
	    {
	        // Only the mode gets a starting value, so Port starts at 0 and the strings start as
	        // null.
	        ConnectionMode = OpenConnectionMode.Default;
	    }

		public Connection Connection { get; set; }

		public OpenConnectionMode ConnectionMode { get; set; }

		public string CredentialID { get; set; }

		public string DynamicCredentialID { get; set; }

		public string Domain { get; set; }

		public string HostName { get; set; }

		public SecureString Password { get; set; }

		public int Port { get; set; }

        public string PortString
        {
            get
            {
                // The invariant culture keeps the text free of culture-specific formatting, so
                // 3389 reads back as "3389".
                return Port.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // Null or empty text leaves Port unchanged.
                if (!String.IsNullOrEmpty(value))
                {
                    try
                    {
                        Port = Int32.Parse(value);
                    }
                    catch
                    {
                        // Any parse failure, such as "abc" or an overflowing "99999999999", sets
                        // Port to 0.
                        Port = 0;
                    }
                }
            }
        }

		public string QuickConnectType { get; set; }

        public string RDGateway { get; set; }
        
        public string TabTitle { get; set; }

		public string UserName { get; set; }
	}
}
