using System;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// A variable that the user defines in the options (Option.VariablesArray): its token, e.g.
    /// $MY_SERVER$, and its value, which is kept encrypted in the options file.
    /// </summary>
    [Serializable]
    public class OptionVariable
    {
        private const string Key = "{6F1A8C3E-52B4-4D0B-9E7A-0C4F2B8D3A61}";

        /// <summary>
        /// The text replaced, dollar signs included.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The value as it is kept in the options file: encrypted, empty when there is none.
        /// </summary>
        public string SafeValue { get; set; }

        /// <summary>
        /// The value that replaces the variable.
        /// </summary>
        [XmlIgnore]
        public string Value
        {
            get { return EncryptionManager.DecryptBasic(this.SafeValue, Key); }
            set { this.SafeValue = string.IsNullOrEmpty(value) ? string.Empty : EncryptionManager.EncryptBasic(value, Key); }
        }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
