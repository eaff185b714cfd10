using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.RDMOProxy;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.RDMO.Clients
{
    /// <summary>
    /// The clients of the online service signed in for entries (a hub credential entry...), by
    /// the entry's ID.
    /// </summary>
    public static class RDMOWebApiClientRegistry
    {
        private static readonly Dictionary<Guid, RDMOWebApiClient> clients = new Dictionary<Guid, RDMOWebApiClient>();

        /// <summary>
        /// The client registered for the ID; throws KeyNotFoundException when there is none.
        /// </summary>
        public static RDMOWebApiClient Get(Guid id)
        {
            lock (clients)
            {
                if (clients.TryGetValue(id, out var client))
                {
                    return client;
                }
            }

            throw new KeyNotFoundException($"No client of the online service is signed in for {id}.");
        }

        public static bool Has(Guid id)
        {
            lock (clients)
            {
                return clients.ContainsKey(id);
            }
        }

        public static void Register(Guid id, RDMOWebApiClient client)
        {
            lock (clients)
            {
                clients[id] = client;
            }
        }

        public static void Remove(Guid id)
        {
            lock (clients)
            {
                clients.Remove(id);
            }
        }
    }
}
