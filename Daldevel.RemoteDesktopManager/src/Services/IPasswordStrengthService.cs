/*
 * Declares a mapping from an int score to a PasswordQualityEstimator, with a color and a text each
 * available from either the score or the estimator.
 */
using Daldevel.Drawing;

namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPasswordStrengthService : IService
    {
        PasswordQualityEstimator GetQuality(int score);

        Color GetQualityColor(int score);

        Color GetQualityColor(PasswordQualityEstimator passwordQuality);

        string GetQualityText(int score);

        string GetQualityText(PasswordQualityEstimator passwordQuality);
    }
}
