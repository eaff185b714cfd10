using System.Net;
using Daldevel.Hub.Interoperability.Entities.Instances;
using Daldevel.Hub.Interoperability.Exceptions;
using Daldevel.Hub.Interoperability.Handler;
using Newtonsoft.Json.Linq;

namespace Daldevel.Hub.Interoperability.Manager
{
    /// <summary>
    /// Opens hubs.
    /// </summary>
    public static class HubManager
    {
        /// <summary>
        /// Opens the hub at url with its master key for the signed-in account of context.
        /// Throws InvalidMasterKeyHubException when the hub refuses the key, HubException when it
        /// can't be reached or refuses the account.
        /// </summary>
        public static HubInstance Connect(string url, string masterKey, LucidContext context)
        {
            var handler = new HubHttpHandler(url, masterKey, context);
            var result = handler.Send<JObject>("POST", "connect", new { });
            if (result.Success)
            {
                return new HubInstance(handler, (string)result.Data?["name"] ?? url);
            }

            if (result.StatusCode == HttpStatusCode.Forbidden)
            {
                throw new InvalidMasterKeyHubException(result.DetailedMessage);
            }

            throw new HubException(result.Message, result.DetailedMessage);
        }
    }
}
