/*
 * Lists, creates, edits and deletes the email layouts of the store scope that is active in the
 * admin, attaching that scope's message templates so that a layout can name the templates it
 * applies to. Both posting actions share the name EditTemplate, and the form button named save or
 * delete decides which one runs. After a save or a delete, the browser is sent back to the list
 * address under TelroTorConfiguration. Calls to the asynchronous message services are blocked on
 * with .Result.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Nop.Services.Messages;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Models.Extensions;
using TelroTor.Nop.Core.Controllers;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Models;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Services;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Controllers
{
    /// <summary>
    /// The layouts of the active store scope. Its pages are rendered inside the core's Configure page,
    /// so forms post back to that page's address.
    /// </summary>
    public class EmailTemplatesController : TelroTorPluginController<ModuleMeta>
    {
        /// <summary>
        /// Url.Content resolves the leading ~ against the application's base path.
        /// </summary>
        private const string ListUrl = "~/TelroTorConfiguration/" + EmailTemplateModule.ModuleName + "/EmailTemplates/List";

        private readonly IRoastedEmailTemplateService _roastedEmailTemplateService;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IMessageTokenProvider _messageTokenProvider;

        public EmailTemplatesController(IRoastedEmailTemplateService roastedEmailTemplateService,
            IMessageTemplateService messageTemplateService, IMessageTokenProvider messageTokenProvider)
        {
            this._roastedEmailTemplateService = roastedEmailTemplateService;
            this._messageTemplateService = messageTemplateService;
            this._messageTokenProvider = messageTokenProvider;
        }

        public IActionResult List()
        {
            var storeScope = this.GetActiveStoreScopeConfiguration();
            var messageTemplates = this._messageTemplateService.GetAllMessageTemplatesAsync(storeScope).Result;

            // Every layout of the scope on one page, as the licence list does.
            var requestModel = new RoastedEmailRequestModel { Start = 0, Length = int.MaxValue };
            // With start 0 and the largest length, the paged list holds every layout.
            var templates = this._roastedEmailTemplateService.GetAllEmailTemplates(storeScope).ToPagedList(requestModel);
            var model = new RoastedEmailListModel().PrepareToGrid(requestModel, templates, () => templates.Select(x => x.ToModel(messageTemplates)));

            return this.EmbeddedView("EmailTemplates/List", model);
        }

        public IActionResult EditTemplate(int id = 0)
        {
            var storeScope = this.GetActiveStoreScopeConfiguration();
            var messageTemplates = this._messageTemplateService.GetAllMessageTemplatesAsync(storeScope).Result;
            // An id of 0 means a new layout, so nothing is loaded.
            var template = id == 0 ? null : this._roastedEmailTemplateService.GetEmailTemplate(id);
            // A non-zero id with no stored layout gives 404 rather than an empty form.
            if (id != 0 && template == null)
            {
                return this.NotFound();
            }

            var model = template == null
                ? new RoastedEmailModel { MessageTemplates = messageTemplates, EmailTemplate = Helper.GetDefaultEmailTemplate() }
                : template.ToModel(messageTemplates);
            // Makes sure the view always gets a list, even when the stored layout has none.
            model.ApplyToIds ??= new List<int>();
            model.AllowedMessageTokens = this._messageTokenProvider.GetListOfAllowedTokensAsync().Result.ToList();
            model.ActiveStoreScope = storeScope;

            return this.EmbeddedView("EmailTemplates/EditTemplate", model);
        }

        [HttpPost]
        [FormValueRequired("save")]
        public IActionResult EditTemplate(RoastedEmailModel model)
        {
            // An id of 0 creates a layout; a non-zero id that is not found gives 404.
            var template = model.Id == 0 ? new RoastedEmailTemplate() : this._roastedEmailTemplateService.GetEmailTemplate(model.Id);
            if (template == null)
            {
                return this.NotFound();
            }

            template.Name = model.Name;
            template.EmailTemplate = model.EmailTemplate;
            template.UseAsFallbackTemplate = model.UseAsFallbackTemplate;
            // The chosen template ids are stored as one serialized value, and a missing list is
            // stored as an empty one.
            template.ApplyToIds = CoreHelper.DataSerialize((model.ApplyToIds ?? new List<int>()).ToList());
            // The store is taken from the current scope, not from the posted form, so saving while
            // in another scope moves the layout to that store.
            template.Store = this.GetActiveStoreScopeConfiguration();
            this._roastedEmailTemplateService.SaveEmailTemplate(template);

            return this.Redirect(this.Url.Content(ListUrl));
        }

        [HttpPost]
        [ActionName("EditTemplate")]
        [FormValueRequired("delete")]
        public IActionResult Delete(int id)
        {
            // The layout is loaded by id and then deleted; this action runs only when the delete
            // button was posted.
            this._roastedEmailTemplateService.DeleteEmailTemplate(this._roastedEmailTemplateService.GetEmailTemplate(id));

            return this.Redirect(this.Url.Content(ListUrl));
        }
    }
}
