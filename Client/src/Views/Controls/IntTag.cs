namespace Client.Views.Controls
{
    /// <summary>
    /// Tag of a tree row that stands for a fixed node, such as the root.
    /// </summary>
    public class IntTag
    {
        public IntTag(int value)
        {
            this.Value = value;
        }

        public int Value { get; }
    }
}
