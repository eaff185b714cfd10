using System;

namespace Daldevel.Hub.Interoperability.Exceptions
{
    /// <summary>
    /// A hub that could not be reached or refused a call.
    /// </summary>
    public class HubException : Exception
    {
        public HubException(string message, string detailedMessage)
            : base(message)
        {
            this.DetailedMessage = detailedMessage;
        }

        public string DetailedMessage { get; }
    }
}
