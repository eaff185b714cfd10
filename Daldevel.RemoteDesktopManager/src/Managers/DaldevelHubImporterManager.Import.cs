using System;
using System.Collections.Generic;
using Daldevel.Hub.Interoperability.Entities;
using Daldevel.Hub.Interoperability.Entities.Entries;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static partial class DaldevelHubImporterManager
    {
        /// <summary>
        /// The vaults of the hub of the last Connect; null after telling the user when the hub
        /// refuses.
        /// </summary>
        public static HubVault[] GetVaults()
        {
            return GetVaults(hubInstance);
        }

        /// <summary>
        /// Adds the credential and data entries among the connections to the vault of the hub of
        /// the last Connect: a hub entry for each kind of data of a data entry (the second and
        /// later with a new ID), with the entries' folders as tags when addFolderAsTag. Returns
        /// the entries that the hub did not take, and those of other kinds (folders aside), which
        /// are not sent.
        /// </summary>
        public static List<Connection> ImportConnections(Guid vaultID, Connection[] connections, bool addFolderAsTag)
        {
            var failed = new List<Connection>();
            foreach (var connection in connections)
            {
                if (connection.ConnectionType == ConnectionType.Credential && !FinalizeHubEntrySetupAndImportToHub(connection, new CredentialEntry(), vaultID, connections, addFolderAsTag))
                {
                    failed.Add(connection);
                }
                else if (connection.ConnectionType == ConnectionType.DataEntry)
                {
                    for (int i = 0; i < connection.DataEntry.ConnectionTypes.Count; i++)
                    {
                        HubEntry hubEntry = null;
                        if (!FillDataEntryHub(vaultID, addFolderAsTag, connection.DataEntry.ConnectionTypes[i], connection, failed, ref hubEntry)
                            && !FinalizeHubEntrySetupAndImportToHub(connection, hubEntry, vaultID, connections, addFolderAsTag, i > 0))
                        {
                            failed.Add(connection);
                        }
                    }
                }
                else if (connection.ConnectionType != ConnectionType.Credential && connection.ConnectionType != ConnectionType.Group && connection.ConnectionType != ConnectionType.Container)
                {
                    failed.Add(connection);
                }
            }

            return failed;
        }
    }
}
