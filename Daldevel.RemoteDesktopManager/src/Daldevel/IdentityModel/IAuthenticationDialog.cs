using System.Windows.Forms;

namespace Daldevel.IdentityModel
{
    /// <summary>
    /// The window of a sign-in: who signs in, for what, and its diagnostics.
    /// </summary>
    public interface IAuthenticationDialog
    {
        /// <summary>
        /// What the sign-in is for (shown to the user).
        /// </summary>
        string Source { get; set; }

        /// <summary>
        /// The account proposed.
        /// </summary>
        string UserName { get; set; }

        void AddDiagnostic(string log);

        /// <summary>
        /// Shows the window until the sign-in ends: OK when it reached its answer.
        /// </summary>
        DialogResult ShowDialog();
    }
}
