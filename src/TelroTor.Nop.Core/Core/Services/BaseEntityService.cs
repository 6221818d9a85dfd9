using DotEntity;
using TelroTor.Nop.Core.Domain;

namespace TelroTor.Nop.Core.Services
{
    /// <summary>
    /// Insert, update, delete and find by id for one entity table.
    /// </summary>
    public abstract class BaseEntityService<T> where T : RoastedBaseEntity, new()
    {
        public void Insert(T entity)
        {
            EntitySet<T>.Insert(entity);
        }

        public void Update(T entity)
        {
            EntitySet<T>.Update(entity);
        }

        public void Delete(T entity)
        {
            EntitySet<T>.Delete(entity);
        }

        public T GetById(int id)
        {
            return EntitySet<T>.Where(x => x.Id == id).SelectSingle();
        }
    }
}
