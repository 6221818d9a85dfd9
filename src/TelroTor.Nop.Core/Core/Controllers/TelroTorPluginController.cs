using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Common;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.Core.Services;
using System;
using System.Linq;
using Nop.Core.Infrastructure;
using Nop.Core.Domain.Customers;
using Nop.Services.Stores;

namespace TelroTor.Nop.Core.Controllers
{
    /// <summary>
    /// Base controller for Nop Plugins
    /// </summary>
    public abstract class TelroTorPluginController : BasePluginController
    {

        /// <summary>
        /// A view name without "/" gives 404. Otherwise CoreHelper maps the name to an embedded
        /// view path, and core selects the core views.
        /// </summary>
        private IActionResult EmbeddedView(string viewName, bool core = false, object model = null, bool partial = false)
        {
            if (!viewName.Contains("/"))
            {
                return this.NotFound();
            }

            var fileName = CoreHelper.GetEmbeddedViewName(viewName, core);

            if (partial)
            {
                return this.PartialView(fileName, model);
            }
            else
            {
                return this.View(fileName, model);
            }
        }

        /// <summary>
        /// Takes a view name in the format Templates/x/y, Templates/x, name/x/y or name/x
        /// </summary>
        public IActionResult EmbeddedView(string viewName, object model = null, bool partial = false)
        {
            return this.EmbeddedView(viewName: viewName, core: false, model: model, partial);
        }

        /// <summary>
        /// Takes a view name in the format Templates/x/y, Templates/x, name/x/y or name/x
        /// </summary>
        public IActionResult EmbeddedCoreView(string viewName, object model = null, bool partial = false)
        {
            return this.EmbeddedView(viewName: viewName, core: true, model: model, partial);
        }

        /// <summary>
        /// Returns the admin's selected store scope, stored as a generic attribute on the current
        /// customer. TelroTorStoreController.SetActiveStore writes this same attribute.
        /// </summary>
        protected int GetActiveStoreScopeConfiguration()
        {
            // Resolved through EngineContext, so derived controllers need no constructor
            // parameters for it.
            var workContext = EngineContext.Current.Resolve<IWorkContext>();
            return EngineContext.Current.Resolve<IGenericAttributeService>().GetAttributeAsync<int>(workContext.GetCurrentCustomerAsync().Result, NopCustomerDefaults.AdminAreaStoreScopeConfigurationAttribute).Result;
        }

        /// <summary>
        /// Public so code outside the controller hierarchy can read the scope.
        /// </summary>
        public int GetActiveStoreScopeConfiguration2()
        {
            return this.GetActiveStoreScopeConfiguration();
        }
    }

    /// <summary>
    /// Base controller for Nop Plugins
    /// </summary>
    public abstract class TelroTorPluginController<T> : TelroTorPluginController where T : IModuleMeta
    {

        /// <summary>
        /// Returns true when module T is licensed for the current admin store scope. Throws when
        /// ModuleMetaLoader knows no module of type T.
        /// </summary>
        public bool ValidateLicense(IStoreService storeService = null, IWorkContext workContext = null)
        {
            var moduleMeta = ModuleMetaLoader.GetByType(typeof(T));

            if (moduleMeta == null)
            {
                throw new InvalidOperationException($"Can't find module of type {typeof(T)}");
            }
            return ModuleMetaHelper.IsLicensed(moduleMeta, this.GetActiveStoreScopeConfiguration());
        }
    }
}
