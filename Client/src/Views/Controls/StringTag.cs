namespace Client.Views.Controls
{
    /// <summary>
    /// Tag of a tree row that stands for a folder (its full path) or a message.
    /// </summary>
    public class StringTag
    {
        public StringTag(string value)
        {
            this.Value = value;
        }

        public string Value { get; }
    }
}
