namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// One step of a database's upgrade: the script that takes it to Version.
    /// </summary>
    public class DatabaseUpgradeAction
    {
        public DatabaseUpgradeAction(int version, string description, string script, bool isBreakingChange = false)
        {
            this.Version = version;
            this.Description = description;
            this.Script = script;
            this.IsBreakingChange = isBreakingChange;
        }

        public string Description { get; }

        /// <summary>
        /// Whether the step changes the database in a way older program versions can't read;
        /// the user is asked first.
        /// </summary>
        public bool IsBreakingChange { get; }

        public string Script { get; }

        public int Version { get; }

        public override string ToString()
        {
            return $"{this.Version}: {this.Description}";
        }
    }
}
