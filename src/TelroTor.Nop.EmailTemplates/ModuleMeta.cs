/*
 * Describes the Email Templates module to the TelroTor host. It publishes the module's routes and
 * names, and it seeds the module's data on install. InstallAsync resolves services from the engine
 * container. It then writes one "Default" RoastedEmailTemplate per store, whose ApplyToIds covers
 * every message template of that store, so each store starts with a layout bound to all its
 * emails. StoreInsertedEventConsumer produces the same record shape for stores created after
 * install.
 */
using System.Collections.Generic;
using DotEntity;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using TelroTor.Nop.Core;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.Core.Models;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates;

public sealed class ModuleMeta: IModuleMeta
{
    /// <summary>
    /// Builds two routes on the EmailTemplates controller: the visible List route and the
    /// EditTemplate route, which is flagged not visible. Both routes pin the controller namespace
    /// and use the empty area.
    /// </summary>
    public IList<ModuleRouteInfo> GetModuleRoutes()
    {
        var result = new List<ModuleRouteInfo>();
        result.Add(new ModuleRouteInfo()
        {
            RouteName = "EmailTemplatesList",
            Title = "All Templates",
            ActionName = "List",
            ControllerName = "EmailTemplates",
            RouteValueDictionary = new RouteValueDictionary
            {
                {"Namespaces", new string[]{"TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Controllers"}},
                {"area", ""}
            },
            Visible = true
        });
        result.Add(new ModuleRouteInfo()
        {
            RouteName = "EmailTemplateEditor",
            ActionName = "EditTemplate",
            ControllerName = "EmailTemplates",
            RouteValueDictionary = new()
            {

                { "Namespaces", new string[] {"TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Controllers"} },
                { "area", "" }
            },
            Visible = false

        });

        return result;
    }
    public string ModuleName { get; } = EmailTemplateModule.ModuleName;
    public string ModuleNameFormatted { get; } = EmailTemplateModule.ModuleNameFormatted;
    
    public Task InstallAsync()
    {
       var messageTemplateService = EngineContext.Current.Resolve<IMessageTemplateService>();
       var storeService = EngineContext.Current.Resolve<IStoreService>();
       var stores =  storeService.GetAllStoresAsync().Result;

       // Rows are collected first and inserted together in one EntitySet call after the loop.
       var roastedTemplatesToAdd = new List<RoastedEmailTemplate>();

       var defaultTemplate = Helper.GetDefaultEmailTemplate();

       foreach (var store in stores)
       {
           // These are the ids of all message templates the service returns for this store. They
           // are serialized into ApplyToIds, which RoastedEmailTemplateWorkflowMessageService
           // later deserializes to match a template by id.
           var applyToEmailTemplates = messageTemplateService.GetAllMessageTemplatesAsync(store.Id).Result.Select(x => x.Id).ToList();
           var roastedTemplate = new RoastedEmailTemplate()
           {
               EmailTemplate = defaultTemplate,
               Name = "Default",
               Store = store.Id,
               ApplyToIds = CoreHelper.DataSerialize(applyToEmailTemplates)
           };
           roastedTemplatesToAdd.Add(roastedTemplate);
       }
       
       EntitySet<RoastedEmailTemplate>.Insert(roastedTemplatesToAdd.ToArray());

       return Task.CompletedTask;
    }

    public Task UninstallAsync()
    {
        return Task.CompletedTask;
    }
    
    public WidgetZoneModel GetWidgetZoneModel()
    {
        // No widget zone model is supplied; callers receive null.
        return null;
    }

    public PluginDescriptor AssociatedDescriptor { get; set; }
}
