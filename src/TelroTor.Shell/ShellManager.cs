/*
 * Keeps process-wide registries of server public keys and loaded licenses, both keyed by a context
 * name. The static constructor registers a key for each ShellPublicKeyAttribute on the loaded
 * assemblies. SetLicense and SetLicenseExplicit then load a license through LicenseVerifier, which
 * reads that context's key, and store it under "context.licenseName". The query methods read only
 * this stored set, so a license must be set before any check can succeed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace TelroTor.Shell
{

    public static class ShellManager
    {
        static ShellManager()
        {
            _namedLicenses = new ConcurrentDictionary<string, ShellLicense>();
            LicenseVerifier = new ShellVerifier();

            // retrieve all attributes in the current application tagged with the "ShellPublicKeyAttribute"
            // attribute type and set the application public key accordingly.
            ServerPublicKey = new ConcurrentDictionary<string, string>();
            // Only assemblies already loaded when ShellManager is first used get scanned.
            // Attributes on assemblies loaded later are not picked up.
            var attributes = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(x => x.GetCustomAttributes(typeof(ShellPublicKeyAttribute), false))
                .Select(x => (ShellPublicKeyAttribute)x)
                .ToList();

            // ServerPublicKey must exist before this loop, because Initialize writes to it. Two
            // attributes naming the same context make Initialize throw, and that surfaces as a
            // TypeInitializationException the first time ShellManager is used.
            foreach (var keyAttrib in attributes)
                Initialize(keyAttrib.PublicKey, keyAttrib.CallingContextName);
        }

        /// <summary>
        /// Maps each context name to the server public key XML, which the attribute has already
        /// decoded from Base64. ShellVerifier looks keys up here by context.
        /// </summary>
        internal static ConcurrentDictionary<string, string> ServerPublicKey { get; set; }

        /// <summary>
        /// Every load and every TryParse call goes through this verifier. It defaults to
        /// ShellVerifier and can be reassigned inside the assembly.
        /// </summary>
        internal static ILicenseVerifier LicenseVerifier { get; set; }
        /// <summary>
        /// Registers a context's key once. A second call with the same name throws
        /// PublicKeyAlreadyInitializedException instead of replacing the stored key.
        /// </summary>
        public static void Initialize(string serverPublicKey, string callingContextName)
        {
            if (!ServerPublicKey.TryGetValue(callingContextName, out var _))
            {
                ServerPublicKey.TryAdd(callingContextName, serverPublicKey);
            }
            else
            {
                throw new PublicKeyAlreadyInitializedException(callingContextName);
            }
        }

        /// <summary>
        /// Keys take the form "{contextName}.{licenseName}". For example, context "App" and name
        /// "Main" give "App.Main".
        /// </summary>
        private static readonly ConcurrentDictionary<string, ShellLicense> _namedLicenses;

        /// <summary>
        /// Stores the loaded license under its composite key. A null result from a suppressed error
        /// or missing markers stores nothing. TryAdd keeps any existing entry, so a second call
        /// with the same names leaves the first license in place.
        /// </summary>
        public static void SetLicense<T>(string licenseName, string licenseFileName, string contextName, 
            bool suppressExceptionIfInvalidLicense = false) where T : ShellLicense
        {
            var loadedLicense = LicenseVerifier.LoadLicenseFromFile<T>(licenseFileName, contextName, suppressExceptionIfInvalidLicense);
            if (loadedLicense != null)
                _namedLicenses.TryAdd($"{contextName}.{licenseName}", loadedLicense);
        }

        /// <summary>
        /// Works like SetLicense but takes the license text directly instead of a file name.
        /// </summary>
        public static void SetLicenseExplicit<T>(string licenseName, string licenseText, string contextName, 
            bool suppressExceptionIfInvalidLicense = false) where T : ShellLicense
        {
            var license = LicenseVerifier.LoadLicenseFromString<T>(licenseText, contextName, suppressExceptionIfInvalidLicense);
            if (license != null)
                _namedLicenses.TryAdd($"{contextName}.{licenseName}", license);
        }

        /// <summary>
        /// Returns null when no license is stored under the composite key. Expiry is not checked
        /// here.
        /// </summary>
        public static ShellLicense GetLicense(string licenseName, string contextName)
        {
            _namedLicenses.TryGetValue($"{contextName}.{licenseName}", out var license);
            return license;
        }

        /// <summary>
        /// True only when the stored license exists, has not expired and lists restrictionValue
        /// under restrictionType. For example, Restrictions {"Module": ["Reports"]} passes for
        /// ("Module", "Reports") but fails for ("Module", "Export") and for ("Seat", "Reports").
        /// </summary>
        public static bool IsLicenseValid(string licenseName, string contextName, string restrictionType, 
            string restrictionValue)
        {
            if (!_namedLicenses.TryGetValue($"{contextName}.{licenseName}", out var sLicense))
                return false;
            

            if (sLicense.HasExpired)
                return false;

            if (!sLicense.Restrictions.TryGetValue(restrictionType, out var restrictiondValues))
            {
                return false;
            }

            return restrictiondValues.Contains(restrictionValue);
        }

        /// <summary>
        /// Checks only that the license exists and has not expired; Restrictions are ignored.
        /// </summary>
        public static bool IsLicenseValid(string licenseName, string contextName)
        {
            if (!_namedLicenses.TryGetValue($"{contextName}.{licenseName}", out var sLicense))
                return false;
            
            return !sLicense.HasExpired;
        }

        public static bool IsAnyLicenseValid(string contextName, string restrictionType, 
            string restrictionValue, out ShellLicense shellLicense)
        {
            shellLicense = null;
            // Snapshots every stored entry whose key contains the context name followed by a dot.
            // The first unexpired entry whose list holds the value wins, in the dictionary's
            // enumeration order.
            var matchingLicenses = _namedLicenses.Where(x => x.Key.Contains($"{contextName}.")).ToList();
            foreach (var namedLicense in matchingLicenses)
            {
                var license = namedLicense.Value;
                if (license.HasExpired)
                    continue;

                if (!license.Restrictions.TryGetValue(restrictionType, out var restrictiondValues))
                {
                    continue;
                }

                if (restrictiondValues.Contains(restrictionValue))
                {
                    shellLicense = license;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Entry i of restrictionTypes pairs with entry i of restrictionValues, and a license
        /// matches only if it meets every pair. For example, types ["Module","Edition"] with values
        /// ["Reports","Pro"] require both. Arrays of different lengths return false at once. Empty
        /// arrays leave failed false, so the first unexpired license in the context matches.
        /// </summary>
        public static bool IsAnyLicenseValid(string contextName, string[] restrictionTypes, string[] restrictionValues, out ShellLicense shellLicense)
        {
            shellLicense = null;
            if (restrictionTypes.Length != restrictionValues.Length)
                return false;

            var matchingLicenses = _namedLicenses.Where(x => x.Key.Contains($"{contextName}.")).ToList();
            foreach (var namedLicense in matchingLicenses)
            {
                var license = namedLicense.Value;
                if (license.HasExpired)
                    continue;

                bool failed = false;
                for (int i = 0; i < restrictionTypes.Length; i++)
                {
                    var type = restrictionTypes[i];
                    var value = restrictionValues[i];

                    if (license.Restrictions.ContainsKey(type))
                    {
                        var values = license.Restrictions[type];
                        // This is true when the value is absent from the list, and also when the
                        // list is empty.
                        if (values.All(x => x != value))
                        {
                            failed = true;
                            break;
                        }
                    }
                    else
                    {
                        failed = true;
                        break;
                    }
                }

                if (!failed)
                {
                    shellLicense = license;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calls LoadLicenseFromString without suppression and turns any thrown error into false.
        /// Text with fewer than three marker blocks makes the verifier return null without
        /// throwing, so a true result can come with a null license.
        /// </summary>
        public static bool TryParse(string licenseText, string contextName, out ShellLicense license)
        {
            try
            {
                license = ShellManager.LicenseVerifier.LoadLicenseFromString<ShellLicense>(licenseText, contextName);
                return true;
            }
            catch (Exception)
            {
                license = null;
                return false;
            }
        }
    }
}
