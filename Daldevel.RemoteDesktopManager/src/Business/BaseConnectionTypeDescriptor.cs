using System;
using Daldevel.Drawing;
using Daldevel.Images;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Base of every type descriptor: entry types (ConnectionTypeDescriptor), data entry types
    /// and credential types. It holds the shown name, the value of the type enum, the sub-type
    /// and the icon.
    /// </summary>
    public abstract class BaseConnectionTypeDescriptor
    {
        private static readonly string[] DescriptorSuffixes = { "ConnectionConnectorDescriptor", "ConnectorDescriptor", "ConnectionTypeDescriptor", "TypeDescriptor", "Descriptor" };

        /// <summary>
        /// Types with no protocol or host settings of their own (data entries) pass null for
        /// protocol and defaultHost.
        /// </summary>
        protected BaseConnectionTypeDescriptor(string name, object typeValue, string protocol, string defaultHost, string svgName)
        {
            this.Name = name;
            this.TypeValue = typeValue;
            this.Protocol = protocol;
            this.DefaultHost = defaultHost;
            this.SvgName = svgName;
        }

        /// <summary>
        /// The host a new entry of this type starts with; null when there is none.
        /// </summary>
        public string DefaultHost { get; protected set; }

        /// <summary>
        /// The type's icon at 32 pixels, from SvgName.
        /// </summary>
        public Image DefaultLargeImage => ImageStore.Get((this.SvgName ?? this.GetType().Name) + "Large");

        /// <summary>
        /// The type's icon at 16 pixels, from SvgName.
        /// </summary>
        public Image DefaultSmallImage => ImageStore.Get((this.SvgName ?? this.GetType().Name) + "Small");

        public virtual ImagePaletteType ImagePaletteType => ImagePaletteType.UseGivenPalette;

        /// <summary>
        /// Words a search for a type matches besides its name.
        /// </summary>
        public virtual string[] Keywords => new string[0];

        /// <summary>
        /// The shown name, in the language of the user interface.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The class name without its descriptor suffix, e.g. "RDP" for RDPConnectionTypeDescriptor.
        /// </summary>
        public virtual string NameID => GetNameStem(this.GetType());

        /// <summary>
        /// The scheme of the type's links (e.g. "rdp"); null when it has none.
        /// </summary>
        public string Protocol { get; protected set; }

        /// <summary>
        /// The sub-type this descriptor stands for; null when the type has no sub-types.
        /// </summary>
        public string SubType { get; protected set; }

        public string SvgName { get; protected set; }

        /// <summary>
        /// The type value followed by the sub-type, e.g. "RDPConfigured".
        /// </summary>
        public virtual string TypeID => Convert.ToString(this.TypeValue) + this.SubType;

        /// <summary>
        /// The value of the type enum this descriptor stands for.
        /// </summary>
        public object TypeValue { get; protected set; }

        /// <summary>
        /// A type name without the descriptor suffixes ("ConnectionConnectorDescriptor",
        /// "ConnectorDescriptor", "ConnectionTypeDescriptor", "TypeDescriptor", "Descriptor"); a
        /// type descriptor and its connector descriptor share it.
        /// </summary>
        public static string GetNameStem(Type type)
        {
            var name = type.Name;
            foreach (var suffix in DescriptorSuffixes)
            {
                if (name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal))
                {
                    return name.Substring(0, name.Length - suffix.Length);
                }
            }

            return name;
        }

        /// <summary>
        /// Called when the language of the user interface changes, so texts kept by the
        /// descriptor can be built again.
        /// </summary>
        public virtual void CultureChanged()
        {
        }

        public virtual Image GetLargeImage(string connectionSubType)
        {
            return this.DefaultLargeImage;
        }

        public virtual Image GetSmallImage(string connectionSubType)
        {
            return this.DefaultSmallImage;
        }

        /// <summary>
        /// Whether the descriptor stands for this type value and sub-type; the sub-types are
        /// compared without case, and null matches empty.
        /// </summary>
        public virtual bool IsOfType(object connectionType, string connectionSubType)
        {
            return Equals(this.TypeValue, connectionType)
                && string.Equals(this.SubType ?? string.Empty, connectionSubType ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// The type name shown for the entry; the descriptor's name unless a type shows more.
        /// </summary>
        public virtual string TypeName(Connection connection)
        {
            return this.Name;
        }
    }
}
