namespace Daldevel.RemoteDesktopManager.Kernel
{
    public partial class UIService
    {
        /// <summary>
        /// Tells the user that the subscription of the online service's vault has expired.
        /// </summary>
        public static void ShowRDMOExpiredSubscriptionMessage(string message)
        {
            ShowErrorMessage(message);
        }
    }
}
