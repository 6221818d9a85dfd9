/*
 * Abstract base that gives plugin entities an integer Id marked as the key.
 */
using Nop.Core;
using System.ComponentModel.DataAnnotations;

namespace TelroTor.Nop.Core.Domain
{
    public abstract class RoastedBaseEntity : BaseEntity
    {
        [Key]
        public int Id { get; set; }
    }
}
