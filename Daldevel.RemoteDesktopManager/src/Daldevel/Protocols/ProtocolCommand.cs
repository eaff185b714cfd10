using System;

namespace Daldevel.Protocols
{
    /// <summary>
    /// A completed command of a transfer client: its ID (never zero), what it did and, for a
    /// listing, the items listed.
    /// </summary>
    public class ProtocolCommand
    {
        private readonly ProtocolItemInfo[] items;

        public ProtocolCommand(IntPtr id, ResultType type, ProtocolItemInfo[] items = null)
        {
            this.Id = id;
            this.DaldevelProtocolsCommandType = type;
            this.items = items ?? new ProtocolItemInfo[0];
        }

        public ResultType DaldevelProtocolsCommandType { get; }

        public IntPtr Id { get; }

        public ProtocolItemInfo[] GetList()
        {
            return this.items;
        }
    }
}
