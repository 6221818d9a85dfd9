/*
 * Lets an admin choose the store scope used by the plugin pages. The posted store id is saved as
 * the current customer's store-scope generic attribute, the same attribute that
 * GetActiveStoreScopeConfiguration in the base controller reads back. The browser is then
 * redirected.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Core.Domain.Customers;
using Nop.Services.Common;

namespace TelroTor.Nop.Core.Controllers
{
    [AuthorizeAdmin]
    public class TelroTorStoreController : TelroTorPluginController
    {
        #region Properties

        private readonly IStoreService _storeService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IGenericAttributeService _genericAttributeService;

        #endregion

        #region Ctor

        public TelroTorStoreController(
            IStoreService storeService,
            IStoreContext storeContext,
            IWorkContext workContext,
            IGenericAttributeService genericAttributeService)
        {
            this._storeService = storeService;
            this._storeContext = storeContext;
            this._workContext = workContext;
            this._genericAttributeService = genericAttributeService;
        }

        #endregion

        /// <summary>
        /// The action matches only when the posted form has an ActiveStoreId value.
        /// </summary>
        [HttpPost]
        [FormValueRequired("ActiveStoreId")]
        public IActionResult StoreSelector(int activeStoreId, string returnUrl)
        {
            this.SetActiveStore(activeStoreId);

            // Only local return URLs are followed; empty or external ones fall back to the admin
            // home page.
            if (string.IsNullOrEmpty(returnUrl) || !this.Url.IsLocalUrl(returnUrl))
            {
                returnUrl = this.Url.Action("Index", "Home", new { area = AreaNames.Admin });
            }

            return this.Redirect(returnUrl);
        }

        private void SetActiveStore(int storeId)
        {
            var store = this._storeService.GetStoreByIdAsync(storeId).Result;
            // An unknown store id is ignored, which leaves the previous scope in place.
            if (store != null)
            {
                this._genericAttributeService.SaveAttributeAsync(this._workContext.GetCurrentCustomerAsync().Result, NopCustomerDefaults.AdminAreaStoreScopeConfigurationAttribute, storeId).Wait();
            }
        }
    }
}
