/*
 * Maps PMS names and X-ray product keys, compared without regard to case, to adapter types found
 * by scanning assemblies for CrmAdapter and XrayAdapter attributes. A Register method must run
 * before CreateCrm or CreateXray, or every lookup throws. To create an adapter, it invokes the
 * adapter's public constructor that takes the saved configuration by ref, then copies any
 * configuration that constructor assigned back to the caller.
 */
using DataModels.CRMModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DataModels.Interface
{
    public static class AdapterRegistry
    {

        /// <summary>
        /// Set after any finished scan, even one that found nothing; volatile lets IsLoaded be read
        /// without taking the lock.
        /// </summary>
        private static volatile bool _isLoaded;
        public static bool IsLoaded => _isLoaded;


        // Maps ("CRMName"          e.g. "Curve Dental")            → CRM adapter Type.
        private static readonly Dictionary<string, Type> _crmAdapters =
            new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        // Maps ("XrayName|Version" e.g. "Mipacs|7.9037")          → X-ray adapter Type.
        // Version is optional — register once with version=null to act as the
        // version-agnostic fallback, or once per specific version.
        private static readonly Dictionary<string, Type> _xrayAdapters =
            new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Guards both dictionaries and every read of them.
        /// </summary>
        private static readonly object _lock = new object();

        public static void RegisterFromAssembly(Assembly asm)
        {
            if (asm == null) throw new ArgumentNullException(nameof(asm));

            lock (_lock)
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException rtle)
                {
                    // Some types failed to load (dependency missing, etc.)
                    // Still pick up the ones that did load.
                    types = rtle.Types.Where(t => t != null).ToArray();
                }

                foreach (var t in types)
                {
                    if (t == null || t.IsAbstract || !t.IsClass) continue;

                    var crmAttr = t.GetCustomAttribute<CrmAdapterAttribute>();
                    // A type that has the attribute but does not derive from
                    // BaseIntegrationInterface is skipped without error.
                    if (crmAttr != null && typeof(BaseIntegrationInterface).IsAssignableFrom(t))
                    {
                        // Assignment overwrites, so if two types claim one name, the last one
                        // scanned wins.
                        _crmAdapters[crmAttr.CrmName] = t;
                    }

                    var xrayAttr = t.GetCustomAttribute<XrayAdapterAttribute>();
                    if (xrayAttr != null && typeof(BaseXrayIntegrationInterface).IsAssignableFrom(t))
                    {
                        // For example, ("MiPacs", "8.2037") gives "MiPacs|8.2037", while a null
                        // version gives the name-only fallback "MiPacs".
                        var key = BuildXrayKey(xrayAttr.XrayName, xrayAttr.Version);
                        _xrayAdapters[key] = t;
                    }
                }

                _isLoaded = true;
            }
        }

        public static void RegisterFromCurrentAppDomain()
        {
            // GetAssemblies lists only assemblies already loaded, so an assembly loaded later
            // needs its own RegisterFromAssembly call.
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try { RegisterFromAssembly(asm); } catch { /* skip malformed assemblies */ }
            }
        }

        // ==================== lookup + instantiation helpers ====================

        public static BaseIntegrationInterface CreateCrm(string crmName, ref SavedConfigurationModel cfg)
        {
            Type t;
            // A null name becomes an empty key, which never matches because CrmAdapterAttribute
            // rejects blank names; only this lookup holds the lock.
            lock (_lock) if (!_crmAdapters.TryGetValue(crmName ?? string.Empty, out t))
                throw new InvalidOperationException(
                    $"No PMS adapter registered for CRMName='{crmName}'. " +
                    $"Registered: [{string.Join(", ", _crmAdapters.Keys)}]");

            // The runtime type of cfg selects the constructor, so cfg must not be null.
            var ctor = t.GetConstructor(new[] { cfg.GetType().MakeByRefType() });
            if (ctor == null)
                throw new InvalidOperationException(
                    $"Adapter '{t.FullName}' is missing the expected '(ref SavedConfigurationModel)' constructor.");

            // Invoke writes the ref argument's final value back into args, so reading args[0]
            // passes a replaced configuration on to the caller.
            var args = new object[] { cfg };
            var instance = (BaseIntegrationInterface)ctor.Invoke(args);
            cfg = (SavedConfigurationModel)args[0];
            return instance;
        }

        public static BaseXrayIntegrationInterface CreateXray(string xrayName, string version, 
            ref SavedConfigurationModelXray cfg)
        {
            // Tries the exact name|version key first, then the name-only fallback; a request for
            // "9.0" when only "MiPacs" is registered gets that fallback.
            var key = BuildXrayKey(xrayName, version);
            Type t;
            lock (_lock) if (!_xrayAdapters.TryGetValue(key, out t) &&
                !_xrayAdapters.TryGetValue(BuildXrayKey(xrayName, null), out t))
            {
                throw new InvalidOperationException(
                    $"No X-ray adapter registered for '{xrayName}' version '{version}'. " +
                    $"Registered: [{string.Join(", ", _xrayAdapters.Keys)}]");
            }

            var ctor = t.GetConstructor(new[] { cfg.GetType().MakeByRefType() });
            if (ctor == null)
                throw new InvalidOperationException(
                    $"X-ray adapter '{t.FullName}' is missing the expected '(ref SavedConfigurationModelXray)' constructor.");
            
            var args = new object[] { cfg };
            var instance = (BaseXrayIntegrationInterface)ctor.Invoke(args);
            cfg = (SavedConfigurationModelXray)args[0];
            return instance;

        }

        /// <summary>
        /// Returns a copy taken under the lock, so later registrations do not change what the
        /// caller enumerates.
        /// </summary>
        public static IReadOnlyCollection<string> RegisteredCrmNames
        {
            get { lock (_lock) return _crmAdapters.Keys.ToList(); }
        }

        public static IReadOnlyCollection<string> RegisteredXrayKeys
        {
            get { lock (_lock) return _xrayAdapters.Keys.ToList(); }
        }

        private static string BuildXrayKey(string name, string version)
        {
            // ("MiPacs", null) gives "MiPacs"; (null, "7.9") gives "|7.9"; (null, null) gives an
            // empty string.
            return string.IsNullOrEmpty(version)
                ? (name ?? string.Empty)
                : $"{name}|{version}";
        }
    }
}
