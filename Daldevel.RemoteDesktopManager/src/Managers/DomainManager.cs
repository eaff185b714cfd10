namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// User names with a domain ("DOMAIN\user", "user@domain").
    /// </summary>
    public static class DomainManager
    {
        /// <summary>
        /// The user name with its domain in front ("DOMAIN\user"); a name that already names its
        /// domain, or one without a domain, is returned as it is, and no name gives an empty text.
        /// </summary>
        public static string GetUserFullName(string domain, string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(domain) || userName.IndexOf('\\') >= 0 || userName.IndexOf('@') >= 0)
            {
                return userName;
            }

            return domain + "\\" + userName;
        }

        /// <summary>
        /// The name without its domain: "DOMAIN\user" and "user@domain" give "user". Null gives
        /// an empty text.
        /// </summary>
        public static string TrimDomain(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return string.Empty;
            }

            var index = userName.LastIndexOf('\\');
            if (index >= 0)
            {
                return userName.Substring(index + 1);
            }

            index = userName.IndexOf('@');
            return index > 0 ? userName.Substring(0, index) : userName;
        }
    }
}
