using DotEntity;
using DotEntity.Versioning;
using TelroTor.Nop.Core.Domain;

namespace TelroTor.Nop.Core.Versions
{
    /// <summary>
    /// Creates the licence table on upgrade and drops it, with its licences, on downgrade.
    /// </summary>
    public class Initialv100 : IDatabaseVersion
    {
        public void Upgrade(IDotEntityTransaction transaction)
        {
            DotEntity.DotEntity.Database.CreateTable<ManagedLicense>(transaction);
        }

        public void Downgrade(IDotEntityTransaction transaction)
        {
            DotEntity.DotEntity.Database.DropTable<ManagedLicense>(transaction);
        }

        public string VersionKey => "Initialv100";
    }
}
