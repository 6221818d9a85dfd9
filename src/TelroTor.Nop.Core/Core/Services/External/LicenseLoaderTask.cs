using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;
using TelroTor.Nop.Core.Constants;
using TelroTor.Shell;

namespace TelroTor.Nop.Core.Services.External
{
    /// <summary>
    /// Loads every stored licence into ShellManager when the host starts. A licence that is refused
    /// is skipped; each loaded one is kept under a new name in LicenseGuids.
    /// </summary>
    public class LicenseLoaderTask : IStartupTask
    {
        public static List<string> LicenseGuids { get; } = new List<string>();

        public Task ExecuteAsync()
        {
            foreach (var license in EngineContext.Current.Resolve<IManagedLicenseService>().GetManagedLicenses())
            {
                var name = Guid.NewGuid().ToString();
                ShellManager.SetLicenseExplicit<ShellLicense>(name, license.License, CoreConstants.PublicKeyContextName, true);
                if (ShellManager.GetLicense(name, CoreConstants.PublicKeyContextName) != null)
                {
                    LicenseGuids.Add(name);
                }
            }

            return Task.CompletedTask;
        }

        public int Order => 0;
    }
}
