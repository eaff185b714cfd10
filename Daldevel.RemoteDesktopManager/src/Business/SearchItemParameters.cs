using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// An advanced search: its criteria, all required, and whether sub-entries are searched;
    /// saved under a name in the options.
    /// </summary>
    public class SearchItemParameters
    {
        public List<SearchItemData> Data { get; set; } = new List<SearchItemData>();

        public string Description { get; set; }

        public string Name { get; set; }

        public SearchItemSubConnectionMode SubConnectionMode { get; set; }
    }
}
