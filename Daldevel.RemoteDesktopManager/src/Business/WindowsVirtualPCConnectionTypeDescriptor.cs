/*
 * Describes the deprecated Windows Virtual PC connection type. It registers under the
 * WindowsVirtualPC type and SVG name, belongs to the virtual machine category and turns off both
 * credential options. Local machines are listed from .vmcx files in a folder beside the user's
 * Pictures folder, and open sessions are found by process name. GetParameter returns a
 * connection's MachineName.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Daldevel.Drawing;


namespace Daldevel.RemoteDesktopManager.Business
{
    public class WindowsVirtualPCConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        // strings
        public const string APPLICATION_FILE_NAME = "vmwindow.exe";
        public const string APPLICATION_NAME = "Microsoft Windows Virtual PC";
        public const string PROCESS_NAME = "wpc";
        
        /*
         * Constructor
         */
        public WindowsVirtualPCConnectionTypeDescriptor()
            : base(
                BusinessResources.ConnectionType_WindowsVirtualPC,
                global::Daldevel.RemoteDesktopManager.ConnectionType.WindowsVirtualPC,
                SvgNames.WindowsVirtualPC)
        {
            base.ConnectionCategory = ConnectionCategory.VirtualMachine;
            base.SupportCredentialRepository = false;
            base.SupportCredentials = false;

            base.IsDeprecated = true;

            this.RegisterInstallationPaths();
        }

        /*
         * Public properties
         */

        public static string VirtualMachineFolder
        {
            get
            {
                // Resolves to a "Virtual Machines" folder beside My Pictures. For example,
                // C:\Users\x\Pictures gives C:\Users\x\Pictures\..\Virtual Machines, which
                // Path.Combine leaves un-normalised.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "..\\Virtual Machines");
            }
        }

        public override string[] Keywords
        {
            get { return new[] { "VM", "MICROSOFT" }; }
        }

        /*
         * Public methods
         */

        public static string[] GetLocalVirtualMachines()
        {
            List<string> list = new List<string>();

            // A missing folder yields an empty array instead of an exception from
            // Directory.GetFiles.
            if (Directory.Exists(WindowsVirtualPCConnectionTypeDescriptor.VirtualMachineFolder))
            {
                foreach (string path in Directory.GetFiles(WindowsVirtualPCConnectionTypeDescriptor.VirtualMachineFolder, "*.vmcx"))
                {
                    // Only the name without its extension is kept, so "Dev.vmcx" becomes "Dev".
                    list.Add(Path.GetFileNameWithoutExtension(path));
                }
            }

            return list.ToArray();
        }

        public override OpenedConnection[] GetOpenedConnections()
        {
            // Open sessions are matched on running processes named "wpc" through the base class
            // helper.
            return base.GetOpenedConnectionsFromProcess(WindowsVirtualPCConnectionTypeDescriptor.PROCESS_NAME);
        }

        public override string GetParameter(Connection connection)
        {
            return connection.WindowsVirtualPC.MachineName;
        }

        /*
         * Private methods
         */

        private void RegisterInstallationPaths()
        {
        }
    }
}
