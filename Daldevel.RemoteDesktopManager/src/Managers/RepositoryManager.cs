namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// The vault (repository) of the current data source that is shown.
    /// </summary>
    public static partial class RepositoryManager
    {
        /// <summary>
        /// Whether the current vault is locked; data sources without vaults never are.
        /// </summary>
        public static bool IsLocked { get; set; }

        /// <summary>
        /// The ID of the vault shown; empty while the data source shows no vault of its own.
        /// </summary>
        public static string RepositoryID { get; set; } = string.Empty;

        /// <summary>
        /// The name of the vault shown; empty while the data source shows no vault of its own.
        /// </summary>
        public static string RepositoryName { get; set; } = string.Empty;

        /// <summary>
        /// The vault of the entries shared by all vaults (templates).
        /// </summary>
        public static readonly System.Guid GlobalRepositoryID = new System.Guid("00000000-0000-0000-0000-000000000001");

        /// <summary>
        /// The vaults of the current data source that the user may open, as last read.
        /// </summary>
        public static Business.Entities.RepositoryEntity[] Repositories { get; set; } = new Business.Entities.RepositoryEntity[0];

        /// <summary>
        /// The name of the vault of that ID among Repositories; empty when it is not known.
        /// </summary>
        public static string GetRepositoryName(System.Guid repositoryID)
        {
            return System.Array.Find(Repositories ?? new Business.Entities.RepositoryEntity[0], r => r.ID == repositoryID)?.Name ?? string.Empty;
        }

        /// <summary>
        /// Shows the vault of that ID (its name as last read).
        /// </summary>
        public static void ChangeRepository(System.Guid repositoryID)
        {
            RepositoryID = repositoryID.ToString();
            RepositoryName = System.Array.Find(Repositories ?? new Business.Entities.RepositoryEntity[0], r => r.ID == repositoryID)?.Name ?? string.Empty;
        }

        /// <summary>
        /// Whether the vault of that ID (empty for the default one) is the one shown of the data
        /// source of that ID.
        /// </summary>
        public static bool IsCurrentRepository(System.Guid dataSourceID, string repositoryID)
        {
            if (Kernel.DataSourceService.DataSource == null || Kernel.DataSourceService.DataSource.ID != dataSourceID)
            {
                return false;
            }

            var current = string.IsNullOrEmpty(RepositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID : Daldevel.Utils.StringUtils.ToGuid(RepositoryID);
            var other = string.IsNullOrEmpty(repositoryID) ? ConnectionDefinitionManager.DefaultRepositoryID : Daldevel.Utils.StringUtils.ToGuid(repositoryID);
            return current == other;
        }
    }
}
