// Stand-in for nopCommerce (stubs/Nop): the Nop.Web.Framework types that TelroTor calls, and the registration of
// this stand-in's services. Not nopCommerce itself.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Themes;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
    }

    public abstract class BasePluginController : BaseController
    {
    }

    /// <summary>
    /// The action serves only a form that posts one of these fields.
    /// </summary>
    public class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string[] _submitButtonNames;

        public FormValueRequiredAttribute(params string[] submitButtonNames)
        {
            this._submitButtonNames = submitButtonNames;
        }

        /// <summary>
        /// Matches only exact field names that carry a non-empty value; nopCommerce's attribute can
        /// also match fields by name prefix and can accept a field by its name alone.
        /// </summary>
        public override bool IsValidForRequest(RouteContext routeContext, ActionDescriptor action)
        {
            var request = routeContext.HttpContext.Request;
            return request.HasFormContentType && this._submitButtonNames.Any(x => !string.IsNullOrEmpty(request.Form[x]));
        }
    }
}

namespace Nop.Web.Framework.Mvc
{
    public class NullJsonResult : JsonResult
    {
        public NullJsonResult() : base(null)
        {
        }
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>
    /// The stand-in has no sign-in: every request is the admin's.
    /// </summary>
    public class AuthorizeAdminAttribute : Attribute
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey) : base(resourceKey)
        {
            this.ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(this.ResourceKey).Result;
    }
}

namespace Nop.Web.Framework.Mvc.Routing
{
    public interface IRouteProvider
    {
        void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder);

        int Priority { get; }
    }
}

namespace Nop.Web.Framework.Themes
{
    public interface IThemeContext
    {
        Task<string> GetWorkingThemeNameAsync();
    }

    public class ThemeContext : IThemeContext
    {
        /// <summary>
        /// Always the fixed name DefaultClean; nopCommerce picks the theme from the customer's
        /// saved choice or the store's default theme setting and checks that the theme is
        /// installed.
        /// </summary>
        public Task<string> GetWorkingThemeNameAsync()
        {
            return Task.FromResult("DefaultClean");
        }
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
    }

    public record BaseNopEntityModel : BaseNopModel
    {
        public virtual int Id { get; set; }
    }

    public interface IPagingRequestModel
    {
        int Page { get; }

        int PageSize { get; }
    }

    /// <summary>
    /// Start and Length as the grid posts them.
    /// </summary>
    public record BaseSearchModel : BaseNopModel, IPagingRequestModel
    {
        public string Draw { get; set; }

        public int Start { get; set; }

        public int Length { get; set; } = 10;

        int IPagingRequestModel.Page => this.Start / this.Length + 1;

        int IPagingRequestModel.PageSize => this.Length;
    }

    public record BasePagedListModel<T> : BaseNopModel where T : BaseNopModel
    {
        public IEnumerable<T> Data { get; set; }

        public string Draw { get; set; }

        public int RecordsFiltered { get; set; }

        public int RecordsTotal { get; set; }
    }
}

namespace Nop.Web.Framework.Models.Extensions
{
    public static class PagedListExtensions
    {
        public static IPagedList<T> ToPagedList<T>(this IList<T> list, IPagingRequestModel pagingRequestModel)
        {
            return new PagedList<T>(list, pagingRequestModel.Page - 1, pagingRequestModel.PageSize);
        }

        public static TListModel PrepareToGrid<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
            IPagedList<TObject> objectList, Func<IEnumerable<TModel>> dataFillFunction)
            where TListModel : BasePagedListModel<TModel> where TModel : BaseNopModel
        {
            listModel.Data = dataFillFunction().ToList();
            listModel.Draw = searchModel.Draw;
            listModel.RecordsTotal = objectList.TotalCount;
            listModel.RecordsFiltered = objectList.TotalCount;
            return listModel;
        }
    }
}

namespace Nop.Web.Framework.Infrastructure.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// The stand-in's services: host data in memory, one instance each for the application.
        /// </summary>
        public static void AddNopStandIn(this IServiceCollection services)
        {
            services.AddHttpContextAccessor();
            services.AddSingleton<IActionContextAccessor, ActionContextAccessor>();
            services.AddSingleton<INopFileProvider, NopFileProvider>();
            services.AddSingleton<IEventPublisher, EventPublisher>();
            services.AddSingleton<IStaticCacheManager, MemoryCacheManager>();
            services.AddSingleton<ISettingService, SettingService>();
            services.AddSingleton<ILocalizationService, LocalizationService>();
            services.AddSingleton<IGenericAttributeService, GenericAttributeService>();
            services.AddSingleton<IStoreService, StoreService>();
            services.AddSingleton<ICustomerService, CustomerService>();
            services.AddSingleton<IMessageTemplateService, MessageTemplateService>();
            services.AddSingleton<IQueuedEmailService, QueuedEmailService>();
            services.AddSingleton<IEmailAccountService, EmailAccountService>();
            services.AddSingleton<ITokenizer, Tokenizer>();
            services.AddSingleton<IDateTimeHelper, DateTimeHelper>();
            services.AddSingleton<IPluginService, PluginService>();
            services.AddSingleton<IPermissionService, PermissionService>();
            services.AddSingleton<IThemeContext, ThemeContext>();
            services.AddScoped<IStoreContext, StoreContext>();
            services.AddScoped<IWorkContext, WorkContext>();
            services.AddScoped<IMessageTokenProvider, MessageTokenProvider>();
            services.AddScoped<IWorkflowMessageService, WorkflowMessageService>();
            foreach (var settings in new object[] { new CatalogSettings(), new CommonSettings(), new CurrencySettings(), new EmailAccountSettings(),
                new MessageTemplatesSettings(), new PaymentSettings(), new StoreInformationSettings(), new TaxSettings() })
            {
                services.AddSingleton(settings.GetType(), settings);
            }

            foreach (var unused in typeof(UnusedService).GetInterfaces())
            {
                services.AddSingleton(unused, typeof(UnusedService));
            }
        }
    }
}
