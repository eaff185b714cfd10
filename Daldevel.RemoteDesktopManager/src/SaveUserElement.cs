using System;

namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The parts of a user that a save writes: the whole user, or only its vaults or its
    /// licence serials. Each part has two spellings, both in use.
    /// </summary>
    [Flags]
    public enum SaveUserElement
    {
        None = 0,

        NONE = None,

        User = 1,

        Repository = 2,

        REPOSITORY = Repository,

        Serial = 4,

        SERIAL = Serial,

        All = User | Repository | Serial,

        ALL_ELEMENT = All,
    }
}
