namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// How a user of a database data source signs in to the server.
    /// </summary>
    public enum ServerUserType
    {
        None,

        Default,

        Application,

        WindowsUser,

        ADDomainUser,

        ADGroupUser,

        Sql,

        SQLServerAuthentication,

        SQLAzure,

        SQLAzure_AD,
    }
}
