/*
 * Contract ShellManager uses to turn a license file or license text into a typed ShellLicense for
 * a named context.
 */
namespace TelroTor.Shell
{
    public interface ILicenseVerifier
    {
        T LoadLicenseFromFile<T>(string fileName, string contextName, bool suppressException = false)
            where T : ShellLicense;

        T LoadLicenseFromString<T>(string licenseString, string contextName, bool suppressException = false)
            where T : ShellLicense;
    }
}
