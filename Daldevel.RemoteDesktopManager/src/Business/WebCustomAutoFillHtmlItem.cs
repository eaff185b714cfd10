using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One more field of a web page that the auto-fill of a web entry fills: the field's HTML ID
    /// (or name) and the text typed in it.
    /// </summary>
    [Serializable]
    public class WebCustomAutoFillHtmlItem
    {
        public string ControlID { get; set; }

        public string Value { get; set; }

        public WebCustomAutoFillHtmlItem Clone()
        {
            return (WebCustomAutoFillHtmlItem)this.MemberwiseClone();
        }
    }
}
