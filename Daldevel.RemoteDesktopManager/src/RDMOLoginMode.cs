/*
 * Three login modes: Default, ValidateOfflinePassword and Unlock, numbered from zero.
 */
namespace Daldevel.RemoteDesktopManager
{public enum RDMOLoginMode
    {
        Default,
        ValidateOfflinePassword,
        Unlock
    }
}
