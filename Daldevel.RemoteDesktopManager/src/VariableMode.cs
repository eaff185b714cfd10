namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Where a $VARIABLE$ can stand and which entry it reads (VariableManager): Default in an
    /// entry's own fields, Parent as $PARENT_NAME$ for the entry above, Computer, Credential and
    /// Port as the prefixed form of a folder that stands for one, Uri everywhere an entry's fields
    /// go (its own fields, the parent form and URLs), Global without any entry. IPv6 is not a
    /// variable: it names the IPv6 form of an address.
    /// </summary>
    public enum VariableMode
    {
        Default,
        Parent,
        Computer,
        Credential,
        Port,
        Uri,
        Global,
        IPv6
    }
}
