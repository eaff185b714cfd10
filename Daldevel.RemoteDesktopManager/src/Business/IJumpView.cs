/*
 * Defines a jump view and its client: the view jumps to connections, logs off, and sends jump
 * messages, while IJumpClient pushes string data over a named virtual channel.
 */
using System;
using System.Security;

using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
	public interface IJumpClient
	{
		void SendOnVirtualChannel(string channelName, string data);
	}

	public interface IJumpView
	{
		bool IsAgentLogOffAvailable { get; }
		IJumpClient JumpClient { get; }

		void Jump(Connection connection);
		void LogOff();
		void LogOffMacro();
		void SendMessage(JumpMessage message);
		void SendMessage(Connection connection);
		void SendMessage(string channelName, Guid jumpID, JumpMessageType messageType);
	}
}
