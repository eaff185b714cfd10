using System.Net;

namespace Daldevel.Hub.Interoperability.Common
{
    /// <summary>
    /// The answer of a hub call: its data when it succeeded, else what went wrong.
    /// </summary>
    public class HubResult<T>
    {
        public T Data { get; set; }

        /// <summary>
        /// The hub's own words about a failure.
        /// </summary>
        public string DetailedMessage { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The HTTP status of a refused call; null when the hub gave no answer.
        /// </summary>
        public HttpStatusCode? StatusCode { get; set; }

        public bool Success { get; set; }
    }
}
