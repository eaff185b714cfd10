using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Gtk;

namespace Client.Views.Connections
{
    /// <summary>
    /// Makes the type-specific settings page of an entry: the view of the client marked with
    /// EditorForTypeDescriptorAttribute for the class of the entry's type descriptor, else for the
    /// nearest base class of it that has one.
    /// </summary>
    public class SettingsViewFactory
    {
        private readonly Lazy<Dictionary<Type, Type>> views;

        public SettingsViewFactory(Assembly assembly)
        {
            this.views = new Lazy<Dictionary<Type, Type>>(() => FindViews(assembly));
        }

        /// <summary>
        /// The page for the entry, or null when its type has none.
        /// </summary>
        public Widget Create(IConnectionTypeDescriptor descriptor, Connection connection)
        {
            var viewType = this.FindViewType(descriptor?.GetType());
            if (viewType == null)
            {
                return null;
            }

            try
            {
                return (Widget)Activator.CreateInstance(viewType, connection);
            }
            catch (TargetInvocationException e)
            {
                LogManager.LogError(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>
        /// The class of the view that edits entries of the descriptor's class, or null.
        /// </summary>
        public Type FindViewType(Type descriptorType)
        {
            for (var type = descriptorType; type != null && type != typeof(object); type = type.BaseType)
            {
                if (this.views.Value.TryGetValue(type, out var viewType))
                {
                    return viewType;
                }
            }

            return null;
        }

        private static Dictionary<Type, Type> FindViews(Assembly assembly)
        {
            var views = new Dictionary<Type, Type>();
            foreach (var type in assembly.GetTypes().Where(t => typeof(Widget).IsAssignableFrom(t) && !t.IsAbstract))
            {
                foreach (var attribute in type.GetCustomAttributes<EditorForTypeDescriptorAttribute>())
                {
                    if (attribute.DescriptorType != null && !views.ContainsKey(attribute.DescriptorType))
                    {
                        views.Add(attribute.DescriptorType, type);
                    }
                }
            }

            return views;
        }
    }
}
