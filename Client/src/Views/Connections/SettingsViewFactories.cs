namespace Client.Views.Connections
{
    /// <summary>
    /// The factories of the settings windows' pages.
    /// </summary>
    public static class SettingsViewFactories
    {
        /// <summary>
        /// The type-specific page of an entry, from the views of the client.
        /// </summary>
        public static SettingsViewFactory SettingsView { get; } = new SettingsViewFactory(typeof(SettingsViewFactories).Assembly);
    }
}
