/*
 * Admin endpoints to list, upload and delete stored license files. An upload is read as UTF-8 text
 * and passes a fixed series of checks: it is not already stored, ShellManager can parse it against
 * the public key context name, it has not expired, and it was issued to a host matching at least
 * one store URL. The first failing check shows the upload view again with an error message. Only a
 * license that passes every check is inserted as a ManagedLicense, after which the admin is
 * redirected to the license list route.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Stores;
using Nop.Web.Framework;
using Nop.Web.Framework.Models.Extensions;
using Nop.Web.Framework.Mvc;
using Nop.Web.Framework.Mvc.Filters;
using TelroTor.Nop.Core.Constants;
using TelroTor.Nop.Core.Domain;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.Core.Models;
using TelroTor.Nop.Core.Services;
using TelroTor.Shell;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace TelroTor.Nop.Core.Controllers
{
    [Area(AreaNames.Admin)]
    public class ManagedLicenseController : TelroTorPluginController
    {

        private readonly IManagedLicenseService _managedLicenseService;

        private readonly IStoreService _storeService;

        private readonly IWorkContext _workContext;
        private readonly IStoreContext _storeContext;

        public ManagedLicenseController(
            IManagedLicenseService managedLicenseService,
            IStoreService storeService,
            IWorkContext workContext,
            IStoreContext storeContext)
        {
            this._managedLicenseService = managedLicenseService;
            this._storeService = storeService;
            this._workContext = workContext;
            this._storeContext = storeContext;
        }

        [AuthorizeAdmin]
        public IActionResult List()
        {
            return this.EmbeddedCoreView("Core/ListManagedLicenses");
        }

        [HttpPost]
        [AuthorizeAdmin]
        public IActionResult ListLicenses(ManagedLicenseRequestModel requestModel)
        {

            // The paging values from the grid request are overwritten, so every license goes into
            // a single page.
            requestModel.Start = 0;
            requestModel.Length = int.MaxValue;

            var managedLicences = this._managedLicenseService.GetManagedLicenses().ToList().ToPagedList(requestModel);

            var modelList = new ManagedLicenseListModel().PrepareToGrid(requestModel, managedLicences, () =>
            {
                // Licenses whose ToModel conversion yields null are left out of the grid rows.
                return managedLicences.Select(x => x.ToModel()).Where(x => x != null);
            });

            return this.Json(modelList);
        }

        #region Upload license

        /// <summary>
        /// The GET form; the POST overload also calls it with an error model, so validation
        /// failures appear in this same view.
        /// </summary>
        [HttpGet]
        [AuthorizeAdmin]
        public IActionResult UploadLicense(UploadLicenseModel licenseModel = null)
        {
            return this.EmbeddedCoreView("Core/UploadLicense", licenseModel);
        }

        [HttpPost]
        [AuthorizeAdmin]
        public IActionResult UploadLicense(IFormFile licenseFile)
        {
            // With no file posted, the empty form is shown again.
            if (licenseFile == null)
            {
                return this.UploadLicense();
            }

            byte[] licenseBytes;
            using (System.IO.Stream fileStream = licenseFile.OpenReadStream())
            {
                // Reads as many bytes as the upload reports as its length.
                licenseBytes = new System.IO.BinaryReader(fileStream).ReadBytes((int)licenseFile.Length);
            }
            var licenseText = Encoding.UTF8.GetString(licenseBytes);

            // The duplicate check runs on the raw text, before any parsing.
            var savedLicense = this._managedLicenseService.GetSavedLicense(licenseText);
            if (savedLicense != null)
            {
                return this.UploadLicense(new UploadLicenseModel
                {
                    ErrorText = "The license has already been uploaded previously",
                    IsError = true
                });
            }

            ShellLicense shellLicense;
            // The parsed license is used only when TryParse returns true.
            bool hasValidLicense = ShellManager.TryParse(licenseText, CoreConstants.PublicKeyContextName, out shellLicense);
            if (!hasValidLicense)
            {
                return this.UploadLicense(new UploadLicenseModel
                {
                    ErrorText = "The license file is not valid. Make sure that the license you are trying to upload is downloaded from TelroTor official website",
                    IsError = true
                });
            }

            if (shellLicense.HasExpired)
            {
                return this.UploadLicense(new UploadLicenseModel
                {
                    ErrorText = "The license has expired. Please visit http://www.vendor.example to renew or purchase the license.",
                    IsError = true
                });
            }

            var currentStoresTask = this._storeService.GetAllStoresAsync();

            var currentStores = currentStoresTask.Result;

            var isValidDomain = false;
            // One store whose URL shares a host with IssuedTo is enough; the flag is never reset
            // once it is set.
            foreach (var store in currentStores)
            {
                if (CoreHelper.DoDomainsHaveSameHosts(store.Url, shellLicense.IssuedTo))
                {
                    isValidDomain = true;
                }
            }

            if (!isValidDomain)
            {
                return this.UploadLicense(new UploadLicenseModel
                {
                    ErrorText = "The license was not issued to any of your domains. Please visit http://www.vendor.example to purchase a new license for this domain. If you own a multi-domain license, visit your TelroTor Account to download license for your domain",
                    IsError = true
                });
            }
            // Only the raw text is stored; the parsed details are not kept.
            ManagedLicense license = new ManagedLicense()
            {
                License = licenseText
            };
            this._managedLicenseService.Insert(license);

            return this.Redirect(base.Url.RouteUrl("RoastedNopPluginListLicenses"));
        }

        [HttpPost]
        [AuthorizeAdmin]
        public IActionResult DeleteLicense(int id)
        {
            // An unknown id gives 404; a successful delete returns an empty JSON result.
            ManagedLicense license = this._managedLicenseService.GetById(id);
            if (license == null)
            {
                return this.NotFound();
            }
            this._managedLicenseService.Delete(license);

            return new NullJsonResult();
        }
        #endregion
    }
}
