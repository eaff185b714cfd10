namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// The answer of the online service to a sign-in.
    /// </summary>
    public enum RDMOLoginResult
    {
        Unknown,

        Success,

        Error,

        OutOfTrial,

        BadDS,

        InvalidSignature,

        SubscriptionInvalidMissingAssigningBit,

        SubscriptionInvalidOnlyOwnerCanConnect,

        TooManyUserUsed,

        TheUserIsDisabled,

        TheUserIsLocked,

        TheUserIsNotFound,

        TheUserIsNotApproved,
    }
}
