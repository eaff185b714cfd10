using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The registry of data entry types (web login, credit card, bank account, ...). At first use
    /// it creates every public, concrete DataEntryConnectionTypeDescriptor subclass of the core
    /// that has a parameterless constructor. A data entry holds one or more of these types
    /// (DataEntryConnection.ConnectionTypes); their clipboard actions are offered on the entry.
    /// Kernel.DataEntryConnectionTypeService forwards here for the descriptors.
    /// </summary>
    public static class DataEntryConnectionTypeManager
    {
        private static readonly object SyncRoot = new object();

        private static DataEntryConnectionTypeDescriptor[] descriptors;

        /// <summary>
        /// The registered data entry type descriptors, ordered by class name.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                EnsureLoaded();
                return (DataEntryConnectionTypeDescriptor[])descriptors.Clone();
            }
        }

        /// <summary>
        /// Lets every descriptor build again the texts it keeps, after the language of the user
        /// interface changed.
        /// </summary>
        public static void CultureChanged()
        {
            foreach (var descriptor in Descriptors)
            {
                descriptor.CultureChanged();
            }
        }

        /// <summary>
        /// The descriptor of the data entry type and sub-type; a sub-type no descriptor stands for
        /// falls back to the descriptor of the type. Null when the type has none.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor Find(DataEntryConnectionType dataEntryConnectionType, string subConnectionType = null)
        {
            EnsureLoaded();
            return descriptors.FirstOrDefault(d => d.IsOfType(dataEntryConnectionType, subConnectionType))
                ?? descriptors.FirstOrDefault(d => d.ConnectionType == dataEntryConnectionType);
        }

        /// <summary>
        /// The descriptors of the kinds of data the entry holds, each once, in the entry's order;
        /// kinds without a descriptor are left out.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor[] FindAll(Connection connection)
        {
            var result = new List<DataEntryConnectionTypeDescriptor>();
            if (connection?.DataEntry?.ConnectionTypes == null)
            {
                return result.ToArray();
            }

            foreach (var info in connection.DataEntry.ConnectionTypes)
            {
                var descriptor = info == null ? null : Find(info.DataEntryConnectionType, info.SubConnectionType);
                if (descriptor != null && !result.Contains(descriptor))
                {
                    result.Add(descriptor);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// The descriptors listed under the category, ordered by name.
        /// </summary>
        public static DataEntryConnectionTypeDescriptor[] GetDescriptors(DataEntryCategory category)
        {
            return Descriptors.Where(d => d.Category == category).OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>
        /// The clipboard actions of the entry's data entry types that apply to it now (e.g. "copy
        /// the card number" only when the entry has a card number), in the order of its types.
        /// </summary>
        public static ConnectionCustomAction[] GetEnabledClipboardCustomAction(Connection connection)
        {
            if (connection == null)
            {
                return new ConnectionCustomAction[0];
            }

            return FindAll(connection)
                .SelectMany(d => d.ClipboardCustomActions)
                .Where(action => action.IsEnabled(connection))
                .ToArray();
        }

        private static void EnsureLoaded()
        {
            if (descriptors != null)
            {
                return;
            }

            lock (SyncRoot)
            {
                if (descriptors != null)
                {
                    return;
                }

                descriptors = TypeDiscovery.CreateInstances<DataEntryConnectionTypeDescriptor>();
            }
        }
    }
}
