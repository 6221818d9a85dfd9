/*
 * Read helpers for a license's CustomValues map. GetCustomValues returns the whole list for a key
 * and GetCustomValue returns its first entry. Both return null when the map, the key or the list
 * entry is absent.
 */
using TelroTor.Shell;
using System.Collections.Generic;
using System.Linq;

namespace TelroTor.Shell.Extensions
{
    public static class ShellLicenseExtensions
    {
        public static List<string> GetCustomValues(this ShellLicense license, string key)
        {
            if (license.CustomValues == null)
                return null;

            license.CustomValues.TryGetValue(key, out List<string> values);
            return values;
        }

        public static string GetCustomValue(this ShellLicense license, string key)
        {
            var values = license.GetCustomValues(key);
            return values?.FirstOrDefault();
        }
    }
}
