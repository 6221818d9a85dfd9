/*
 * Drives the core's admin pages and plugin members through the shared HostFixture, which sends the
 * HTTP requests and hands out services for seeding or inspecting data. Tests in the Host
 * collection share one host and xunit runs them one at a time, so settings, store scope and saved
 * licences left by one test are seen by the next. Tests therefore either put such state back or
 * assert only what holds whatever ran before.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Web.Framework.Menu;
using TelroTor.Nop;
using TelroTor.Nop.Core;
using TelroTor.Nop.Core.Domain;
using TelroTor.Nop.Core.Services;
using Xunit;

namespace TelroTor.Tests
{
    /// <summary>
    /// The core's pages and plugin members, through the example host.
    /// </summary>
    [Collection("Host")]
    public class WebTests
    {
        /// <summary>
        /// Configure page of the Email Templates module, and later tests swap its second or last
        /// segment for Nope to get a 404.
        /// </summary>
        private const string ConfigureUrl = "/TelroTorConfiguration/EmailTemplates/EmailTemplates/List";

        private readonly HostFixture _host;

        public WebTests(HostFixture host)
        {
            this._host = host;
        }

        [Fact]
        public async Task ModuleList_ShowsEmailTemplates()
        {
            var page = await this._host.Client.GetStringAsync("/TelroTorConfiguration");

            Assert.Contains("<td>Email Templates</td>", page);
            Assert.Contains("href=\"" + ConfigureUrl + "\"", page);
        }

        [Fact]
        public async Task Configure_RendersTheModulePageWithTheNoticeAnd404sWhatIsUnknown()
        {
            var page = await this._host.Client.GetStringAsync(ConfigureUrl);
            // With no licence the page still renders, showing a not-licensed notice alongside the
            // module content.
            Assert.Contains("id=\"not-licensed\"", page);
            Assert.Contains("<h2>All Templates</h2>", page);
            // A GET that carries a JSON body still gets the HTML page back.
            var json = new HttpRequestMessage(HttpMethod.Get, ConfigureUrl) { Content = new StringContent("{}", Encoding.UTF8, "application/json") };
            Assert.Contains("<h2>All Templates</h2>", await (await this._host.Client.SendAsync(json)).Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.NotFound, (await this._host.Client.GetAsync("/TelroTorConfiguration/Nope/EmailTemplates/List")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await this._host.Client.GetAsync("/TelroTorConfiguration/EmailTemplates/EmailTemplates/Nope")).StatusCode);
        }

        [Fact]
        public async Task Upload_ShowsTheFormAgainWithoutAFileAndRefusesWhatIsNoLicence()
        {
            // A post with no file shows the upload form again without an error, while a file that
            // is no licence gets the error text and nothing is saved under its contents.
            var empty = await (await this._host.Client.PostAsync("/TelroTor/License-Manager/Upload", new MultipartFormDataContent())).Content.ReadAsStringAsync();
            Assert.Contains("name=\"licenseFile\"", empty);
            Assert.DoesNotContain("upload-error", empty);

            var form = new MultipartFormDataContent { { new ByteArrayContent("no licence"u8.ToArray()), "licenseFile", "x.lic" } };
            var page = await (await this._host.Client.PostAsync("/TelroTor/License-Manager/Upload", form)).Content.ReadAsStringAsync();
            Assert.Contains("The license file is not valid.", page);
            Assert.Null(this._host.Get<IManagedLicenseService>().GetSavedLicense("no licence"));
        }

        [Fact]
        public async Task Licences_ListAnswersJsonWithoutUnreadableRowsAndDeleteKnowsIds()
        {
            Assert.Contains("Activation Center", await this._host.Client.GetStringAsync("/TelroTor/License-Manager"));
            // The row's text is no licence, so the list counts it in recordsTotal but leaves it
            // out of data, and the total is checked only as at least one because earlier tests may
            // have saved rows.
            var service = this._host.Get<IManagedLicenseService>();
            var license = new ManagedLicense { License = "unreadable" };
            service.Insert(license);

            var list = JsonDocument.Parse(await (await this._host.PostAsync("/Admin/ManagedLicense/ListLicenses")).Content.ReadAsStringAsync()).RootElement;
            Assert.True(list.GetProperty("recordsTotal").GetInt32() >= 1);
            Assert.Equal(0, list.GetProperty("data").GetArrayLength());

            // An unknown id answers 404, and a known one answers a JSON null body and removes the
            // row.
            Assert.Equal(HttpStatusCode.NotFound, (await this._host.PostAsync("/Admin/ManagedLicense/DeleteLicense", ("id", "999999"))).StatusCode);
            var deleted = await this._host.PostAsync("/Admin/ManagedLicense/DeleteLicense", ("id", license.Id.ToString()));
            Assert.Equal("null", await deleted.Content.ReadAsStringAsync());
            Assert.Null(service.GetById(license.Id));
        }

        [Fact]
        public async Task StoreSelector_ChangesTheScopeThatConfigureReads()
        {
            // A local returnUrl is kept in the redirect, and the chosen store then shows as
            // selected.
            var response = await this._host.PostAsync("/TelroTorStore/StoreSelector", ("ActiveStoreId", "1"), ("returnUrl", ConfigureUrl));
            Assert.Equal(ConfigureUrl, response.Headers.Location.OriginalString);
            Assert.Contains("<option value=\"1\" selected=\"selected\">", await this._host.Client.GetStringAsync(ConfigureUrl));

            // An off-site returnUrl is replaced by /Admin, and store 999 leaves the selection on
            // store 1.
            var offSite = await this._host.PostAsync("/TelroTorStore/StoreSelector", ("ActiveStoreId", "999"), ("returnUrl", "http://elsewhere.example/"));
            Assert.Equal("/Admin", offSite.Headers.Location.OriginalString);
            Assert.Contains("<option value=\"1\" selected=\"selected\">", await this._host.Client.GetStringAsync(ConfigureUrl));

            // The scope attribute goes back to 0 so that later tests in the collection do not
            // inherit store 1.
            var admin = await this._host.Get<IWorkContext>().GetCurrentCustomerAsync();
            await this._host.Get<IGenericAttributeService>().SaveAttributeAsync(admin, NopCustomerDefaults.AdminAreaStoreScopeConfigurationAttribute, 0);
        }

        [Fact]
        public async Task AdminMenu_BuildsOneTelroTorNode()
        {
            var core = ModuleMetaLoader.GetModuleInstances().OfType<TelroTorCore>().Single();
            var root = new SiteMapNode();
            // A second call on the same root must not add a second TelroTor node.
            await core.ManageSiteMapAsync(root);
            await core.ManageSiteMapAsync(root);

            var node = Assert.Single(root.ChildNodes);
            Assert.Equal("TelroTor", node.SystemName);
            // The first four children come in this order, and the Email Templates node has a
            // single child pointing at the configure page with a ~ prefix, which also shows on the
            // admin page.
            Assert.Equal(new[] { "All Plugins", "Email Templates", "Activation Center", "Help" }, node.ChildNodes.Take(4).Select(x => x.Title));
            var allTemplates = Assert.Single(node.ChildNodes[1].ChildNodes);
            Assert.Equal("All Templates", allTemplates.Title);
            Assert.Equal("~" + ConfigureUrl, allTemplates.Url);
            Assert.Contains("All Templates", await this._host.Client.GetStringAsync("/Admin"));
        }

        [Fact]
        public async Task Widgets_NameTheSwissWidgetAndTheReloadKeyReinstallsResources()
        {
            // Every widget zone gets the same view component name.
            Assert.Equal("SwissWidgetComponent", ModuleMetaLoader.GetModuleInstances().OfType<TelroTorCore>().Single().GetWidgetViewComponentName("any"));
            var settings = this._host.Get<ISettingService>();
            var localization = this._host.Get<ILocalizationService>();
            // With the release setting and one resource removed, a plain /Admin request does not
            // restore the resource, and GetResourceAsync returns the key itself.
            await settings.DeleteSettingAsync(await settings.GetSettingAsync("TelroTor.Nop.Release"));
            await localization.DeleteLocaleResourceAsync("TelroTor.Core.Fields.SelectStore");

            await this._host.Client.GetStringAsync("/Admin");
            Assert.Equal("TelroTor.Core.Fields.SelectStore", await localization.GetResourceAsync("TelroTor.Core.Fields.SelectStore"));

            // Only the reload query key brings the resource back and writes release 1.
            await this._host.Client.GetStringAsync("/Admin?__reload_locale_resources__=");
            Assert.Equal("Store scope", await localization.GetResourceAsync("TelroTor.Core.Fields.SelectStore"));
            Assert.Equal(1, await settings.GetSettingByKeyAsync<int>("TelroTor.Nop.Release"));
        }

        [Fact]
        public async Task Feed_RendersFromCachedSettingsAndNothingWhenEmpty()
        {
            var settings = this._host.Get<ISettingService>();
            // A current last-updated time is stored with the feed JSON, and each update is
            // expected as a link on its title followed by its description.
            await settings.SetSettingAsync<DateTime?>("ROASTED_FEED_LAST_UPDATED", DateTime.UtcNow);
            await settings.SetSettingAsync("ROASTED_FEED_CONTENT", "{\"Success\":true,\"Updates\":[{\"Title\":\"New module\",\"Url\":\"http://vendor.example/new\",\"Description\":\"Out now\"}]}");
            Assert.Contains("<a href=\"http://vendor.example/new\">New module</a>: Out now", await this._host.Client.GetStringAsync("/TelroTorConfiguration"));

            // With empty content the feed block is left out of the page.
            await settings.SetSettingAsync("ROASTED_FEED_CONTENT", "");
            Assert.DoesNotContain("id=\"feed\"", await this._host.Client.GetStringAsync("/TelroTorConfiguration"));
        }
    }
}
