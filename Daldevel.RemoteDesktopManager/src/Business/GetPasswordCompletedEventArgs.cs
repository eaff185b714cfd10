using System;
using System.ComponentModel;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Result of an asynchronous GetPassword call of the password web service
    /// (GetPasswordCompletedEventHandler): the password text, once the call has succeeded.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.33440")]
    public class GetPasswordCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly object[] results;

        public GetPasswordCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// The password returned; throws the call's error when it failed or was cancelled.
        /// </summary>
        public string Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return (string)this.results[0];
            }
        }
    }
}
