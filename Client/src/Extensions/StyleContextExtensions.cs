using Gtk;

namespace Client.Extensions
{
    public static class StyleContextExtensions
    {
        /// <summary>
        /// Removes every style class the widget has, so that the classes it gets next are the
        /// only ones.
        /// </summary>
        public static void ClearClasses(this StyleContext context)
        {
            foreach (var name in context.ListClasses())
            {
                context.RemoveClass(name);
            }
        }
    }
}
