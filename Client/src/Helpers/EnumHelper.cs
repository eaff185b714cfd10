using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Helpers
{
    /// <summary>
    /// Enumerations shown to the user: their values with a readable name each, and combo boxes
    /// filled with them (column 0 the name, column 1 the value).
    /// </summary>
    public static class EnumHelper
    {
        private const int COLUMN_TEXT = 0;

        private const int COLUMN_VALUE = 1;

        /// <summary>
        /// Calls the action with each value of the enumeration and its readable name, in the order
        /// the values are declared; a value with several names comes once.
        /// </summary>
        public static void EachLocalizedValue<T>(Action<T, string> action) where T : struct, Enum
        {
            foreach (var value in GetValues<T>())
            {
                action(value, GetLocalizedName(value));
            }
        }

        /// <summary>
        /// Calls the action with each of the given values and its readable name, in the order
        /// given: the values a choice offers when it offers only some of the enumeration.
        /// </summary>
        public static void EachLocalizedValue<T>(Action<T, string> action, params T[] values) where T : struct, Enum
        {
            foreach (var value in values == null || values.Length == 0 ? GetValues<T>() : values.Distinct().ToArray())
            {
                action(value, GetLocalizedName(value));
            }
        }

        /// <summary>
        /// The readable name of the value: the UIResources text named "Type_Name" (for any of the
        /// names the value has), else its first name with its words apart ("SessionEntry" gives
        /// "Session Entry").
        /// </summary>
        public static string GetLocalizedName(Enum value)
        {
            var type = value.GetType();
            var names = GetNames(type, value);
            foreach (var name in names)
            {
                var text = UIResources.ResourceManager.GetString(type.Name + "_" + name, UIResources.Culture);
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
            }

            return names.Length == 0 ? value.ToString() : SplitWords(names[0]);
        }

        /// <summary>
        /// The distinct values of the enumeration, in the order they are declared.
        /// </summary>
        public static T[] GetValues<T>() where T : struct, Enum
        {
            return typeof(T).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .OrderBy(field => field.MetadataToken)
                .Select(field => (T)field.GetValue(null))
                .Distinct()
                .ToArray();
        }

        /// <summary>
        /// Fills the combo with the values of the enumeration but the excluded ones (none when
        /// null), and makes active the first value the predicate picks, else the first value.
        /// The combo keeps its list store when it has one (two columns: text and an integer or
        /// object value); else it gets one, with a text cell.
        /// </summary>
        public static void PopulateLocalized<T>(this ComboBox comboBox, Func<T, bool> isSelected, params T[] excludedValues) where T : struct, Enum
        {
            var store = comboBox.Model as ListStore;
            if (store == null || store.NColumns < 2)
            {
                store = new ListStore(typeof(string), typeof(int));
                comboBox.Model = store;
            }

            store.Clear();
            if (comboBox.Cells.Length == 0)
            {
                var cell = new CellRendererText();
                comboBox.PackStart(cell, true);
                comboBox.AddAttribute(cell, "text", COLUMN_TEXT);
            }

            var excluded = new HashSet<T>(excludedValues ?? new T[0]);
            var valueType = store.GetColumnType(COLUMN_VALUE);
            TreeIter? active = null;
            TreeIter? first = null;
            foreach (var value in GetValues<T>().Where(v => !excluded.Contains(v)))
            {
                object stored = valueType == GLib.GType.Int ? (object)Convert.ToInt32(value) : value;
                var iter = store.AppendValues(GetLocalizedName(value), stored);
                first = first ?? iter;
                if (active == null && isSelected != null && isSelected(value))
                {
                    active = iter;
                }
            }

            var selected = active ?? first;
            if (selected.HasValue)
            {
                comboBox.SetActiveIter(selected.Value);
            }
        }

        /// <summary>
        /// Fills a combo of monitors (see the generic form); the value type comes from the
        /// predicate's parameter.
        /// </summary>
        public static void PopulateLocalized(ComboBox comboBox, Func<DisplayMonitor, bool> isSelected)
        {
            PopulateLocalized<DisplayMonitor>(comboBox, isSelected);
        }

        private static string[] GetNames(Type type, Enum value)
        {
            return type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .OrderBy(field => field.MetadataToken)
                .Where(field => Equals(field.GetValue(null), value))
                .Select(field => field.Name)
                .ToArray();
        }

        private static string SplitWords(string name)
        {
            var text = new System.Text.StringBuilder(name.Length + 4);
            for (var i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
                {
                    text.Append(' ');
                }

                text.Append(name[i]);
            }

            return text.ToString();
        }
    }
}
