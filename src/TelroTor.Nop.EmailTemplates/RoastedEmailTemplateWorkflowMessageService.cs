/*
 * Replaces nopCommerce's WorkflowMessageService so that each notification can be wrapped in a
 * RoastedEmailTemplate before it is queued. This applies when the EmailTemplates module is active
 * and licensed. SendNotificationAsync builds the subject and body from the localized message
 * template and picks the store's layout whose ApplyToIds contains the template's id. It then runs
 * Helper.Templatify on the body, replaces tokens and inserts a QueuedEmail. When the module is
 * unlicensed, or IfActive runs the second delegate, the base service sends the message instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Tax;
using Nop.Core.Events;
using Nop.Services.Affiliates;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Customers;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Services.Vendors;
using TelroTor.Nop.Core;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Services;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates;

public class RoastedEmailTemplateWorkflowMessageService: WorkflowMessageService
{
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly ITokenizer _tokenizer;
    private readonly IStoreContext _storeContext;
    private readonly IRoastedEmailTemplateService _roastedEmailTemplateService;
    private readonly ILocalizationService _localizationService;
    /// <summary>
    /// Keeps its own references to the services it uses directly and passes all dependencies to the
    /// base class in the order the base constructor expects.
    /// </summary>
    public RoastedEmailTemplateWorkflowMessageService(IMessageTemplateService messageTemplateService, IQueuedEmailService queuedEmailService, ILanguageService languageService, ITokenizer tokenizer, IEmailAccountService emailAccountService, IMessageTokenProvider messageTokenProvider, IStoreService storeService, IStoreContext storeContext, EmailAccountSettings emailAccountSettings, CommonSettings commonSettings, IEventPublisher eventPublisher, IRoastedEmailTemplateService roastedEmailTemplateService, IAffiliateService affiliateService, ICustomerService customerService, ILocalizationService localizationService, IAddressService addressService, IOrderService orderService, IProductService productService) : base(commonSettings, emailAccountSettings, addressService, affiliateService, customerService, emailAccountService, eventPublisher, languageService, localizationService, messageTemplateService, messageTokenProvider, orderService,
        productService, queuedEmailService, storeContext, storeService, tokenizer)
    {
        _queuedEmailService = queuedEmailService;
        _tokenizer = tokenizer;
        _storeContext = storeContext;
        _roastedEmailTemplateService = roastedEmailTemplateService;
        _localizationService = localizationService;
    }

    public override Task<int> SendNotificationAsync(MessageTemplate messageTemplate, EmailAccount emailAccount, int languageId, IList<Token> tokens, string toEmailAddress,
        string toName, string attachmentFilePath = null, string attachmentFileName = null, string replyToEmailAddress = null,
        string replyToName = null, string fromEmail = null, string fromName = null, string subject = null)
    {
        // Both delegates capture this value; whichever one IfActive runs sets and returns it, and
        // Task.FromResult wraps the result.
        var returnValue = 0;
        
        return Task.FromResult(ModuleMetaHelper.IfActive("EmailTemplates", () =>
        {
            var meta = ModuleMetaLoader.Get("EmailTemplates");
            
            // When the module is unlicensed, the send falls back to the base implementation with
            // every argument unchanged.
            if (!meta.IsLicensed(0, null))
            {
                returnValue =  base.SendNotificationAsync(messageTemplate, emailAccount, languageId, tokens, toEmailAddress, toName, attachmentFilePath, attachmentFileName, replyToEmailAddress, replyToName, fromEmail, fromName, subject).Result;
                return returnValue;
            }

            var bcc = _localizationService.GetLocalizedAsync(messageTemplate, mt => mt.BccEmailAddresses, languageId).Result;
            
            // A subject supplied by the caller takes precedence; only a null or empty one is
            // replaced by the template's localized subject.
            if (string.IsNullOrEmpty(subject))
            {
                subject = _localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Subject, languageId).Result;
            }

            var body = _localizationService.GetLocalizedAsync(messageTemplate, mt => mt.Body, languageId).Result;

            // The subject is tokenized without HTML encoding, unlike the body below.
            var newSubject = _tokenizer.Replace(subject, tokens, false);

            // Templates are read for the current store from IStoreContext. The first one whose
            // deserialized ApplyToIds contains messageTemplate.Id is used, so when two list the
            // same id, the one enumerated first wins.
            var roastedEmailTemplates =
                _roastedEmailTemplateService.GetAllEmailTemplates(_storeContext.GetCurrentStore().Id);

            RoastedEmailTemplate applyToTemplate = null;
            
            foreach (var roastedEmailTemplate in roastedEmailTemplates)
            {
                if (CoreHelper.DataDeserializeToIntegerList(roastedEmailTemplate.ApplyToIds).Contains(messageTemplate.Id))
                {
                    applyToTemplate = roastedEmailTemplate;
                    break;
                }
            }

            // applyToTemplate stays null when no layout lists the id and is passed to Templatify
            // as it is; htmlCorrected is not read here.
            body = Helper.Templatify(applyToTemplate, body, out var htmlCorrected);
            
            // Tokens are replaced after templating, with HTML encoding on, so tokens placed in the
            // layout markup are filled in as well as those in the body.
            var newBody = _tokenizer.Replace(body, tokens, true);
            
            
            // The email is queued from the given account with high priority and an empty CC. As an
            // example of the delay, DelayBeforeSend 2 with a period of days gives a
            // DontSendBeforeDateUtc 48 hours after now.
            var email = new QueuedEmail
            {
                Priority =  QueuedEmailPriority.High,
                From = emailAccount.Email,
                FromName = emailAccount.DisplayName,
                To = toEmailAddress,
                ToName = toName,
                ReplyTo = replyToEmailAddress,
                ReplyToName = replyToName,
                CC = string.Empty,
                Bcc = bcc,
                Subject = newSubject,
                Body = newBody,
                AttachmentFilePath = attachmentFilePath,
                AttachmentFileName = attachmentFileName,
                AttachedDownloadId = messageTemplate.AttachedDownloadId,
                CreatedOnUtc = DateTime.UtcNow,
                // The template's delay before sending, counted from now.
                DontSendBeforeDateUtc = messageTemplate.DelayBeforeSend.HasValue ? DateTime.UtcNow.AddHours(messageTemplate.DelayPeriod.ToHours(messageTemplate.DelayBeforeSend.Value)) : null,
                EmailAccountId = emailAccount.Id
            };

            _queuedEmailService.InsertQueuedEmailAsync(email).Wait();
            // The id returned is the one the insert set on the entity.
            returnValue = email.Id;
            
            return returnValue;
        }, () =>
        {
            returnValue =  base.SendNotificationAsync(messageTemplate, emailAccount, languageId, tokens, toEmailAddress, toName, attachmentFilePath, attachmentFileName, replyToEmailAddress, replyToName, fromEmail, fromName, subject).Result;
            return returnValue;
        }));
    }
}
