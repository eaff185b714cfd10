using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The ways of opening an entry's VPN and what each needs.
    /// </summary>
    public static partial class VPNService
    {
        private static readonly Dictionary<string, VPNTypeDescriptor> descriptors = new Dictionary<string, VPNTypeDescriptor>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The descriptor of the VPN application and its variant (the same one each time); null
        /// for a value that names no VPN application.
        /// </summary>
        public static VPNTypeDescriptor Find(VPNApplication application, string applicationSubType)
        {
            if (!Enum.IsDefined(typeof(VPNApplication), application))
            {
                return null;
            }

            var key = application + "|" + (applicationSubType ?? string.Empty);
            lock (descriptors)
            {
                if (!descriptors.TryGetValue(key, out var descriptor))
                {
                    descriptor = new VPNTypeDescriptor(application, applicationSubType);
                    descriptors.Add(key, descriptor);
                }

                return descriptor;
            }
        }
    }
}
