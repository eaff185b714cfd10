/*
 * Flags enum in which Normal is zero and Force is one.
 */
using System;

namespace Daldevel.RemoteDesktopManager
{
    [Flags]
    public enum RefreshConnectionsMode
    {
        Normal,
        Force
    }
}
