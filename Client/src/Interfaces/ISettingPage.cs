namespace Client.Interfaces
{
    /// <summary>
    /// A page of a settings window. The window asks each page in turn to save what it shows; a
    /// page refuses (telling the user why, or keeping a choice it lacks) by returning false, and
    /// the window then stays open.
    /// </summary>
    public interface ISettingPage
    {
        bool Save();
    }
}
