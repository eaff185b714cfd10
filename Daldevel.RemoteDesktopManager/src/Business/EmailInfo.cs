using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The sender's details and message of an e-mail sent to support (e.g. with the logs).
    /// </summary>
    [Serializable]
    public class EmailInfo
    {
        /// <summary>
        /// The company, or "company/name" once the sender's name is joined to it.
        /// </summary>
        public string CompanyName { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        public string Message { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;
    }
}
