using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace DataModels.Interface
{
    // Mark an adapter class with [CrmAdapter("Curve Dental")] and it's auto-discovered.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class CrmAdapterAttribute : Attribute
    {
        public string CrmName { get; }
        public CrmAdapterAttribute(string crmName)
        {
            if (string.IsNullOrWhiteSpace(crmName))
                throw new ArgumentException("CrmName cannot be empty.", nameof(crmName));
            CrmName = crmName;
        }
    }

    // Mark an X-ray adapter class with [XrayAdapter("MiPacs", "8.2037")].
    // Lookup is keyed by name and version; an adapter registered without a
    // version acts as the fallback for its X-ray product.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class XrayAdapterAttribute : Attribute
    {
        public string XrayName { get; }
        public string Version { get; }
        public XrayAdapterAttribute(string xrayName, string version = null)
        {
            if (string.IsNullOrWhiteSpace(xrayName))
                throw new ArgumentException("XrayName cannot be empty.", nameof(xrayName));
            XrayName = xrayName;
            Version = version;
        }
    }
}
