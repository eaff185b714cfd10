using System;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.BaseClasses
{
    /// <summary>
    /// An entity that a database keeps as XML beside its columns.
    /// </summary>
    [Serializable]
    public abstract class BaseEntity
    {
        public string ToXml()
        {
            return SerializationManager.SaveObjectToString(this);
        }
    }
}
