namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// The registration of this program, told to the online service by the signed-in account.
    /// </summary>
    public sealed partial class RDMOWebApiClient
    {
        public void SendRegistrationStandard(string name)
        {
            this.ExecuteAction(() =>
            {
                return this.WebClient.SendRegistration(name, ApplicationManagerProductName());
            }, false);
        }

        private static string ApplicationManagerProductName()
        {
            return Managers.ApplicationManager.Descriptor?.LicenseProductName;
        }
    }
}
