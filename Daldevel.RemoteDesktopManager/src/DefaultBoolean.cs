namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// A yes/no setting that may also be left to a default found elsewhere.
    /// </summary>
    public enum DefaultBoolean
    {
        True = 0,

        False = 1,

        Default = 2,

        NotSet = Default,

        Inherited = Default,

        Undefined = Default,
    }
}
