// Stand-in for nopCommerce (stubs/Nop): the Nop.Core types that TelroTor calls, in plain in-memory form. Not nopCommerce itself.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Services.Customers;
using Nop.Services.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IStoreContext
    {
        Store GetCurrentStore();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
    }

    /// <summary>
    /// The store whose host values hold the request's host, else the first store.
    /// </summary>
    public class StoreContext : IStoreContext
    {
        private readonly IStoreService _storeService;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public StoreContext(IStoreService storeService, IHttpContextAccessor httpContextAccessor)
        {
            this._storeService = storeService;
            this._httpContextAccessor = httpContextAccessor;
        }

        public Store GetCurrentStore()
        {
            var stores = this._storeService.GetAllStoresAsync().Result;
            var host = this._httpContextAccessor.HttpContext?.Request.Host.Value ?? "";
            foreach (var store in stores)
            {
                if (this._storeService.ContainsHostValue(store, host))
                {
                    return store;
                }
            }

            return stores.Count > 0 ? stores[0] : null;
        }
    }

    /// <summary>
    /// No sign-in here: the current customer is the host's first customer, its admin.
    /// </summary>
    public class WorkContext : IWorkContext
    {
        private readonly ICustomerService _customerService;

        public WorkContext(ICustomerService customerService)
        {
            this._customerService = customerService;
        }

        public async Task<Customer> GetCurrentCustomerAsync()
        {
            var customers = await this._customerService.GetAllCustomersAsync();
            return customers.Count > 0 ? customers[0] : null;
        }
    }

    public interface IPagedList<T> : IList<T>
    {
        int TotalCount { get; }
    }

    public class PagedList<T> : List<T>, IPagedList<T>
    {
        public PagedList(IList<T> source, int pageIndex, int pageSize)
        {
            this.TotalCount = source.Count;
            var skip = (long)pageIndex * pageSize;
            for (var i = skip; i < source.Count && i - skip < pageSize; i++)
            {
                this.Add(source[(int)i]);
            }
        }

        public int TotalCount { get; }
    }
}

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key, params string[] prefixes)
        {
            // The prefixes are dropped in this stub, unlike nopCommerce, whose CacheKey keeps them
            // so that entries can be removed by prefix.
            this.Key = key;
        }

        public string Key { get; }
    }

    public interface IStaticCacheManager
    {
        T Get<T>(CacheKey key, Func<T> acquire);

        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
    }

    public class MemoryCacheManager : IStaticCacheManager
    {
        private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        public T Get<T>(CacheKey key, Func<T> acquire)
        {
            // Entries stay until they are removed and never expire here, while nopCommerce's
            // memory cache gives each entry a cache time.
            return (T)this._items.GetOrAdd(key.Key, _ => acquire());
        }

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            // The parameters are ignored in this stub, while nopCommerce formats them into the key
            // before removing it.
            this._items.TryRemove(cacheKey.Key, out _);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity)
        {
            this.Entity = entity;
        }

        public T Entity { get; }
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>
    /// Hands the event to every registered consumer of its type, but for those of plugins that are not
    /// installed.
    /// </summary>
    public class EventPublisher : IEventPublisher
    {
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            var plugins = await Infrastructure.EngineContext.Current.Resolve<Services.Plugins.IPluginService>().GetPluginDescriptorsAsync<Services.Plugins.IPlugin>(Services.Plugins.LoadPluginsMode.All);
            foreach (var consumer in Infrastructure.EngineContext.Current.ResolveAll<Services.Events.IConsumer<TEvent>>())
            {
                if (!plugins.Any(x => x.ReferencedAssembly == consumer.GetType().Assembly && !x.Installed))
                {
                    // An exception from a consumer leaves PublishAsync at once and skips the
                    // remaining consumers, unlike nopCommerce, which logs it and goes on to the
                    // next consumer.
                    await consumer.HandleEventAsync(@event);
                }
            }
        }
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopStartup
    {
        void ConfigureServices(IServiceCollection services, IConfiguration configuration);

        void Configure(IApplicationBuilder application);

        int Order { get; }
    }

    public interface IStartupTask
    {
        Task ExecuteAsync();

        int Order { get; }
    }

    public interface INopFileProvider
    {
        string MapPath(string path);
    }

    /// <summary>
    /// "~/" is the host's content root.
    /// </summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(IWebHostEnvironment environment)
        {
            this._root = environment.ContentRootPath;
        }

        public string MapPath(string path)
        {
            return Path.Combine(this._root, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }
    }

    public class NopEngine
    {
        public IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Inside a request the request's services, else the root provider.
        /// </summary>
        private IServiceProvider GetServiceProvider()
        {
            var accessor = this.ServiceProvider.GetService<IHttpContextAccessor>();
            return accessor?.HttpContext?.RequestServices ?? this.ServiceProvider;
        }

        public T Resolve<T>() where T : class
        {
            return this.GetServiceProvider().GetService<T>();
        }

        public IEnumerable<T> ResolveAll<T>()
        {
            return this.GetServiceProvider().GetServices<T>();
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; } = new NopEngine();
    }
}
