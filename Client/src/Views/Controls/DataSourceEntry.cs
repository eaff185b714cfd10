using Daldevel.RemoteDesktopManager.Business.DataSources;
using Gtk;

namespace Client.Views.Controls
{
    /// <summary>
    /// A kind of data source in the add window's list: its large image over its type name.
    /// </summary>
    public class DataSourceEntry : FlowBoxChild
    {
        public DataSourceEntry(BaseConnectionDataSource dataSource)
        {
            this.DataSource = dataSource;

            var content = new Box(Orientation.Vertical, 4) { Margin = 8 };
            var pixbuf = dataSource.ImageLarge?.ToPixbuf();
            if (pixbuf != null)
            {
                content.PackStart(new Image(pixbuf), false, false, 0);
            }

            content.PackStart(new Label(dataSource.TypeName), false, false, 0);
            this.TooltipText = dataSource.TypeName;
            this.Add(content);
            this.ShowAll();
        }

        public BaseConnectionDataSource DataSource { get; }
    }
}
