namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The refresh tokens of the accounts signed in to the sign-in service, kept in the options.
    /// </summary>
    public static class LucidManager
    {
        public static void AddRefreshToken(string userName, string refreshToken)
        {
            OptionManager.Options.AddLucidRefreshToken(userName, refreshToken);
            OptionManager.SaveOptions(true);
        }

        public static string GetRefreshToken(string userName)
        {
            return OptionManager.Options.GetLucidRefreshToken(userName);
        }

        public static void RemoveRefreshToken(string userName)
        {
            OptionManager.Options.RemoveLucidRefreshToken(userName);
        }
    }
}
