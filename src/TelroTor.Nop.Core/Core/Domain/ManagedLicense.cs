/*
 * Entity that stores one uploaded license file's text under an integer id.
 */
namespace TelroTor.Nop.Core.Domain
{
    public class ManagedLicense : RoastedBaseEntity
    {
        public string License { get; set; }
    }
}
