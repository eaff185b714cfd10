namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract partial class DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Kept for existing entries, not offered for new ones.
        /// </summary>
        public bool IsDeprecated { get; protected set; }

        /// <summary>
        /// Listed among the general-purpose data entry types.
        /// </summary>
        public bool IsGeneral { get; protected set; }
    }
}
