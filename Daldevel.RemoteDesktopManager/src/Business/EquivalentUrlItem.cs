using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Another address at which the same web site answers, so the browser extension offers the
    /// entry there too.
    /// </summary>
    [Serializable]
    public class EquivalentUrlItem
    {
        public string Url { get; set; }

        public EquivalentUrlItem Clone()
        {
            return (EquivalentUrlItem)this.MemberwiseClone();
        }
    }
}
