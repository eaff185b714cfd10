using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Rates a password typed at a login or password window with the method that the current
    /// data source's settings choose (PasswordStrengthMethod).
    /// </summary>
    public static class PasswordValidator
    {
        /// <summary>
        /// The strength score of the password (see PasswordQualityHelper): the character-set
        /// method for Google, zxcvbn otherwise (it gives 1 for a popular password).
        /// </summary>
        public static int GetStrength(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return PasswordQualityHelper.NoPassword;
            }

            return DataSourceManager.DataSourceSettings?.PasswordStrengthMethod == PasswordStrengthCalculator.Google
                ? PasswordQualityHelper.EstimatePasswordWithGoogleMethod(password)
                : PasswordQualityHelper.EstimatePasswordWithZxcvbnMethod(password);
        }
    }
}
