/*
 * A concrete, parameterless subclass of SOLROTIAServerInstanceBase that adds no members of its
 * own.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class SOLROTIAServerInstance : SOLROTIAServerInstanceBase
    {
        public SOLROTIAServerInstance() : base() { 
        }
    }
}
