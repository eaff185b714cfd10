using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The strength of the entry's password, by its level (e.g. Weak); none without a password.
    /// </summary>
    public class SearchPasswordStrengthDescriptor : SearchDescriptor
    {
        public override SearchItemType SearchItemType => SearchItemType.PasswordStrength;

        protected override string GetText(Connection connection) => string.IsNullOrEmpty(connection.Password) ? null : PasswordQualityHelper.GetQuality(PasswordValidator.GetStrength(connection.Password)).ToString();
    }
}
