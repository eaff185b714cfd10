namespace Client.Widgets
{
    /// <summary>
    /// A column of a list window: its widget name, its header and the table column it shows.
    /// </summary>
    public class ColumnBinding
    {
        public string Name { get; set; }

        public string HeaderText { get; set; }

        public string DataPropertyName { get; set; }
    }
}
