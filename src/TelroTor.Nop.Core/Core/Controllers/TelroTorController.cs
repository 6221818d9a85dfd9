/*
 * Admin pages for module configuration and database upgrades. Configure and ConfigureModules first
 * redirect to the upgrade route when CoreHelper reports a pending database upgrade, passing the
 * current URL so the admin can be sent back. Configure looks up a module by name and one of its
 * routes by controller and action name, returning 404 if either is missing. It marks the model
 * expired when the module is not licensed for the active store scope. UpgradeDatabase upgrades
 * each module instance and then shows the Upgrade page, whose success flag is computed after that
 * work.
 */
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.Core.Models;
using TelroTor.Nop.Core.Services;
using System.Linq;
using static TelroTor.Nop.Core.ModuleMetaLoader;

namespace TelroTor.Nop.Core.Controllers
{
    [Area(AreaNames.Admin)]
    public class TelroTorController : TelroTorPluginController
    {
        #region Configuration

        [AuthorizeAdmin]
        public IActionResult Configure(string moduleName, string controllerName, string actionName)
        {
            IModuleMeta module = ModuleMetaLoader.Get(moduleName);
            if (module == null)
            {
                return this.NotFound();
            }

            if (CoreHelper.IsDatebaseUpgradeRequired())
            {
                return this.RedirectToRoute("TelroTorDatabaseUpgrade", new { redirectUrl = Request.GetEncodedUrl() });
            }

            var routeInfo = module.GetModuleRoutes().FirstOrDefault(x => x.ActionName == actionName && x.ControllerName == controllerName);
            if (routeInfo == null)
            {
                return this.NotFound();
            }
            // The store scope is read from the current customer's generic attribute and feeds both
            // the license check and the view model.
            var activeStoreScopeConfiguration = this.GetActiveStoreScopeConfiguration();

            ConfigurationModel model = new ConfigurationModel
            {
                ModuleName = moduleName,
                ActionName = actionName,
                ControllerName = controllerName,
                RouteValueDictionary = routeInfo.RouteValueDictionary,
                Expired = !ModuleMetaHelper.IsLicensed(module, activeStoreScopeConfiguration),
                ActiveStoreScope = activeStoreScopeConfiguration,
                ModuleNameFormatted = module.ModuleNameFormatted
            };

            return this.EmbeddedCoreView("Core/Configure", model);
        }



        #endregion

        #region Upgrade

        [AuthorizeAdmin]
        public IActionResult ConfigureModules()
        {
            if (CoreHelper.IsDatebaseUpgradeRequired())
            {
                return this.RedirectToRoute("TelroTorDatabaseUpgrade", new { redirectUrl = Request.GetEncodedUrl() });
            }

            var modules = ModuleMetaLoader.GetModulesWithInstallationInfo(this.GetActiveStoreScopeConfiguration());
            return this.EmbeddedCoreView("Core/Modules", modules);
        }

        [AuthorizeAdmin]
        public IActionResult Upgrade(string redirectUrl)
        {
            // A null or empty redirect falls back to the modules list route.
            if (string.IsNullOrEmpty(redirectUrl))
            {
                redirectUrl = Url.RouteUrl("TelroTorModules");
            }
            // Success is true only if no upgrade is still pending when the page is built.
            var model = new UpgradeModel
            {
                Success = !CoreHelper.IsDatebaseUpgradeRequired(),
                RedirectUrl = redirectUrl
            };
            return this.EmbeddedCoreView("Core/Upgrade", model);
        }

        [AuthorizeAdmin]
        [HttpPost]
        public IActionResult UpgradeDatabase(string redirectUrl)
        {
            var modules = ModuleMetaLoader.GetModuleInstances();

            // Each module brings its own schema up to date, in the order GetModuleInstances
            // returns them.
            foreach (var module in modules)
            {
                module.UpdateDatabaseToLatestVersion();
            }

            // Reuses the GET handler, so the same page reports whether anything is still pending.
            return this.Upgrade(redirectUrl);

        }

        #endregion


    }
}
