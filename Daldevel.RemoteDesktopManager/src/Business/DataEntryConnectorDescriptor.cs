/*
 * Declares a connector descriptor with no members of its own, so every behaviour comes unchanged
 * from ConnectionConnectorDescriptor.
 */
using Core;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Plugins;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class DataEntryConnectorDescriptor : ConnectionConnectorDescriptor
    {
    }
}
