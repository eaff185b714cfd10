/*
 * Describes the cryptocurrency cold-storage data entry, which is marked as general. It registers
 * one clipboard action that copies the public address and is enabled only when the entry holds
 * this type and subtype and the address is not empty. It overrides no exports, so the base
 * defaults apply.
 */
using System;
using Daldevel.RemoteDesktopManager.Managers;
using UIResources = Daldevel.RemoteDesktopManager.Properties.UIResources;

namespace Daldevel.RemoteDesktopManager.Business
{
	// Inside the namespace: the namespace Daldevel.Resources would otherwise hide this alias.
	using Resources = Daldevel.RemoteDesktopManager.Properties.BusinessResources;

	public class DataEntryCryptoColdStorageConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
	{
		public DataEntryCryptoColdStorageConnectionTypeDescriptor() : base(Resources.DataEntryConnectionType_Cryptocurrency, DataEntryConnectionType.CryptoColdStorage, SvgNames.Bitcoin)
		{
			this.ClipboardCustomActionList.Add(new ConnectionCustomAction(UIResources.lblPublicAddress, SvgNames.Bitcoin, this.OnClipboardPublicAddressExecute, this.OnClipboardPublicAddressIsEnabled));
			this.IsGeneral = true;
		}

		private Boolean OnClipboardPublicAddressExecute(Object sender, Connection connection)
		{
			// Goes through the shared helper, which copies only when the sender is a
			// ConnectionCustomAction and then records the copy and shows a notification.
			return CopyToClipboardCustomData(sender, connection, connection.DataEntry.CryptocurrencyStorage.PublicAddress);
		}

		private Boolean OnClipboardPublicAddressIsEnabled(Object sender, Connection connection)
		{
			if (connection.DataEntry.Find(this.ConnectionType, this.SubType) == null)
				return false;

			return !String.IsNullOrEmpty(connection.DataEntry.CryptocurrencyStorage.PublicAddress);
		}
	}
}
