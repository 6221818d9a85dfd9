// Stand-in for nopCommerce (stubs/Nop): the Nop.Services interfaces that TelroTor calls, with plain in-memory
// services behind them. Not nopCommerce itself.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services.Common;

namespace Nop.Services
{
    /// <summary>
    /// Serves every interface that TelroTor only names as a constructor parameter.
    /// </summary>
    public class UnusedService : Affiliates.IAffiliateService, Blogs.IBlogService, Catalog.IProductService,
        Catalog.IPriceFormatter, Common.IAddressService, Common.IAddressAttributeFormatter,
        Customers.ICustomerAttributeFormatter, Directory.ICountryService, Directory.ICurrencyService,
        Directory.IStateProvinceService, Html.IHtmlFormatter, Localization.ILanguageService, News.INewsService,
        Orders.IOrderService, Orders.IGiftCardService, Orders.IRewardPointService, Payments.IPaymentPluginManager,
        Payments.IPaymentService, Seo.IUrlRecordService, Shipping.IShipmentService, Vendors.IVendorAttributeFormatter
    {
    }

    /// <summary>
    /// Values are kept as strings and converted on read, as settings are.
    /// </summary>
    internal static class ValueConverter
    {
        /// <summary>
        /// The ToText/FromText pair is shared by both stores below.
        /// </summary>
        public static string ToText<T>(T value)
        {
            return TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value);
        }

        public static T FromText<T>(string text)
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
        }
    }
}

namespace Nop.Services.Affiliates { public interface IAffiliateService { } }
namespace Nop.Services.Blogs { public interface IBlogService { } }
namespace Nop.Services.Catalog { public interface IProductService { } public interface IPriceFormatter { } }
namespace Nop.Services.Directory { public interface ICountryService { } public interface ICurrencyService { } public interface IStateProvinceService { } }
namespace Nop.Services.Html { public interface IHtmlFormatter { } }
namespace Nop.Services.News { public interface INewsService { } }
namespace Nop.Services.Orders { public interface IOrderService { } public interface IGiftCardService { } public interface IRewardPointService { } }
namespace Nop.Services.Payments { public interface IPaymentPluginManager { } public interface IPaymentService { } }
namespace Nop.Services.Seo { public interface IUrlRecordService { } }
namespace Nop.Services.Shipping { public interface IShipmentService { } }
namespace Nop.Services.Vendors { public interface IVendorAttributeFormatter { } }

namespace Nop.Services.Common
{
    public interface IAddressService { }

    public interface IAddressAttributeFormatter { }

    public interface IGenericAttributeService
    {
        Task<T> GetAttributeAsync<T>(BaseEntity entity, string key, int storeId = 0, T defaultValue = default);

        Task SaveAttributeAsync<T>(BaseEntity entity, string key, T value, int storeId = 0);
    }

    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly ConcurrentDictionary<string, string> _attributes = new ConcurrentDictionary<string, string>();

        private static string GetKey(BaseEntity entity, string key, int storeId)
        {
            return $"{entity.GetType().Name}.{entity.Id}.{key}.{storeId}".ToLowerInvariant();
        }

        public Task<T> GetAttributeAsync<T>(BaseEntity entity, string key, int storeId = 0, T defaultValue = default)
        {
            return Task.FromResult(this._attributes.TryGetValue(GetKey(entity, key, storeId), out var value) ? ValueConverter.FromText<T>(value) : defaultValue);
        }

        public Task SaveAttributeAsync<T>(BaseEntity entity, string key, T value, int storeId = 0)
        {
            this._attributes[GetKey(entity, key, storeId)] = ValueConverter.ToText(value);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);

        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);

        Task<Setting> GetSettingAsync(string key, int storeId = 0, bool loadSharedValueIfNotFound = false);

        Task DeleteSettingAsync(Setting setting);
    }

    public class SettingService : ISettingService
    {
        private readonly List<Setting> _settings = new List<Setting>();

        public Task<Setting> GetSettingAsync(string key, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            lock (this._settings)
            {
                var setting = this._settings.FirstOrDefault(x => string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase) && x.StoreId == storeId);
                if (setting == null && storeId > 0 && loadSharedValueIfNotFound)
                {
                    return this.GetSettingAsync(key);
                }

                return Task.FromResult(setting);
            }
        }

        public async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false)
        {
            var setting = await this.GetSettingAsync(key, storeId, loadSharedValueIfNotFound);
            return setting == null ? defaultValue : ValueConverter.FromText<T>(setting.Value);
        }

        /// <summary>
        /// clearCache is ignored because this stub keeps no settings cache; nopCommerce clears its
        /// settings cache after the write when the flag is true.
        /// </summary>
        public async Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
        {
            var text = ValueConverter.ToText(value);
            var setting = await this.GetSettingAsync(key, storeId);
            lock (this._settings)
            {
                if (setting == null)
                {
                    this._settings.Add(new Setting { Id = this._settings.Count + 1, Name = key, Value = text, StoreId = storeId });
                }
                else
                {
                    setting.Value = text;
                }
            }
        }

        public Task DeleteSettingAsync(Setting setting)
        {
            lock (this._settings)
            {
                this._settings.Remove(setting);
            }

            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerAttributeFormatter { }

    public interface ICustomerService
    {
        Task<IList<Customer>> GetAllCustomersAsync();

        Task InsertCustomerAsync(Customer customer);

        Task<string> GetCustomerFullNameAsync(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        private readonly List<Customer> _customers = new List<Customer>();
        private readonly IGenericAttributeService _genericAttributeService;

        public CustomerService(IGenericAttributeService genericAttributeService)
        {
            this._genericAttributeService = genericAttributeService;
        }

        public Task<IList<Customer>> GetAllCustomersAsync()
        {
            return Task.FromResult<IList<Customer>>(this._customers.ToList());
        }

        public Task InsertCustomerAsync(Customer customer)
        {
            customer.Id = this._customers.Count + 1;
            this._customers.Add(customer);
            return Task.CompletedTask;
        }

        public async Task<string> GetCustomerFullNameAsync(Customer customer)
        {
            var firstName = await this._genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.FirstNameAttribute);
            var lastName = await this._genericAttributeService.GetAttributeAsync<string>(customer, NopCustomerDefaults.LastNameAttribute);
            return $"{firstName} {lastName}".Trim();
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }
}

namespace Nop.Services.Helpers
{
    public interface IDateTimeHelper
    {
        TimeZoneInfo DefaultStoreTimeZone { get; }

        DateTime ConvertToUserTime(DateTime dt, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone);
    }

    public class DateTimeHelper : IDateTimeHelper
    {
        /// <summary>
        /// Always the server's local zone here; nopCommerce reads the default store time zone id
        /// from its date-time settings and falls back to the local zone only when that id is empty
        /// or cannot be found.
        /// </summary>
        public TimeZoneInfo DefaultStoreTimeZone => TimeZoneInfo.Local;

        public DateTime ConvertToUserTime(DateTime dt, TimeZoneInfo sourceTimeZone, TimeZoneInfo destinationTimeZone)
        {
            return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(dt, DateTimeKind.Unspecified), sourceTimeZone, destinationTimeZone);
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILanguageService { }

    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);

        Task AddOrUpdateLocaleResourceAsync(string resourceName, string resourceValue, string languageCulture = null);

        Task DeleteLocaleResourceAsync(string resourceName);

        Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Func<TEntity, TPropType> keySelector, int? languageId = null) where TEntity : BaseEntity;
    }

    /// <summary>
    /// One language; a missing resource reads as its key.
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly ConcurrentDictionary<string, string> _resources = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Task<string> GetResourceAsync(string resourceKey)
        {
            return Task.FromResult(this._resources.TryGetValue(resourceKey, out var value) ? value : resourceKey);
        }

        /// <summary>
        /// The languageCulture argument is ignored and the one resource table is written;
        /// nopCommerce writes the resource only to the languages whose culture matches, or to every
        /// language when the argument is null.
        /// </summary>
        public Task AddOrUpdateLocaleResourceAsync(string resourceName, string resourceValue, string languageCulture = null)
        {
            this._resources[resourceName] = resourceValue;
            return Task.CompletedTask;
        }

        public Task DeleteLocaleResourceAsync(string resourceName)
        {
            this._resources.TryRemove(resourceName, out _);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns what keySelector reads from the entity for any languageId, null included;
        /// nopCommerce first looks for a localized property value in the requested or working
        /// language and uses that plain value only when none is found.
        /// </summary>
        public Task<TPropType> GetLocalizedAsync<TEntity, TPropType>(TEntity entity, Func<TEntity, TPropType> keySelector, int? languageId = null) where TEntity : BaseEntity
        {
            return Task.FromResult(keySelector(entity));
        }
    }
}

namespace Nop.Services.Security
{
    using Nop.Core.Domain.Security;

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(PermissionRecord permission);
    }

    /// <summary>
    /// The stand-in has no sign-in: every request is the admin's, who holds every permission.
    /// </summary>
    public class PermissionService : IPermissionService
    {
        /// <summary>
        /// Grants any permission record, null included, without looking at a customer; nopCommerce
        /// checks the record against the roles of the current customer.
        /// </summary>
        public Task<bool> AuthorizeAsync(PermissionRecord permission)
        {
            return Task.FromResult(true);
        }
    }

    public static class StandardPermissionProvider
    {
        public static readonly PermissionRecord ManagePlugins = new PermissionRecord { SystemName = "ManagePlugins" };
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();

        Task<Store> GetStoreByIdAsync(int storeId);

        Task InsertStoreAsync(Store store);

        bool ContainsHostValue(Store store, string host);
    }

    public class StoreService : IStoreService
    {
        private readonly List<Store> _stores = new List<Store>();
        private readonly IEventPublisher _eventPublisher;

        public StoreService(IEventPublisher eventPublisher)
        {
            this._eventPublisher = eventPublisher;
        }

        public Task<IList<Store>> GetAllStoresAsync()
        {
            lock (this._stores)
            {
                return Task.FromResult<IList<Store>>(this._stores.ToList());
            }
        }

        public Task<Store> GetStoreByIdAsync(int storeId)
        {
            lock (this._stores)
            {
                return Task.FromResult(this._stores.FirstOrDefault(x => x.Id == storeId));
            }
        }

        public async Task InsertStoreAsync(Store store)
        {
            lock (this._stores)
            {
                store.Id = this._stores.Count + 1;
                this._stores.Add(store);
            }

            await this._eventPublisher.PublishAsync(new EntityInsertedEvent<Store>(store));
        }

        public bool ContainsHostValue(Store store, string host)
        {
            return !string.IsNullOrEmpty(host) && (store.Hosts ?? "").Split(',').Any(x => string.Equals(x.Trim(), host, StringComparison.OrdinalIgnoreCase));
        }
    }
}
