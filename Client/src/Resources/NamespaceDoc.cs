namespace Client.Resources
{
    // The client's own resources; the strings and images it shows come from the core's
    // Daldevel.RemoteDesktopManager.Properties. Files name this namespace in their usings.
}
