namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// How an entry is being opened, handed on to what opens before it (its VPN).
    /// </summary>
    public class OpenConnectionParameter
    {
        public OpenConnectionParameter()
        {
        }

        public OpenConnectionParameter(OpenConnectionMode mode)
        {
            this.Mode = mode;
        }

        /// <summary>
        /// The mode the entry is opened in (e.g. ForceExternal opens it in a window of its own).
        /// </summary>
        public OpenConnectionMode Mode { get; set; } = OpenConnectionMode.Default;
    }
}
