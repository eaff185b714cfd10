using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A variable that a data source defines for all its users (DataSourceSettings
    /// .DataSourceVariables): its token, e.g. $SITE$, and its value.
    /// </summary>
    [Serializable]
    public class DataSourceVariable
    {
        /// <summary>
        /// The text replaced, dollar signs included.
        /// </summary>
        public string Name { get; set; }

        public string Value { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
