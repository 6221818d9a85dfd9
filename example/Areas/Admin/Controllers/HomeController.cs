// The example host's admin home page (see Program.cs): what nopCommerce's admin would show of the plugins.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Messages;
using Nop.Core.Domain.Stores;
using Nop.Services.Cms;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Stores;
using Nop.Web.Framework.Menu;

namespace TelroTor.Example.Areas.Admin.Controllers
{
    /// <summary>
    /// View model for the admin home page, filled in one pass by Index; Menu is the root node that
    /// admin menu plugins add to, and the lists are read by the view as they stand.
    /// </summary>
    public class AdminHomeModel
    {
        public SiteMapNode Menu { get; set; }

        /// <summary>
        /// Zones declared by the widget plugins, each listed once even when several plugins declare
        /// it.
        /// </summary>
        public IList<string> WidgetZones { get; set; }

        /// <summary>
        /// Every plugin descriptor, installed or not, because Index loads them with
        /// LoadPluginsMode.All.
        /// </summary>
        public IList<PluginDescriptor> Plugins { get; set; }

        public IList<MessageTemplate> MessageTemplates { get; set; }

        public IList<QueuedEmail> QueuedEmails { get; set; }
    }

    /// <summary>
    /// The Admin area is matched by the areaRoute mapped in Program.cs, so this controller answers
    /// under /Admin/Home.
    /// </summary>
    [Area("Admin")]
    public class HomeController : Controller
    {
        private readonly IPluginService _pluginService;
        private readonly IStoreService _storeService;
        private readonly IStoreContext _storeContext;
        private readonly IWorkContext _workContext;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IQueuedEmailService _queuedEmailService;
        private readonly IEmailAccountService _emailAccountService;
        private readonly EmailAccountSettings _emailAccountSettings;
        private readonly IMessageTokenProvider _messageTokenProvider;
        private readonly IWorkflowMessageService _workflowMessageService;

        /// <summary>
        /// Every dependency comes from the container; EmailAccountSettings is the same instance
        /// whose DefaultEmailAccountId Program.cs sets at startup.
        /// </summary>
        public HomeController(IPluginService pluginService, IStoreService storeService, IStoreContext storeContext, IWorkContext workContext,
            IMessageTemplateService messageTemplateService, IQueuedEmailService queuedEmailService, IEmailAccountService emailAccountService,
            EmailAccountSettings emailAccountSettings, IMessageTokenProvider messageTokenProvider, IWorkflowMessageService workflowMessageService)
        {
            this._pluginService = pluginService;
            this._storeService = storeService;
            this._storeContext = storeContext;
            this._workContext = workContext;
            this._messageTemplateService = messageTemplateService;
            this._queuedEmailService = queuedEmailService;
            this._emailAccountService = emailAccountService;
            this._emailAccountSettings = emailAccountSettings;
            this._messageTokenProvider = messageTokenProvider;
            this._workflowMessageService = workflowMessageService;
        }

        /// <summary>
        /// Fills the plain lists first, then lets plugins change the model: each admin menu plugin
        /// edits Menu in place, and each widget plugin's zones are merged into WidgetZones.
        /// </summary>
        public async Task<IActionResult> Index()
        {
            var model = new AdminHomeModel
            {
                Menu = new SiteMapNode { SystemName = "Home", Title = "Home", Visible = true },
                WidgetZones = new List<string>(),
                Plugins = await this._pluginService.GetPluginDescriptorsAsync<IPlugin>(LoadPluginsMode.All),
                MessageTemplates = await this._messageTemplateService.GetAllMessageTemplatesAsync(this._storeContext.GetCurrentStore().Id),
                QueuedEmails = await this._queuedEmailService.GetAllQueuedEmailsAsync()
            };
            // No LoadPluginsMode is passed here, unlike the Plugins list above, so this can return
            // fewer descriptors than that list.
            foreach (var descriptor in await this._pluginService.GetPluginDescriptorsAsync<IAdminMenuPlugin>())
            {
                // ManageSiteMapAsync edits the shared root node, so later plugins see the nodes
                // added by earlier ones.
                await descriptor.Instance<IAdminMenuPlugin>().ManageSiteMapAsync(model.Menu);
            }

            foreach (var descriptor in await this._pluginService.GetPluginDescriptorsAsync<IWidgetPlugin>())
            {
                // Union keeps the first occurrence of each zone in order, so zones [a, b] followed
                // by [b, c] give [a, b, c]; ToList is needed because the property is an IList.
                model.WidgetZones = model.WidgetZones.Union(await descriptor.Instance<IWidgetPlugin>().GetWidgetZonesAsync()).ToList();
            }

            return this.View(model);
        }

        /// <summary>
        /// Installs or uninstalls one plugin, then returns to Index (post, redirect, get).
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Install(string systemName, bool install)
        {
            // First throws when no descriptor has that system name, so an unknown name ends the
            // request with an exception.
            var descriptor = (await this._pluginService.GetPluginDescriptorsAsync<IPlugin>(LoadPluginsMode.All)).First(x => x.SystemName == systemName);
            var plugin = descriptor.Instance<IPlugin>();
            await (install ? plugin.InstallAsync() : plugin.UninstallAsync());
            // Set only after the plugin's own step has finished, so an exception from InstallAsync
            // or UninstallAsync leaves the flag as it was.
            descriptor.Installed = install;
            return this.RedirectToAction("Index");
        }

        [HttpPost]
        public async Task<IActionResult> AddStore(string name, string storeUrl)
        {
            // The name and URL are stored as posted, with no checks.
            await this._storeService.InsertStoreAsync(new Store { Name = name, Url = storeUrl });
            return this.RedirectToAction("Index");
        }

        [HttpPost]
        public async Task<IActionResult> Send(int messageTemplateId, string toEmail)
        {
            // The sender is the account whose id Program.cs stores in DefaultEmailAccountId at
            // startup.
            var messageTemplate = await this._messageTemplateService.GetMessageTemplateByIdAsync(messageTemplateId);
            var emailAccount = await this._emailAccountService.GetEmailAccountByIdAsync(this._emailAccountSettings.DefaultEmailAccountId);
            // Store tokens are added first, then those of the current customer, and the template's
            // %...% placeholders are filled from this list.
            var tokens = new List<Token>();
            await this._messageTokenProvider.AddStoreTokensAsync(tokens, this._storeContext.GetCurrentStore(), emailAccount);
            await this._messageTokenProvider.AddCustomerTokensAsync(tokens, await this._workContext.GetCurrentCustomerAsync());
            await this._workflowMessageService.SendNotificationAsync(messageTemplate, emailAccount, 0, tokens, toEmail, null);
            return this.RedirectToAction("Index");
        }
    }
}
