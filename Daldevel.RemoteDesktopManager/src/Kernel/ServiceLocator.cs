using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The registry of services: the program registers one implementation per service interface
    /// at its start, and the Kernel's service classes reach them here.
    /// </summary>
    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, IService> services = new Dictionary<Type, IService>();

        public static void Register<T>(T service) where T : class, IService
        {
            lock (services)
            {
                services[typeof(T)] = service;
            }
        }

        public static T Get<T>() where T : class, IService
        {
            lock (services)
            {
                if (services.TryGetValue(typeof(T), out var service))
                {
                    return (T)service;
                }
            }

            throw new InvalidOperationException($"No {typeof(T).Name} is registered.");
        }

        /// <summary>
        /// The registered implementation, or null when none is (e.g. no user interface runs).
        /// </summary>
        public static T TryGet<T>() where T : class, IService
        {
            lock (services)
            {
                return services.TryGetValue(typeof(T), out var service) ? (T)service : null;
            }
        }
    }
}
