namespace Client.Enums
{
    /// <summary>
    /// An action that a dashboard offers as a button.
    /// </summary>
    public enum DashboardActionType
    {
        ADD_ENTRY,
        ADD_SESSION,
        ADD_FOLDER,
        ADD_DATA_ENTRY,
        ADD_CREDENTIALS,
        OPEN_SESSION,
        CLOSE_SESSION,
        EDIT_SESSION,
        COPY_USERNAME_PASSWORD,
        COPY_USERNAME,
        COPY_PASSWORD,
        COPY_DOMAIN,
        ADMIN_SYSTEM_SETTINGS
    }
}
