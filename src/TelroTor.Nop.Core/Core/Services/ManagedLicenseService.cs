using System.Collections.Generic;
using System.Linq;
using DotEntity;
using TelroTor.Nop.Core.Domain;

namespace TelroTor.Nop.Core.Services
{
    public class ManagedLicenseService : BaseEntityService<ManagedLicense>, IManagedLicenseService
    {
        public IEnumerable<ManagedLicense> GetManagedLicenses()
        {
            return EntitySet<ManagedLicense>.Select();
        }

        /// <summary>
        /// Compared here rather than in SQL, whose collation would ignore case.
        /// </summary>
        public ManagedLicense GetSavedLicense(string licenseText)
        {
            return this.GetManagedLicenses().FirstOrDefault(x => x.License == licenseText);
        }
    }
}
