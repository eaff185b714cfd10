namespace Daldevel.Cloud.ApiWrapper
{
    /// <summary>
    /// Asked for when the access token was refused: the handler renews the credentials of the
    /// client (the string returned is not used).
    /// </summary>
    public delegate string RefreshTokenHandler();
}
