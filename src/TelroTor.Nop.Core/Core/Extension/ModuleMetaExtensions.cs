using System.Diagnostics;

namespace TelroTor.Nop.Core.Extension
{
    public static class ModuleMetaExtensions
    {
        /// <summary>
        /// Gets the product version from the associated descriptor's reference assembly
        /// </summary>
        public static string GetProductVersion(this IModuleMeta moduleMeta)
        {
            // Reads the version resource of the assembly file on disk at the assembly's Location.
            return FileVersionInfo.GetVersionInfo(moduleMeta.AssociatedDescriptor.ReferencedAssembly.Location).ProductVersion;
        }

        /// <summary>
        /// Gets the file version from the associated descriptor's reference assembly
        /// </summary>
        public static string GetFileVersion(this IModuleMeta moduleMeta)
        {
            // Same source as GetProductVersion, but returns the file version field.
            return FileVersionInfo.GetVersionInfo(moduleMeta.AssociatedDescriptor.ReferencedAssembly.Location).FileVersion;
        }
    }
}
