using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    /// <summary>
    /// The settings of one vault, kept as XML in the vault's row.
    /// </summary>
    [Serializable]
    public class RepositorySettings
    {
        public static RepositorySettings FromXML(string xml)
        {
            return string.IsNullOrEmpty(xml) ? null : SerializationManager.LoadObjectFromString<RepositorySettings>(xml, false);
        }

        public string ToXML()
        {
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
