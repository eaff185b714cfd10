using System.Security;

namespace Daldevel.RemoteDesktopManager.Business.Services
{
    /// <summary>
    /// A password record of a Passwordstate list: its title, user name, the password itself (kept
    /// as a SecureString) and the list's generic fields (GenericField1 holds the domain).
    /// </summary>
    public class Password
    {
        public string GenericField1 { get; set; }

        public int PasswordID { get; set; }

        public int PasswordListID { get; set; }

        public SecureString SecurePassword { get; set; }

        public string Title { get; set; }

        public string Username { get; set; }
    }
}
