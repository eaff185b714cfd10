using System;

namespace Daldevel.RemoteDesktopManager.Business.Options
{
    /// <summary>
    /// A session tool set up in the options (Option.SessionTools), found by its ID
    /// (Option.FindSessionTool).
    /// </summary>
    [Serializable]
    public class OptionSessionTool
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
