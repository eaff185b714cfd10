namespace Daldevel.RemoteDesktopManager.Business.DataSources
{
    /// <summary>
    /// The to-do items of a SQLite file.
    /// </summary>
    public class SQLiteTodoSubDataSource : DatabaseTodoSubDataSource
    {
    }
}
