using Gtk;

namespace Client.Helpers
{
    /// <summary>
    /// The selected children of a flow box (FlowBox.SelectedChildren) read as a list: how many
    /// there are.
    /// </summary>
    public static class FlowBoxHelper
    {
        extension(FlowBoxChild[] children)
        {
            /// <summary>
            /// The number of children; 0 for none.
            /// </summary>
            public int Count => children?.Length ?? 0;
        }
    }
}
