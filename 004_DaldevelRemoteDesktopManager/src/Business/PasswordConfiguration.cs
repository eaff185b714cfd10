using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// A named password template of the data source settings; templates are found by name.
    /// </summary>
    [Serializable]
    public class PasswordConfiguration
    {
        public PasswordConfiguration()
        {
            this.ID = Guid.NewGuid().ToString();
        }

        public string ID { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
