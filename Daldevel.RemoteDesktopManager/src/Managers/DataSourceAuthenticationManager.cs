using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Which data sources the user has signed in to in this session.
    /// </summary>
    public static class DataSourceAuthenticationManager
    {
        private static readonly HashSet<Guid> authenticated = new HashSet<Guid>();

        /// <summary>
        /// Whether the user has signed in to the data source; a data source without sign-in
        /// always counts as signed in.
        /// </summary>
        public static bool IsAuthenticated(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return false;
            }

            if (!dataSource.IsAuthenticateSupported)
            {
                return true;
            }

            lock (authenticated)
            {
                return authenticated.Contains(dataSource.ID);
            }
        }

        /// <summary>
        /// Records that the user signed in to the data source.
        /// </summary>
        public static void Login(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            lock (authenticated)
            {
                authenticated.Add(dataSource.ID);
            }
        }

        /// <summary>
        /// Forgets the sign-in to the data source and the account kept for it.
        /// </summary>
        public static void Logoff(BaseConnectionDataSource dataSource)
        {
            if (dataSource == null)
            {
                return;
            }

            lock (authenticated)
            {
                authenticated.Remove(dataSource.ID);
            }

            DataSourceManager.RemoveSessionState(dataSource.ID.ToString());
        }
    }
}
