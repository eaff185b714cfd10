using System;
using Gtk;

namespace Client.Views.Preferences
{
    /// <summary>
    /// A page of the preferences window: a layout with a title. The page shows the options when
    /// it is made and writes them back into OptionManager.Options when it saves (ISettingPage);
    /// the window writes the options file once every page has saved.
    /// </summary>
    public class BasePreferencesView : Box
    {
        /// <summary>
        /// A page over the top-level box of its layout.
        /// </summary>
        protected BasePreferencesView(IntPtr raw) : base(raw)
        {
        }

        /// <summary>
        /// A page built in code, its parts stacked from the top.
        /// </summary>
        protected BasePreferencesView() : base(Orientation.Vertical, 0)
        {
        }

        /// <summary>
        /// The name the page is listed under and the window shows as its title.
        /// </summary>
        public string Title { get; protected set; }

        /// <summary>
        /// The value of the active row of a combo filled from an enumeration (column 1, an enum
        /// value or its number); current when no row is active.
        /// </summary>
        protected static T GetActiveValue<T>(ComboBox comboBox, T current) where T : struct, Enum
        {
            if (!comboBox.GetActiveIter(out var iter) || !(comboBox.Model is ListStore store))
            {
                return current;
            }

            var value = store.GetValue(iter, 1);
            return value == null ? current : (T)Enum.ToObject(typeof(T), value);
        }

        /// <summary>
        /// Drops what the page shows without saving it. A page writes nothing before it saves, so
        /// there is nothing to undo unless a page holds more.
        /// </summary>
        public virtual void Cancel()
        {
        }
    }
}
