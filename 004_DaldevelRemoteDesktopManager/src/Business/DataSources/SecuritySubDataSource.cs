using Daldevel.RemoteDesktopManager.Business.Entities;

namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The part of a data source that keeps its users and their rights. The base keeps none:
    /// data sources with users of their own give their own.
    /// </summary>
    public class SecuritySubDataSource
    {
        /// <summary>
        /// Whether this data source has users of its own; the base has none.
        /// </summary>
        public virtual bool IsSupported => false;

        /// <summary>
        /// The signed-in user of the data source; null in a data source without users.
        /// </summary>
        public virtual UserEntity GetUser()
        {
            return null;
        }
    }
}
