using System;
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.RemoteDesktopManager.Business.DataSources.Hub
{
    /// <summary>
    /// The hubs opened in this session, by hub address and account e-mail (both without regard
    /// to case).
    /// </summary>
    public static class HubInstanceRegistry
    {
        private static readonly Dictionary<string, HubInstance> instances = new Dictionary<string, HubInstance>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The hub opened at url by the account; throws KeyNotFoundException when there is none.
        /// </summary>
        public static HubInstance Get(string url, string email)
        {
            lock (instances)
            {
                if (instances.TryGetValue(Key(url, email), out var instance))
                {
                    return instance;
                }
            }

            throw new KeyNotFoundException($"No hub is open at {url} for {email}.");
        }

        public static bool Has(string url, string email)
        {
            lock (instances)
            {
                return instances.ContainsKey(Key(url, email));
            }
        }

        public static void Register(string url, string email, HubInstance instance)
        {
            lock (instances)
            {
                instances[Key(url, email)] = instance;
            }
        }

        public static void Remove(string url, string email)
        {
            lock (instances)
            {
                instances.Remove(Key(url, email));
            }
        }

        private static string Key(string url, string email)
        {
            return (url ?? string.Empty).TrimEnd('/') + "|" + (email ?? string.Empty);
        }
    }
}
