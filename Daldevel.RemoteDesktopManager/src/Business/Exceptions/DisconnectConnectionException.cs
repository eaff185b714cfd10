using System;
using Daldevel.RemoteDesktopManager.Business.DataSources;

namespace Daldevel.RemoteDesktopManager.Business.Exceptions
{
    /// <summary>
    /// The data source can't be used as it is (its database is inconsistent...); the program
    /// leaves it and shows the message.
    /// </summary>
    public class DisconnectConnectionException : Exception
    {
        public DisconnectConnectionException(string message, BaseConnectionDataSource dataSource)
            : base(message)
        {
            this.DataSource = dataSource;
        }

        public BaseConnectionDataSource DataSource { get; }
    }
}
