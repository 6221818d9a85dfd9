/*
 * Rewraps emails in the current store's fallback layout as they enter the queue. This happens only
 * when the EmailTemplates module is active and licensed. Each newly inserted QueuedEmail that is
 * unsent, and whose body does not already start with the powered-by signature, has its body passed
 * through Helper.Templatify with the store's fallback RoastedEmailTemplate. The result is stored
 * back through IQueuedEmailService.
 */
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Services.Messages;
using TelroTor.Nop.Core;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Services;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates;

public class QueuedEmailInsertedEventConsumer: IConsumer<EntityInsertedEvent<QueuedEmail>>
{
    private readonly IQueuedEmailService _queuedEmailService;
    private readonly ITokenizer _tokenizer;
    private readonly IEmailAccountService _emailAccountService;
    private readonly EmailAccountSettings _emailAccountSettings;
    private readonly IMessageTemplateService _messageTemplateService;
    private readonly IRoastedEmailTemplateService _roastedEmailTemplateService;
    private readonly IStoreContext _storeContext;

    public QueuedEmailInsertedEventConsumer(IQueuedEmailService queuedEmailService, ITokenizer tokenizer,
        IEmailAccountService emailAccountService,EmailAccountSettings emailAccountSettings, IMessageTemplateService messageTemplateService,IRoastedEmailTemplateService roastedEmailTemplateService, IStoreContext storeContext)
    {
        _queuedEmailService = queuedEmailService;
        _tokenizer = tokenizer;
        _emailAccountService = emailAccountService;
        _emailAccountSettings = emailAccountSettings;
        _messageTemplateService = messageTemplateService;
        _roastedEmailTemplateService = roastedEmailTemplateService;
        _storeContext = storeContext;
    }
    
    /// <summary>
    /// The work runs synchronously inside IfActive, with async calls waited on, and the method then
    /// returns an already completed task.
    /// </summary>
    public Task HandleEventAsync(EntityInsertedEvent<QueuedEmail> eventMessage)
    {
        ModuleMetaHelper.IfActive("EmailTemplates", () =>
        {
            var meta = ModuleMetaLoader.Get("EmailTemplates");

            if (!meta.IsLicensed(0, null))
            {
                return;
            }
            
            var queuedEmail = eventMessage.Entity;

            var signature = Helper.GetPoweredBySignature(true);

            // A body that starts with the signature from GetPoweredBySignature(true) is left as it
            // is.
            if (queuedEmail.Body.StartsWith(signature))
                return;

            if (queuedEmail.SentOnUtc.HasValue)
                return;

            // The fallback layout is looked up by the id of the current store from IStoreContext,
            // not by any store field on the email. When no fallback exists, the email is left
            // untouched.
            var fallBackRoastedTemplate = _roastedEmailTemplateService.GetFallbackEmailTemplate(_storeContext.GetCurrentStore().Id);

            if (fallBackRoastedTemplate is null)
                return;

            // The body is assigned on every pass, whatever htmlCorrected reports.
            queuedEmail.Body = Helper.Templatify(fallBackRoastedTemplate, queuedEmail.Body, out var htmlCorrected);

            // The entity is saved back only when the layout reports a change, before the event
            // handling ends.
            if (htmlCorrected)
            {
                _queuedEmailService.UpdateQueuedEmailAsync(queuedEmail).Wait();
            }
        });
        
        return Task.CompletedTask;
    }
}
