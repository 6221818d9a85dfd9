/*
 * The core TelroTor plugin. It adds this plugin's identity, its single database version and its
 * release number to the install and upgrade flow of TelroTorPlugin. As a widget plugin, it reports
 * the widget zones of all active modules for the current store and can reinstall locale resources
 * on request. As an admin menu plugin, it finds or creates a shared "TelroTor" node and fills it
 * with the module list, one node per installed module, the license manager and help.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Web.Framework.Menu;
using TelroTor.Nop.Core;
using TelroTor.Nop.Core.Controllers;
using TelroTor.Nop.Core.Services;
using System.Threading.Tasks;
using DotEntity;
using DotEntity.Versioning;
using TelroTor.Nop.Core.Constants;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.Core.Versions;
using System.Linq;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using Nop.Web.Framework.Infrastructure.Extensions;
using TelroTor.Nop.Core.Domain;
using TelroTor.Nop.Core.Models;
using TelroTor.Nop.Core.Services.External;

namespace TelroTor.Nop
{ 
    public class TelroTorCore : TelroTorPlugin,IWidgetPlugin,IAdminMenuPlugin
    {

        private readonly IStoreContext _storeContext;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IPermissionService _permissionService;



       
     
       
        /// <summary>
        /// The store context goes both to the base class and to a field of its own here. The
        /// accessor and permission service are used only for the locale reload check.
        /// </summary>
        public TelroTorCore(IStoreContext storeContext, ISettingService settingService,
            ILocalizationReaderService localizationReaderService,IHttpContextAccessor httpContextAccessor,
             INopFileProvider nopFileProvider, ILocalizationService localizationService, IPermissionService permissionService) :
            base(settingService, localizationReaderService, nopFileProvider, localizationService,storeContext)
        {
            _storeContext = storeContext;
            _httpContextAccessor = httpContextAccessor;
            _permissionService = permissionService;

        }

       

        /// <summary>
        /// This key names the DotEntity version context and is the prefix of the stored release
        /// setting.
        /// </summary>
        public override string ContextKey => "TelroTor.Nop";
        public override string PluginOutputDirectoryName => "TelroTor.Nop.Core";
        /// <summary>
        /// A new array is built on each read, so every access returns fresh version objects.
        /// </summary>
        public override IDatabaseVersion[] DatabaseVersions => new IDatabaseVersion[]
        {

           new Initialv100()
        };




        public override decimal ReleaseNumber => 1;

        public  bool HideInWidgetList => true;

        public Task<IList<string>> GetWidgetZonesAsync()
        {

            // A request of someone who may manage plugins, carrying this query key, reinstalls the
            // locale resources during widget-zone lookup, whatever the key's value.
            if (_httpContextAccessor.HttpContext.Request.Query.ContainsKey("__reload_locale_resources__") &&
                _permissionService.AuthorizeAsync(StandardPermissionProvider.ManagePlugins).Result)
            {
                InstallLocaleResources();
            }

            // Unlike the base GetWidgetZones, which keeps only this plugin's own modules, this
            // collects zones from every active module with a widget model for the current store,
            // with duplicates removed.
            return Task.FromResult((IList<string>)ModuleMetaLoader.GetModulesWithInstallationInfo(_storeContext.GetCurrentStore().Id).Modules.Where(x=>x.Active && x.WidgetZoneModel!=null).SelectMany(x=>x.WidgetZoneModel.WidgetZones).Distinct().ToList());

        }

      

        public void GetConfigurationRoute(out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            // The configuration and display routes both target the SwissKnife controller. The
            // namespace value points at this assembly's controllers.
            controllerName = "SwissKnife";
            actionName = "Configure";
            routeValues = new RouteValueDictionary()
            {
               {"Namespaces", "TelroTor.Nop.Core.Controllers"},
                

            };
        }

        public void GetDisplayWidgetRoute(string widgetZone, out string actionName, out string controllerName, out RouteValueDictionary routeValues)
        {
            controllerName = "SwissKnife";
            actionName = "DisplayWidget";
            routeValues = new RouteValueDictionary()
            {
                {"Namespaces", "TelroTor.Nop.Core.Controllers"},

            };
        }

        /// <summary>
        /// Reuses an existing "TelroTor" node when one is present, so several plugins share one
        /// top-level menu entry instead of each adding its own.
        /// </summary>
        public Task ManageSiteMapAsync(SiteMapNode rootNode)
        {

            var sysNode = rootNode.ChildNodes.FirstOrDefault(x => x.SystemName == "TelroTor");

            if (sysNode == null)
            {
                sysNode = new SiteMapNode()
                {
                    ActionName = "",
                    ControllerName = "",
                    IconClass = "fa fa-sort-alpha-down",
                    SystemName = "TelroTor",
                    Title = "TelroTor",
                    Visible = true,
                   
                };

                rootNode.ChildNodes.Add(sysNode);
            }

            // Child entries are added to the shared node on each call. Whether the node was found
            // or created, the result is the same list of children.
            this.BuildMenuItem(sysNode);

            return Task.CompletedTask;
        }

        public bool Authenticate()
        {
            return true;
        }


        public void BuildMenuItem(SiteMapNode rootNode)
        {
           // Only modules whose plugin descriptor is marked installed get a menu entry, whether or
           // not they are active.
           var modules= ModuleMetaLoader.GetAll().Where(x=>x.AssociatedDescriptor.Installed);


            var allModules = new SiteMapNode()
            {
                Title = "All Plugins",
                Url = "~/TelroTorConfiguration",
                Visible = true,
                RouteValues = new RouteValueDictionary() { { "area", "admin" } },
                SystemName = "TelroTor.Nop",
                IconClass = "far fa-dot-circle"
            };

            rootNode.ChildNodes.Add(allModules);

            // Each module gets a node titled with its formatted name. A module with no visible
            // routes still appears, just with no children.
            foreach (var module in modules)
            {
                var moduleNode = new SiteMapNode()
                {
                    Title = module.ModuleNameFormatted,
                    Url = "",
                    Visible = true,
                    RouteValues = new RouteValueDictionary() { { "area", "admin" } },
                    IconClass = "far fa-dot-circle"
                  
                };

                // Route URLs use the module, controller and action in the same shape as
                // RouteProvider's default module pattern, and the system name comes from the same
                // three values.
                foreach (var route in module.GetModuleRoutes().Where(x=>x.Visible))
                {
                    var routeNode = new SiteMapNode()
                    {
                        Title = route.Title,
                        Visible = route.Visible,
                        Url = "~/TelroTorConfiguration/" + module.ModuleName + "/" + route.ControllerName + "/" + route.ActionName,
                        RouteValues = route.RouteValueDictionary,
                        SystemName = CoreHelper.GetMenuSystemName(module.ModuleName, route.ControllerName,route.ActionName),
                        IconClass = "far fa-circle"


                    };

                 

                    moduleNode.ChildNodes.Add(routeNode);

                   
                }



                rootNode.ChildNodes.Add(moduleNode);
            }


           

           

            // This entry links to the "TelroTor/License-Manager" route, which RouteProvider maps
            // to the ManagedLicense List action.
            var registration = new SiteMapNode()
            {
                Title = "Activation Center",
                Visible = true,
               
                Url = "~/TelroTor/License-Manager",
                RouteValues = new RouteValueDictionary() { { "area", "admin" } },
                 SystemName = "TelroTorLicenseManager",
                IconClass = "far fa-dot-circle"
                 
            };

       
            rootNode.ChildNodes.Add(registration);

            // Help is an absolute external link, with no system name.
            var help = new SiteMapNode()
            {
                Title = "Help",
                Visible = true,
                Url = "http://docs.example",
                RouteValues = new RouteValueDictionary() { { "area", "admin" } },
              
                IconClass = "far fa-dot-circle"
            };


            rootNode.ChildNodes.Add(help);
        }

        



     



    }
}
