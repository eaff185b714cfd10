using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Runs remote commands by name: each command is registered with the handler that carries
    /// it out, and a result may be reused for the same command, host account and parameter.
    /// </summary>
    public static class RemoteCommandDispatcher
    {
        private static readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>(StringComparer.OrdinalIgnoreCase);

        private static readonly Dictionary<string, object> results = new Dictionary<string, object>();

        /// <summary>
        /// Forgets the results kept for reuse.
        /// </summary>
        public static void ClearCache()
        {
            lock (results)
            {
                results.Clear();
            }
        }

        /// <summary>
        /// Runs the command; throws InvalidOperationException when no handler of that name and
        /// types is registered.
        /// </summary>
        public static TResult ExecuteCommand<TResult, TParameter>(string commandName, ConnectionContext context, TParameter parameter, bool useCache)
        {
            Func<ConnectionContext, TParameter, TResult> handler;
            lock (handlers)
            {
                handlers.TryGetValue(commandName ?? string.Empty, out var found);
                handler = found as Func<ConnectionContext, TParameter, TResult>;
            }

            if (handler == null)
            {
                throw new InvalidOperationException($"The remote command {commandName} is not available.");
            }

            var key = $"{commandName}|{context?.Connection?.ID}|{context?.HostUsername}|{parameter}";
            if (useCache)
            {
                lock (results)
                {
                    if (results.TryGetValue(key, out var cached) && cached is TResult cachedResult)
                    {
                        return cachedResult;
                    }
                }
            }

            var result = handler(context, parameter);
            if (useCache)
            {
                lock (results)
                {
                    results[key] = result;
                }
            }

            return result;
        }

        public static void RegisterCommand<TResult, TParameter>(string commandName, Func<ConnectionContext, TParameter, TResult> handler)
        {
            lock (handlers)
            {
                handlers[commandName] = handler;
            }
        }
    }
}
