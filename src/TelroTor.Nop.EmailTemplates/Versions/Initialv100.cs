/*
 * Defines the first database version. Upgrade creates the RoastedEmailTemplate table inside the
 * given transaction, Downgrade drops it, and VersionKey names this version.
 */
using DotEntity;
using DotEntity.Versioning;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Versions;

public class Initialv100:IDatabaseVersion
{
    public void Upgrade(IDotEntityTransaction transaction)
    {
        DotEntity.DotEntity.Database.CreateTable<RoastedEmailTemplate>(transaction);
    }

    public void Downgrade(IDotEntityTransaction transaction)
    {
        DotEntity.DotEntity.Database.DropTable<RoastedEmailTemplate>(transaction);
    }

    public string VersionKey => "Initialv100";
}
