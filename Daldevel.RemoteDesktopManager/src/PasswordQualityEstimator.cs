namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The quality levels of a password, from a known popular password to a perfect one.
    /// </summary>
    public enum PasswordQualityEstimator
    {
        PopularPassword,

        VeryWeak,

        Weak,

        Good,

        Strong,

        VeryStrong,

        Perfect
    }
}
