// Stand-in for the Wayk protocol library (Daldevel.Wayk), which can't be had. It holds the types
// that WaykSharee uses and no network protocol: a Wayk connection always fails, with a status
// whose text says that the library is not part of the program.
using Daldevel.Wayk.Native;

namespace Daldevel.Wayk.Net
{
    /// <summary>
    /// The rights the host grants the viewer. The stand-in grants none.
    /// </summary>
    public class NowAccess
    {
        public delegate void OnEnableHandler(NowAccess access, WaykAccessControl control, ushort onFailureReason);

        public delegate void OnFailureHandler(NowAccess access, WaykAccessControl control, ushort reason);

        public delegate void OnStateChangeHandler(NowAccess access, WaykAccessControl control, bool enabled);

        public event OnEnableHandler NowAccessOnEnable;

        public event OnFailureHandler NowAccessOnFailure;

        public event OnStateChangeHandler NowAccessOnStateChange;

        public bool CanEnable(WaykAccessControl control)
        {
            return false;
        }

        public string GetReasonText(WaykAccessControl control, ushort reason)
        {
            return WaykMarshaller.GetUtf8String(NativeNow.NowStatus_GetText(reason));
        }

        public bool IsEnabled(WaykAccessControl control)
        {
            return false;
        }

        public void SendRequest(WaykAccessControl control)
        {
        }
    }
}
