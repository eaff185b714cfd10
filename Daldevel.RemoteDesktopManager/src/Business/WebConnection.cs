using System;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The section of a web entry: the credentials the page signs in with, whether the address is
    /// always opened over HTTPS, and the other addresses that stand for the same site. The address
    /// itself is Connection.WebBrowserUrl.
    /// </summary>
    [Serializable]
    public class WebConnection
    {
        /// <summary>
        /// More fields of the page that the autofill fills, each with its text.
        /// </summary>
        public WebCustomAutoFillHtmlItem[] CustomControlItems { get; set; } = new WebCustomAutoFillHtmlItem[0];

        public string Domain { get; set; }

        /// <summary>
        /// The id of the page's domain field that the autofill fills.
        /// </summary>
        public string DomainControlId { get; set; }

        public EquivalentUrlItem[] EquivalentUrlItems { get; set; } = new EquivalentUrlItem[0];

        /// <summary>
        /// A host written to the entry becomes an https:// address, and an http:// address is
        /// changed to https://.
        /// </summary>
        public bool ForceHttps { get; set; }

        /// <summary>
        /// The id of the page's form that the autofill fills.
        /// </summary>
        public string FormId { get; set; }

        /// <summary>
        /// The kind of one-time code the site asks for, when the entry keeps its own key.
        /// </summary>
        public OTPCodeSize OTPCodeSize { get; set; } = OTPCodeSize.Six;

        /// <summary>
        /// The id of the page's one-time code field that the autofill fills.
        /// </summary>
        public string OTPControlId { get; set; }

        /// <summary>
        /// The OTP credential entry whose codes the site signs in with; it wins over OTPKey.
        /// </summary>
        public string OTPCredentialId { get; set; }

        public OTPHashAlgorithm OTPHashAlgorithm { get; set; }

        /// <summary>
        /// The base 32 secret key the entry computes the site's one-time codes from.
        /// </summary>
        public string OTPKey { get; set; }

        /// <summary>
        /// Seconds each one-time code is valid.
        /// </summary>
        public int OTPTimeStep { get; set; } = 30;

        public string Password { get; set; }

        /// <summary>
        /// The id of the page's password field that the autofill fills; "[Password]" lets the
        /// autofill find the field itself (automatic autofill).
        /// </summary>
        public string PasswordControlId { get; set; }

        /// <summary>
        /// The id of the page's button that the autofill clicks to sign in.
        /// </summary>
        public string SubmitControlId { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// The id of the page's user name field that the autofill fills; "[UserName]" lets the
        /// autofill find the field itself (automatic autofill).
        /// </summary>
        public string UserNameControlId { get; set; }

        public WebConnection Clone()
        {
            var clone = (WebConnection)this.MemberwiseClone();
            clone.CustomControlItems = this.CustomControlItems?.Select(item => item?.Clone()).ToArray();
            clone.EquivalentUrlItems = this.EquivalentUrlItems?.Select(item => item?.Clone()).ToArray();
            return clone;
        }
    }
}
