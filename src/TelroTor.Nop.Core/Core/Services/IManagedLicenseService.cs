/*
 * Saves and removes licences, and finds them by id, all together, or by their exact text.
 */
using System.Collections.Generic;
using TelroTor.Nop.Core.Domain;

namespace TelroTor.Nop.Core.Services
{
    public interface IManagedLicenseService
    {
        void Insert(ManagedLicense entity);

        void Delete(ManagedLicense entity);

        ManagedLicense GetById(int id);

        IEnumerable<ManagedLicense> GetManagedLicenses();

        ManagedLicense GetSavedLicense(string licenseText);
    }
}
