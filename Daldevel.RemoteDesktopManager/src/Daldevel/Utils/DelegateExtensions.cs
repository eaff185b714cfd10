using System;

namespace Daldevel.Utils
{
    /// <summary>
    /// Naming delegates for logs and profiles.
    /// </summary>
    public static class DelegateExtensions
    {
        /// <summary>
        /// The name of the method a delegate calls, with its class; for a lambda, the method
        /// that holds it (the compiler names a lambda after its method: "&lt;Method&gt;b__0").
        /// </summary>
        public static string ExtractDelegateMethodName(this Delegate action)
        {
            if (action?.Method == null)
            {
                return string.Empty;
            }

            var name = action.Method.Name;
            var start = name.IndexOf('<');
            var end = name.IndexOf('>');
            if (start >= 0 && end > start)
            {
                name = name.Substring(start + 1, end - start - 1);
            }

            var type = action.Method.DeclaringType;
            while (type?.DeclaringType != null && type.Name.StartsWith("<", StringComparison.Ordinal))
            {
                type = type.DeclaringType;
            }

            return type == null ? name : $"{type.Name}.{name}";
        }
    }
}
