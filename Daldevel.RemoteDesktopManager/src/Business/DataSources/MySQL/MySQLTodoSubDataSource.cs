/*
 * Adds nothing to DatabaseTodoSubDataSource beyond a constructor calling the base.
 */
namespace Daldevel.RemoteDesktopManager.Business.DataSources.MySQL
{
    public class MySQLTodoSubDataSource : DatabaseTodoSubDataSource
    {
        public MySQLTodoSubDataSource()
            : base()
        { }
    }
}
