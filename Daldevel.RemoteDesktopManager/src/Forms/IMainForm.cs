namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>
    /// The main window as the core sees it.
    /// </summary>
    public interface IMainForm : IForm
    {
        /// <summary>
        /// The text of the navigation filter.
        /// </summary>
        string FilterText { get; }

        ITreeConnectionSource TreeSource { get; }

        void RefreshRepositories();

        void RefreshView(bool checkOnline);

        void SetControlStates();
    }
}
