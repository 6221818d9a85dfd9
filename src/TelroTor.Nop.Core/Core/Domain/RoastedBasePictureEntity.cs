/*
 * Base for entities that link a picture id to an entity with a display order.
 */
namespace TelroTor.Nop.Core.Domain
{
    public abstract class RoastedBasePictureEntity : RoastedBaseEntity
    {
        public int PictureId { get; set; }
        public int EntityId { get; set; }
        public int DisplayOrder { get; set; }
    }
}
