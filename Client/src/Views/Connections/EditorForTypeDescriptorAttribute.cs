using System;

namespace Client.Views.Connections
{
    /// <summary>
    /// Marks a settings view as the page that edits the entries of one type: the settings windows
    /// show it for an entry whose type descriptor is of that class (see SettingsViewFactory). The
    /// view has a public constructor taking the entry.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class EditorForTypeDescriptorAttribute : Attribute
    {
        public EditorForTypeDescriptorAttribute(Type descriptorType)
        {
            this.DescriptorType = descriptorType;
        }

        /// <summary>
        /// The class of the type descriptor whose entries the view edits.
        /// </summary>
        public Type DescriptorType { get; }
    }
}
