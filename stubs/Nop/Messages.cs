// Stand-in for nopCommerce (stubs/Nop): messages, tokens and the queue, kept in memory. Not nopCommerce itself.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Routing;
using Nop.Core;
using Nop.Core.Domain;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Payments;
using Nop.Core.Domain.Stores;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Services.Affiliates;
using Nop.Services.Blogs;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Helpers;
using Nop.Services.Html;
using Nop.Services.Localization;
using Nop.Services.News;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Seo;
using Nop.Services.Shipping;
using Nop.Services.Stores;
using Nop.Services.Vendors;

namespace Nop.Services.Messages
{
    public class Token
    {
        public Token(string key, object value, bool neverHtmlEncoded = false)
        {
            this.Key = key;
            this.Value = value;
            this.NeverHtmlEncoded = neverHtmlEncoded;
        }

        public string Key { get; }

        public object Value { get; }

        public bool NeverHtmlEncoded { get; }
    }

    public static class TokenGroupNames
    {
        public static string StoreTokens => "Store tokens";

        public static string CustomerTokens => "Customer tokens";
    }

    public interface ITokenizer
    {
        string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode);
    }

    /// <summary>
    /// %Key% becomes the token's value, HTML-encoded when asked unless the token says not.
    /// </summary>
    public class Tokenizer : ITokenizer
    {
        public string Replace(string template, IEnumerable<Token> tokens, bool htmlEncode)
        {
            foreach (var token in tokens)
            {
                var value = token.Value?.ToString() ?? "";
                // Only plain, case-sensitive replacement is done here, while nopCommerce's
                // Tokenizer also evaluates %if ... endif% conditional blocks and can replace
                // case-insensitively by setting.
                template = template.Replace("%" + token.Key + "%", htmlEncode && !token.NeverHtmlEncoded ? WebUtility.HtmlEncode(value) : value);
            }

            return template;
        }
    }

    public interface IMessageTemplateService
    {
        Task<IList<MessageTemplate>> GetAllMessageTemplatesAsync(int storeId);

        Task<MessageTemplate> GetMessageTemplateByIdAsync(int messageTemplateId);

        Task InsertMessageTemplateAsync(MessageTemplate messageTemplate);
    }

    public class MessageTemplateService : IMessageTemplateService
    {
        private readonly List<MessageTemplate> _templates = new List<MessageTemplate>();

        /// <summary>
        /// The templates of that store and those of every store; 0 gives them all.
        /// </summary>
        public Task<IList<MessageTemplate>> GetAllMessageTemplatesAsync(int storeId)
        {
            return Task.FromResult<IList<MessageTemplate>>(this._templates.Where(x => storeId == 0 || x.StoreId == 0 || x.StoreId == storeId).ToList());
        }

        public Task<MessageTemplate> GetMessageTemplateByIdAsync(int messageTemplateId)
        {
            return Task.FromResult(this._templates.FirstOrDefault(x => x.Id == messageTemplateId));
        }

        public Task InsertMessageTemplateAsync(MessageTemplate messageTemplate)
        {
            // No EntityInsertedEvent is published here, unlike the repository insert in
            // nopCommerce.
            messageTemplate.Id = this._templates.Count + 1;
            this._templates.Add(messageTemplate);
            return Task.CompletedTask;
        }
    }

    public interface IQueuedEmailService
    {
        Task InsertQueuedEmailAsync(QueuedEmail queuedEmail);

        Task UpdateQueuedEmailAsync(QueuedEmail queuedEmail);

        Task<IList<QueuedEmail>> GetAllQueuedEmailsAsync();
    }

    public class QueuedEmailService : IQueuedEmailService
    {
        private readonly List<QueuedEmail> _emails = new List<QueuedEmail>();
        private readonly IEventPublisher _eventPublisher;

        public QueuedEmailService(IEventPublisher eventPublisher)
        {
            this._eventPublisher = eventPublisher;
        }

        public async Task InsertQueuedEmailAsync(QueuedEmail queuedEmail)
        {
            lock (this._emails)
            {
                queuedEmail.Id = this._emails.Count + 1;
                this._emails.Add(queuedEmail);
            }

            await this._eventPublisher.PublishAsync(new EntityInsertedEvent<QueuedEmail>(queuedEmail));
        }

        /// <summary>
        /// The queue holds the entities themselves, so the change is already kept.
        /// </summary>
        public Task UpdateQueuedEmailAsync(QueuedEmail queuedEmail)
        {
            // No EntityUpdatedEvent is published either, while nopCommerce's update publishes one.
            return Task.CompletedTask;
        }

        public Task<IList<QueuedEmail>> GetAllQueuedEmailsAsync()
        {
            lock (this._emails)
            {
                return Task.FromResult<IList<QueuedEmail>>(this._emails.ToList());
            }
        }
    }

    public interface IEmailAccountService
    {
        Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId);

        Task InsertEmailAccountAsync(EmailAccount emailAccount);
    }

    public class EmailAccountService : IEmailAccountService
    {
        private readonly List<EmailAccount> _accounts = new List<EmailAccount>();

        public Task<EmailAccount> GetEmailAccountByIdAsync(int emailAccountId)
        {
            return Task.FromResult(this._accounts.FirstOrDefault(x => x.Id == emailAccountId));
        }

        public Task InsertEmailAccountAsync(EmailAccount emailAccount)
        {
            // The address is not checked here, while nopCommerce trims the fields and throws when
            // the email is not valid.
            emailAccount.Id = this._accounts.Count + 1;
            this._accounts.Add(emailAccount);
            return Task.CompletedTask;
        }
    }

    public interface IMessageTokenProvider
    {
        Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount);

        Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer);

        Task<IEnumerable<string>> GetListOfAllowedTokensAsync(IEnumerable<string> tokenGroups = null);
    }

    /// <summary>
    /// Store and customer tokens only.
    /// </summary>
    public class MessageTokenProvider : IMessageTokenProvider
    {
        private static readonly Dictionary<string, string[]> AllowedTokens = new Dictionary<string, string[]>
        {
            { TokenGroupNames.StoreTokens, new[] { "%Store.Name%", "%Store.URL%", "%Store.Email%" } },
            { TokenGroupNames.CustomerTokens, new[] { "%Customer.Email%", "%Customer.FullName%" } }
        };

        private readonly ICustomerService _customerService;

        public MessageTokenProvider(CatalogSettings catalogSettings, CurrencySettings currencySettings, IActionContextAccessor actionContextAccessor,
            IAddressAttributeFormatter addressAttributeFormatter, IAddressService addressService, IBlogService blogService, ICountryService countryService,
            ICurrencyService currencyService, ICustomerAttributeFormatter customerAttributeFormatter, ICustomerService customerService,
            IDateTimeHelper dateTimeHelper, IEventPublisher eventPublisher, IGenericAttributeService genericAttributeService, IGiftCardService giftCardService,
            IHtmlFormatter htmlFormatter, ILanguageService languageService, ILocalizationService localizationService, INewsService newsService,
            IOrderService orderService, IPaymentPluginManager paymentPluginManager, IPaymentService paymentService, IPriceFormatter priceFormatter,
            IProductService productService, IRewardPointService rewardPointService, IShipmentService shipmentService, IStateProvinceService stateProvinceService,
            IStoreContext storeContext, IStoreService storeService, IUrlHelperFactory urlHelperFactory, IUrlRecordService urlRecordService,
            IVendorAttributeFormatter vendorAttributeFormatter, IWorkContext workContext, MessageTemplatesSettings templatesSettings,
            PaymentSettings paymentSettings, StoreInformationSettings storeInformationSettings, TaxSettings taxSettings)
        {
            // All other services are accepted only so that the constructor has nopCommerce's
            // shape, and they are not used.
            this._customerService = customerService;
        }

        public virtual Task AddStoreTokensAsync(IList<Token> tokens, Store store, EmailAccount emailAccount)
        {
            tokens.Add(new Token("Store.Name", store.Name));
            tokens.Add(new Token("Store.URL", store.Url, true));
            tokens.Add(new Token("Store.Email", emailAccount.Email));
            // Only three tokens are added and no EntityTokensAddedEvent is published, while
            // nopCommerce adds more store tokens and publishes that event so other code can add
            // its own.
            return Task.CompletedTask;
        }

        public virtual async Task AddCustomerTokensAsync(IList<Token> tokens, Customer customer)
        {
            tokens.Add(new Token("Customer.Email", customer.Email));
            // Fewer tokens than in nopCommerce, and no tokens-added event.
            tokens.Add(new Token("Customer.FullName", await this._customerService.GetCustomerFullNameAsync(customer)));
        }

        /// <summary>
        /// Null gives the tokens of every group.
        /// </summary>
        public virtual Task<IEnumerable<string>> GetListOfAllowedTokensAsync(IEnumerable<string> tokenGroups = null)
        {
            return Task.FromResult(AllowedTokens.Where(x => tokenGroups == null || tokenGroups.Contains(x.Key)).SelectMany(x => x.Value));
        }
    }

    public interface IWorkflowMessageService
    {
        Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
            string toEmailAddress, string toName, string attachmentFilePath = null, string attachmentFileName = null,
            string replyToEmailAddress = null, string replyToName = null, string fromEmail = null, string fromName = null, string subject = null);
    }

    /// <summary>
    /// Queues the template with its tokens replaced.
    /// </summary>
    public class WorkflowMessageService : IWorkflowMessageService
    {
        private readonly ILocalizationService _localizationService;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly ITokenizer _tokenizer;

        public WorkflowMessageService(CommonSettings commonSettings, EmailAccountSettings emailAccountSettings, IAddressService addressService,
            IAffiliateService affiliateService, ICustomerService customerService, IEmailAccountService emailAccountService, IEventPublisher eventPublisher,
            ILanguageService languageService, ILocalizationService localizationService, IMessageTemplateService messageTemplateService,
            IMessageTokenProvider messageTokenProvider, IOrderService orderService, IProductService productService, IQueuedEmailService queuedEmailService,
            IStoreContext storeContext, IStoreService storeService, ITokenizer tokenizer)
        {
            this._localizationService = localizationService;
            this._queuedEmailService = queuedEmailService;
            this._tokenizer = tokenizer;
        }

        public virtual async Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens,
            string toEmailAddress, string toName, string attachmentFilePath = null, string attachmentFileName = null,
            string replyToEmailAddress = null, string replyToName = null, string fromEmail = null, string fromName = null, string subject = null)
        {
            if (string.IsNullOrEmpty(subject))
            {
                subject = await this._localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Subject, languageId);
            }

            var body = await this._localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Body, languageId);
            var email = new QueuedEmail
            {
                Priority = QueuedEmailPriority.High,
                From = string.IsNullOrEmpty(fromEmail) ? emailAccount.Email : fromEmail,
                FromName = string.IsNullOrEmpty(fromName) ? emailAccount.DisplayName : fromName,
                To = toEmailAddress,
                ToName = toName,
                ReplyTo = replyToEmailAddress,
                ReplyToName = replyToName,
                CC = string.Empty,
                Bcc = messageTemplate.BccEmailAddresses,
                Subject = this._tokenizer.Replace(subject, tokens, false),
                Body = this._tokenizer.Replace(body, tokens, true),
                AttachmentFilePath = attachmentFilePath,
                AttachmentFileName = attachmentFileName,
                AttachedDownloadId = messageTemplate.AttachedDownloadId,
                CreatedOnUtc = System.DateTime.UtcNow,
                EmailAccountId = emailAccount.Id
            };
            // The template's DelayBeforeSend and DelayPeriod are ignored, so DontSendBeforeDateUtc
            // stays null, while nopCommerce sets it to that many hours after now.
            await this._queuedEmailService.InsertQueuedEmailAsync(email);
            return email.Id;
        }
    }
}
