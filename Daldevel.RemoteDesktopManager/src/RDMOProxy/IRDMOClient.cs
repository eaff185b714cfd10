using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.RDMOProxy
{
    /// <summary>
    /// A client of the online service, signed in with an account.
    /// </summary>
    public interface IRDMOClient
    {
        string BearerToken { get; }

        /// <summary>
        /// Whether the user cancelled the last sign-in.
        /// </summary>
        bool UserCanceled { get; set; }

        /// <summary>
        /// The address of the account's file of the online drive.
        /// </summary>
        string GetDriveConnectionsFileUrl(string fileName);

        /// <summary>
        /// The licences kept with the account.
        /// </summary>
        RDMOUserLicense[] GetUserLicenses();

        RDMOLoginEntity Login(string username, string datasourceID, bool forcePromptLucid, string source, string applicationPassword = "");

        void PersistHeader(RDMOLoginEntity rdmoLoginInfo);

        /// <summary>
        /// Forgets the session: the next call signs in again.
        /// </summary>
        void ResetWebClient();

        /// <summary>
        /// Tells the online service the name that this program was registered to.
        /// </summary>
        void SendRegistrationStandard(string name);

        void SendSupportMessage(string companyName, string email, string subject, string message, string messageDetail, string productInfo, List<RDMOEmailAttachment> attachments = null);
    }
}
