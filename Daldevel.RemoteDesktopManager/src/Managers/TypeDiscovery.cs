using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Finds the program's own implementations of a kind (entry type descriptors, data sources,
    /// ...), so that a new class joins its registry without being listed anywhere.
    /// </summary>
    public static class TypeDiscovery
    {
        /// <summary>
        /// The public classes of the base type's assembly that derive from it and can be made
        /// without arguments.
        /// </summary>
        public static IEnumerable<Type> GetCreatableTypes(Type baseType)
        {
            IEnumerable<Type> types;
            try
            {
                types = baseType.Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(t => t != null);
            }

            return types.Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && baseType.IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null);
        }

        /// <summary>
        /// One instance of each creatable class of the kind, ordered by class name; a class whose
        /// constructor fails is logged and left out.
        /// </summary>
        public static T[] CreateInstances<T>()
        {
            var instances = new List<T>();
            foreach (var type in GetCreatableTypes(typeof(T)).OrderBy(t => t.Name, StringComparer.Ordinal))
            {
                try
                {
                    instances.Add((T)Activator.CreateInstance(type));
                }
                catch (TargetInvocationException exception)
                {
                    LogManager.LogError(exception.InnerException ?? exception);
                }
            }

            return instances.ToArray();
        }
    }
}
