/*
 * Extends nopCommerce's MessageTokenProvider with three extra tokens: Customer.AccountInfoUrl and
 * Customer.OrderHistoryUrl among the store tokens, and Customer.Name among the customer tokens.
 * Each override adds its tokens only when the EmailTemplates module is active and licensed, and
 * then lets the base class add the standard tokens, so the extra ones come first in the list.
 * GetListOfAllowedTokensAsync advertises the three names. Services are resolved from EngineContext
 * inside the overrides rather than taken from the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing.Constraints;
using Nop.Core;
using Nop.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Core.Infrastructure;
using Nop.Services.Affiliates;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using TelroTor.Nop.Core;
using Nop.Services.News;
using Nop.Services.Seo;
using Customer = Nop.Core.Domain.Customers.Customer;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates;

public class RoastedCustomTokenProvider: MessageTokenProvider
{
    /// <summary>
    /// Takes every dependency of MessageTokenProvider and forwards each one unchanged to the base
    /// constructor. The base argument order differs from this parameter list: htmlFormatter is
    /// passed right after giftCardService.
    /// </summary>
    public RoastedCustomTokenProvider(
        CatalogSettings catalogSettings, 
        CurrencySettings currencySettings, 
        IActionContextAccessor actionContextAccessor, 
        IAddressAttributeFormatter addressAttributeFormatter,
        IAddressService addressService, IBlogService blogService, ICountryService countryService,
        ICurrencyService currencyService,
        ICustomerAttributeFormatter customerAttributeFormatter, ICustomerService customerService, IDateTimeHelper dateTimeHelper, IEventPublisher eventPublisher, IGenericAttributeService genericAttributeService, IGiftCardService giftCardService, ILanguageService languageService, ILocalizationService localizationService, INewsService newsService, IOrderService orderService, IPaymentPluginManager paymentPluginManager, IPaymentService paymentService, IPriceFormatter priceFormatter, IProductService productService, IRewardPointService rewardPointService, IShipmentService shipmentService, IStateProvinceService stateProvinceService, IStoreContext storeContext, IStoreService storeService, IUrlHelperFactory urlHelperFactory, IUrlRecordService urlRecordService, IVendorAttributeFormatter vendorAttributeFormatter, IWorkContext workContext, MessageTemplatesSettings templatesSettings, PaymentSettings paymentSettings, StoreInformationSettings storeInformationSettings, TaxSettings taxSettings, IHtmlFormatter htmlFormatter) : base(catalogSettings, currencySettings, actionContextAccessor, addressAttributeFormatter, addressService, blogService,
        countryService,
        currencyService, customerAttributeFormatter, customerService, dateTimeHelper, eventPublisher, genericAttributeService, giftCardService,htmlFormatter, languageService, localizationService, newsService, orderService, paymentPluginManager, paymentService, priceFormatter, productService, rewardPointService, shipmentService, stateProvinceService, storeContext, storeService, urlHelperFactory, urlRecordService, vendorAttributeFormatter, workContext, templatesSettings, paymentSettings, storeInformationSettings, taxSettings)
    {
    }
    
    public override Task AddStoreTokensAsync(IList<Token> tokens, global::Nop.Core.Domain.Stores.Store store,
        EmailAccount emailAccount)
    {
        ModuleMetaHelper.IfActive("EmailTemplates", () =>
        {
            var storeContext = EngineContext.Current.Resolve<IStoreContext>();
            var meta = ModuleMetaLoader.Get("EmailTemplates");
            
            //Only make the tokens available if the license is valid.
            if (meta.IsLicensed(0, storeContext))
            {
                // The paths are appended straight to store.Url with no separator, so they form
                // correct addresses only when the Url ends in a slash. The final true marks the
                // value as never HTML-encoded.
                var url = store.Url;
                tokens.Add(new Token("Customer.AccountInfoUrl", url + "customer/info", true));
                tokens.Add(new Token("Customer.OrderHistoryUrl", url + "order/history", true));
            }
        });
        
        // The task returned is the base call's, so awaiting it waits for the standard store
        // tokens.
        return base.AddStoreTokensAsync(tokens, store, emailAccount);
    }

    public override Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
    {
        ModuleMetaHelper.IfActive("EmailTemplates", () =>
        {
            var storeContext = EngineContext.Current.Resolve<IStoreContext>();
            var meta = ModuleMetaLoader.Get("EmailTemplates");
            //Only make the tokens available if the license is valid.
            if (meta.IsLicensed(0, storeContext))
            {
                // Names are looked up in order: the first-name generic attribute, then the
                // customer's full name, then the email, and finally an empty string. For example,
                // a customer with no first name and an empty full name gets their email address as
                // Customer.Name.
                var firstname = EngineContext.Current
                    .Resolve<IGenericAttributeService>()
                    .GetAttributeAsync<string>(customer, NopCustomerDefaults.FirstNameAttribute).Result;

                if (string.IsNullOrEmpty(firstname))
                {
                    //Tries to grab the full name if the above retrieval of name is empty.
                    firstname = EngineContext
                        .Current
                        .Resolve<ICustomerService>()
                        .GetCustomerFullNameAsync(customer).Result;
                }

                if (string.IsNullOrEmpty(firstname))
                {
                    //Grabs the email as a last fallback.
                    firstname = customer.Email;
                }

                tokens.Add(new Token("Customer.Name", firstname ?? ""));
            }
        });
        return base.AddCustomerTokensAsync(tokens, customer);
    }

    /// <summary>
    /// Returns the base list of allowed tokens for the requested groups, with the module's three
    /// tokens appended when the module is active.
    /// </summary>
    public override Task<IEnumerable<string>> GetListOfAllowedTokensAsync(IEnumerable<string> tokenGroups = null)
    {
        // Waits on the base task synchronously and copies the result into a list so it can be
        // checked and extended.
        var tokens = base.GetListOfAllowedTokensAsync(tokenGroups).Result.ToList();
        //If no tokens are returned, fall back to the store and customer tokens.
        if (!tokens.Any())
        {
            // When the requested groups yield no tokens, the list is rebuilt from the StoreTokens
            // and CustomerTokens groups instead.
            tokens = base.GetListOfAllowedTokensAsync(new []{
                TokenGroupNames.StoreTokens,
                TokenGroupNames.CustomerTokens
            }).Result.ToList();
        }
        
        ModuleMetaHelper.IfActive("EmailTemplates", () =>
        {
            //Add the additional tokens this module provides.
            tokens = new List<string>(tokens)
            {
                "%Customer.AccountInfoUrl%",
                "%Customer.OrderHistoryUrl%",
                "%Customer.Name%"
            };
        });
        
        // FromResult wraps the finished list, because all the work above has already completed
        // synchronously.
        return Task.FromResult(tokens.AsEnumerable());
    }
}
