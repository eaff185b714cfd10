namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The group a credential type is listed under. Common types keep their values in the
    /// entry; Dynamic ones only have values once their resolver has run (a one-time code, an item
    /// picked from a list); PasswordManagers read an outside vault; ReferenceToOtherEntry types
    /// point to another entry.
    /// </summary>
    public enum CredentialCategory
    {
        Common,
        Dynamic,
        PasswordManagers,
        ReferenceToOtherEntry
    }
}
