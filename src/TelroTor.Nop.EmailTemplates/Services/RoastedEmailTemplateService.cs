using DotEntity;
using Nop.Core.Caching;
using Nop.Core.Domain.Stores;
using Nop.Services.Stores;
using TelroTor.Nop.Core.Services;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using System.Collections.Generic;
using System.Linq;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Services
{
    /// <summary>
    /// --Service Layer of "Email Templates"
    ///     --Plural table
    /// </summary>
    public class RoastedEmailTemplateService : BaseEntityService<RoastedEmailTemplate>, IRoastedEmailTemplateService
    {
        #region cache
        private const string Prefix = "ROASTED-EMAIL-TEMPLATES";
        private const string AllEmailTemplateCacheKey = "ROASTED-EMAIL-TEMPLATES-ALL-{0}";
        private const string FallbackEmailTemplateCacheKey = "ROASTED-EMAIL-TEMPLATES-FALLBACK-{0}";
        #endregion
        private readonly IStaticCacheManager _cacheManager;
        private readonly IStoreService _storeService;

        public RoastedEmailTemplateService(IStaticCacheManager cacheManager,
            IStoreService storeService)
        {
            _cacheManager = cacheManager;
            _storeService = storeService;
        }

        #region plugin features
        /// <summary>
        /// Saves Email Template to DB
        /// </summary>
        /// <param name="template">Entity goes here</param>
        public void SaveEmailTemplate(RoastedEmailTemplate template)
        {
            // An Id of 0 marks an entity not yet stored, so it is inserted; any other Id updates
            // the existing row.
            if (template.Id == 0)
            {
                // insert
                Insert(template);
            }
            else
            {
                // update
                Update(template);
            }
            // clear cache
            ClearCache();
        }

        /// <summary>
        /// Get Email Template by ID
        /// </summary>
        /// <param name="id">Template ID</param>
        /// <returns>Template if exists or Null if not</returns>
        public RoastedEmailTemplate GetEmailTemplate(int id)
        {
            // select
            return GetById(id);
        }

        /// <summary>
        /// Deletes Email Template
        /// </summary>
        /// <param name="template">Template itself</param>
        public void DeleteEmailTemplate(RoastedEmailTemplate template)
        {
            // A null template skips the delete, but the cache is still cleared.
            if (template != null)
            {
                // delete
                Delete(template);
            }
            // clear cache
            ClearCache();
        }
        /// <summary>
        /// Clears cache
        /// </summary>
        private void ClearCache()
        {
            // clear cache for email template by store
            IList<Store> stores = _storeService.GetAllStoresAsync().Result;
            // Every store's entries are removed because a saved or deleted template may belong to
            // any store, and a store can change a template's Store value between saves.
            foreach (var store in stores)
            {
                // RemoveAsync is not awaited, so the removals may still be running when this
                // method returns.
                _cacheManager.RemoveAsync(new CacheKey(string.Format(AllEmailTemplateCacheKey, store.Id), new string[] { }));
                _cacheManager.RemoveAsync(new CacheKey(string.Format(FallbackEmailTemplateCacheKey, store.Id), new string[] { }));
            }

            // Store 0 holds the unfiltered results from the "ignore store" calls, so it is cleared
            // as well; it is not one of the listed stores.
            _cacheManager.RemoveAsync(new CacheKey(string.Format(AllEmailTemplateCacheKey, 0), new string[] { }));
            _cacheManager.RemoveAsync(new CacheKey(string.Format(FallbackEmailTemplateCacheKey, 0), new string[] { }));
        }
        /// <summary>
        /// Get All Email Templates using specified store
        /// </summary>
        /// <param name="store">Specific store or empty if ignoring store</param>
        /// <returns>List of templates</returns>
        public IList<RoastedEmailTemplate> GetAllEmailTemplates(int store = 0)
        {
            // Each store id has its own cache entry; 0 caches the list across all stores.
            string key = string.Format(AllEmailTemplateCacheKey, store);
            return _cacheManager.Get(new CacheKey(key, new string[] { }), () =>
            {

                // Select all Templates
                var query = EntitySet<RoastedEmailTemplate>.Just();
                // check store
                if (store != 0)
                {
                    // With store 0 no filter is applied, so templates of every store are returned.
                    query = query.Where(x => x.Store == store);
                }

                // Page 1 with int.MaxValue rows reads every matching template in a single page.
                var result = query.Select(1, int.MaxValue);
                return result.ToList();
            });
        }
        /// <summary>
        /// Get fallback email template
        /// </summary>
        /// <param name="store">Store id, or empty if ignoring store</param>
        /// <returns>Template if exists or null if not</returns>
        public RoastedEmailTemplate GetFallbackEmailTemplate(int store = 0)
        {
            // As with the full list, 0 caches a fallback chosen from all stores.
            string key = string.Format(FallbackEmailTemplateCacheKey, store);
            return _cacheManager.Get(new CacheKey(key, new string[] { }), () =>
            {
                // query
                var query = EntitySet<RoastedEmailTemplate>.Where(x => x.UseAsFallbackTemplate);
                // check store
                if (store != 0)
                {
                    query = query.Where(x => x.Store == store);
                }
                // SelectSingle picks one row when more than one template is marked as fallback for
                // the same scope; nothing here stops several being marked.
                return query.SelectSingle();
            });
        }
        #endregion
    }
}
