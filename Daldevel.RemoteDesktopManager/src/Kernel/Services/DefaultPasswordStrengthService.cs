/*
 * Turns a password score into a quality band, and that band into its colour or its localized name.
 * Both score overloads first ask PasswordQualityHelper for the band and then call the band
 * overloads, so the score thresholds live only in the helper.
 */
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel.Services
{
    /// <summary>
    /// The quality bands of PasswordQualityHelper, each with its text and a colour from red
    /// (popular, very weak) to green (very strong, perfect).
    /// </summary>
    public class DefaultPasswordStrengthService : IPasswordStrengthService
    {
        /// <summary>
        /// There is one colour per band, read by casting the band to int, so the seven entries line
        /// up with band values 0 to 6 in order.
        /// </summary>
        private static readonly Color[] Colors =
        {
            new Color(139, 0, 0),
            new Color(220, 20, 60),
            new Color(255, 140, 0),
            new Color(218, 165, 32),
            new Color(154, 205, 50),
            new Color(50, 160, 50),
            new Color(0, 128, 0),
        };

        public PasswordQualityEstimator GetQuality(int score)
        {
            return PasswordQualityHelper.GetQuality(score);
        }

        public Color GetQualityColor(int score)
        {
            return this.GetQualityColor(this.GetQuality(score));
        }

        public Color GetQualityColor(PasswordQualityEstimator passwordQuality)
        {
            return Colors[(int)passwordQuality];
        }

        public string GetQualityText(int score)
        {
            return this.GetQualityText(this.GetQuality(score));
        }

        public string GetQualityText(PasswordQualityEstimator passwordQuality)
        {
            return LocalizationManager.GetEnumText(passwordQuality);
        }
    }
}
