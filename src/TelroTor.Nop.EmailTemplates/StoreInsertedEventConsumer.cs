/*
 * Gives each newly created store the same starting layout that installation gives existing stores.
 * This is one "Default" RoastedEmailTemplate with the default markup, whose ApplyToIds holds every
 * message template id the service returns for the new store at that moment.
 */
using System.Linq;
using System.Threading.Tasks;
using DotEntity;
using Nop.Core.Domain.Stores;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Services.Messages;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates;

public class StoreInsertedEventConsumer: IConsumer<EntityInsertedEvent<Store>>
{
    private readonly IMessageTemplateService _messageTemplateService;

    public StoreInsertedEventConsumer(IMessageTemplateService messageTemplateService)
    {
        _messageTemplateService = messageTemplateService;
    }
    
    public Task HandleEventAsync(EntityInsertedEvent<Store> eventMessage)
    {
        var store = eventMessage.Entity;
        
        // Message templates added to the store afterwards are not in this serialized list.
        var applyToEmailTemplates = _messageTemplateService.GetAllMessageTemplatesAsync(store.Id).Result.Select(x => x.Id).ToList();
        
        EntitySet<RoastedEmailTemplate>.Insert(new RoastedEmailTemplate()
        {
            EmailTemplate = Helper.GetDefaultEmailTemplate(),
            Name = "Default",
            Store = store.Id,
            ApplyToIds = CoreHelper.DataSerialize(applyToEmailTemplates)
        });
        return Task.CompletedTask;
    }
}
