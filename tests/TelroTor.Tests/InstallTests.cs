/*
 * Exercises the TelroTor plugins inside the shared example host: uninstall and install through the
 * admin endpoint, the database upgrade flow, the license and layout services, module metadata and
 * incremental locale resources. Checks mix the host's in-memory services, resolved from the
 * fixture, with table and migration-row counts queried directly in MariaDB. Each install test
 * uninstalls first and installs last, and two tests restore what they change in finally blocks, so
 * the shared host stays usable for the others.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotEntity;
using Nop.Core.Domain.Stores;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Stores;
using TelroTor.Nop;
using TelroTor.Nop.Core;
using TelroTor.Nop.Core.Domain;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.Core.Services;
using TelroTor.Nop.Core.Services.External;
using TelroTor.Nop.EmailTemplates;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Controllers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Services;
using Xunit;

namespace TelroTor.Tests
{
    /// <summary>
    /// Install, upgrade, the module API and the services, against MariaDB.
    /// </summary>
    [Collection("Host")]
    public class InstallTests
    {
        private readonly HostFixture _host;

        public InstallTests(HostFixture host)
        {
            this._host = host;
        }

        /// <summary>
        /// install.ToString() posts True or False; a completed request is expected to redirect to
        /// /Admin.
        /// </summary>
        private async Task InstallFromAdmin(string systemName, bool install)
        {
            var response = await this._host.PostAsync("/Admin/Home/Install", ("systemName", systemName), ("install", install.ToString()));
            Assert.Equal("/Admin", response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task Core_UninstallThenInstallFromAdmin()
        {
            var settings = this._host.Get<ISettingService>();
            var localization = this._host.Get<ILocalizationService>();
            // Counts the migration rows DotEntity keeps for one context key, which shows whether a
            // plugin's schema is applied.
            const string versions = "SELECT COUNT(*) FROM __DotEntityVersions WHERE ContextKey = @value";

            await this.InstallFromAdmin("TelroTor.Nop.Core", false);
            Assert.False(this._host.TableExists("ManagedLicense"));
            Assert.Equal(0, this._host.Count(versions, "TelroTor.Nop"));
            // A missing resource reads back as its own key in the host's localization service, so
            // this shows the resources were removed.
            Assert.Equal("TelroTor.Core.Fields.SelectStore", await localization.GetResourceAsync("TelroTor.Core.Fields.SelectStore"));
            Assert.Null(await settings.GetSettingAsync("TelroTor.Nop.Release"));

            await this.InstallFromAdmin("TelroTor.Nop.Core", true);
            Assert.True(this._host.TableExists("ManagedLicense"));
            // A fresh install is expected to record exactly one migration row and release 1.
            Assert.Equal(1, this._host.Count(versions, "TelroTor.Nop"));
            Assert.Equal("Store scope", await localization.GetResourceAsync("TelroTor.Core.Fields.SelectStore"));
            Assert.Equal(1, await settings.GetSettingByKeyAsync<int>("TelroTor.Nop.Release"));
        }

        [Fact]
        public async Task EmailTemplates_InstallSeedsOneDefaultLayoutPerStoreForAllItsTemplates()
        {
            var settings = this._host.Get<ISettingService>();
            const string versions = "SELECT COUNT(*) FROM __DotEntityVersions WHERE ContextKey = @value";

            await this.InstallFromAdmin("TelroTor.Nop.EmailTemplates", false);
            Assert.False(this._host.TableExists("RoastedEmailTemplate"));
            Assert.Equal(0, this._host.Count(versions, "TelroTor.Nop.EmailTemplates"));
            Assert.Null(await settings.GetSettingAsync("TelroTor.Nop.EmailTemplates.Release"));
            Assert.Equal("TelroTor.Nop.RoastedEmailTemplates.Fields.TemplateName", await this._host.Get<ILocalizationService>().GetResourceAsync("TelroTor.Nop.RoastedEmailTemplates.Fields.TemplateName"));

            await this.InstallFromAdmin("TelroTor.Nop.EmailTemplates", true);
            Assert.Equal(1, this._host.Count(versions, "TelroTor.Nop.EmailTemplates"));
            Assert.Equal(1, await settings.GetSettingByKeyAsync<int>("TelroTor.Nop.EmailTemplates.Release"));
            var layouts = EntitySet<RoastedEmailTemplate>.Select().ToList();
            foreach (var store in await this._host.Get<IStoreService>().GetAllStoresAsync())
            {
                var layout = Assert.Single(layouts, x => x.Store == store.Id);
                Assert.Equal("Default", layout.Name);
                Assert.Contains("%Message.Content%", layout.EmailTemplate);
                var templateIds = (await this._host.Get<IMessageTemplateService>().GetAllMessageTemplatesAsync(store.Id)).Select(x => x.Id);
                // Assert.Equal compares the sequences in order, so ApplyToIds must list the
                // store's message template ids in the order the service returns them.
                Assert.Equal(templateIds, CoreHelper.DataDeserializeToIntegerList(layout.ApplyToIds));
            }
        }

        [Fact]
        public async Task Upgrade_RedirectsWhileRequiredAndUpgradeDatabaseEndsIt()
        {
            var settings = this._host.Get<ISettingService>();
            // Removing the stored release makes the module report an upgrade as required; if the
            // setting is already absent, GetSettingAsync gives null and removing null changes
            // nothing.
            await settings.DeleteSettingAsync(await settings.GetSettingAsync("TelroTor.Nop.EmailTemplates.Release"));
            var module = ModuleMetaLoader.GetModuleInstances().OfType<EmailTemplateModule>().Single();
            Assert.True(module.IsDatabaseUpgradeRequired());

            var response = await this._host.Client.GetAsync("/TelroTorConfiguration/EmailTemplates/EmailTemplates/List");
            // While an upgrade is required, module pages redirect to the upgrade page with a
            // redirectUrl query.
            Assert.StartsWith("/TelroTor/Upgrade?redirectUrl=", response.Headers.Location.OriginalString);
            Assert.Contains("Upgrade database", await this._host.Client.GetStringAsync(response.Headers.Location));

            var page = await (await this._host.PostAsync("/Admin/TelroTor/UpgradeDatabase", ("redirectUrl", "/TelroTorConfiguration"))).Content.ReadAsStringAsync();
            Assert.Contains("The database is up to date", page);
            Assert.False(module.IsDatabaseUpgradeRequired());

            // 0.5m is stored as the text 0.5, a release below the one the module expects, so an
            // upgrade is required again and UpdateDatabaseToLatestVersion ends it without any
            // request.
            await settings.SetSettingAsync("TelroTor.Nop.EmailTemplates.Release", 0.5m);
            Assert.True(module.IsDatabaseUpgradeRequired());
            module.UpdateDatabaseToLatestVersion();
            Assert.False(module.IsDatabaseUpgradeRequired());
        }

        [Fact]
        public async Task ManagedLicenseService_FindsTheExactTextAndLoaderRefusesIt()
        {
            var service = this._host.Get<IManagedLicenseService>();
            // A fresh Guid makes the text unique, so the lookups below cannot hit a row left by
            // another run.
            var license = new ManagedLicense { License = "Licence text " + Guid.NewGuid() };
            service.Insert(license);
            try
            {
                Assert.Equal(license.Id, service.GetSavedLicense(license.License).Id);
                // The lookup is expected to match case exactly: the upper-cased text finds
                // nothing.
                Assert.Null(service.GetSavedLicense(license.License.ToUpperInvariant()));

                await new LicenseLoaderTask().ExecuteAsync();
                // Running the loader task with this text saved is expected to leave LicenseGuids
                // empty.
                Assert.Empty(LicenseLoaderTask.LicenseGuids);
            }
            finally
            {
                // Deleting in finally keeps the row out of the shared database even when an
                // assertion fails.
                service.Delete(license);
            }

            Assert.Null(service.GetById(license.Id));
        }

        [Fact]
        public void RoastedEmailTemplateService_SavesListsPerStoreFindsFallbackAndDeletes()
        {
            var service = this._host.Get<IRoastedEmailTemplateService>();
            var fallback = new RoastedEmailTemplate { Name = "Fallback", EmailTemplate = "%Message.Content%", Store = 1, UseAsFallbackTemplate = true };
            // This layout belongs to another store id, so it must appear only in the unfiltered
            // list, and that store has no fallback layout.
            var other = new RoastedEmailTemplate { Name = "Other store", EmailTemplate = "%Message.Content%", Store = 77 };
            service.SaveEmailTemplate(fallback);
            service.SaveEmailTemplate(other);

            Assert.Contains(service.GetAllEmailTemplates(1), x => x.Id == fallback.Id);
            Assert.DoesNotContain(service.GetAllEmailTemplates(1), x => x.Id == other.Id);
            Assert.Contains(service.GetAllEmailTemplates(), x => x.Id == other.Id);
            Assert.Equal(fallback.Id, service.GetFallbackEmailTemplate(1).Id);
            Assert.Null(service.GetFallbackEmailTemplate(77));

            fallback.Name = "Renamed";
            // A second save of the same object is expected to change the stored name under its Id.
            service.SaveEmailTemplate(fallback);
            Assert.Equal("Renamed", service.GetAllEmailTemplates(1).Single(x => x.Id == fallback.Id).Name);

            service.DeleteEmailTemplate(fallback);
            service.DeleteEmailTemplate(other);
            Assert.Null(service.GetEmailTemplate(fallback.Id));
            // This holds only while no other layout of store 1 is marked as fallback.
            Assert.Null(service.GetFallbackEmailTemplate(1));
        }

        [Fact]
        public async Task StoreInsertedEventConsumer_GivesANewStoreADefaultLayout()
        {
            await this._host.PostAsync("/Admin/Home/AddStore", ("name", "Second store"), ("storeUrl", "http://second.example/"));
            // The new store is taken as the last one listed, since the host's store service
            // appends stores and numbers them in insertion order.
            var store = (await this._host.Get<IStoreService>().GetAllStoresAsync()).Last();

            // The layout comes from a handler of the store-inserted event that the store service
            // publishes after adding the store.
            var layout = EntitySet<RoastedEmailTemplate>.Where(x => x.Store == store.Id).SelectSingle();
            Assert.Equal("Default", layout.Name);
            Assert.Equal(3, CoreHelper.DataDeserializeToIntegerList(layout.ApplyToIds).Count);
        }

        [Fact]
        public void ModuleMetaLoader_AnswersInstalledActiveAndPerStore()
        {
            Assert.True(ModuleMetaLoader.IsModuleInstalled("EmailTemplates"));
            Assert.False(ModuleMetaLoader.IsModuleInstalled("Nope"));
            Assert.Null(ModuleMetaLoader.Get("Nope"));
            Assert.IsType<ModuleMeta>(ModuleMetaLoader.GetByType(typeof(ModuleMeta)));
            Assert.Equal("then", ModuleMetaHelper.IfActive("EmailTemplates", () => "then", () => "else"));
            Assert.Equal("else", ModuleMetaHelper.IfActive("Nope", () => "then", () => "else"));
            // A controller built with null dependencies is expected to report no valid license.
            Assert.False(new EmailTemplatesController(null, null, null).ValidateLicense());

            var descriptor = ModuleMetaLoader.Get("EmailTemplates").AssociatedDescriptor;
            // Limiting the module to store 2 makes it inactive for store 1 only; the finally block
            // clears the list so other tests see the module unrestricted.
            descriptor.LimitedToStores.Add(2);
            try
            {
                Assert.False(ModuleMetaLoader.IsModuleActive("EmailTemplates", 1));
                Assert.True(ModuleMetaLoader.IsModuleActive("EmailTemplates", 2));
                // Module info for store 1 reports it installed but neither active, because of the
                // limit above, nor licensed.
                var module = Assert.Single(ModuleMetaLoader.GetModulesWithInstallationInfo(1).Modules);
                Assert.Equal("Email Templates", module.Title);
                Assert.True(module.Installed);
                Assert.False(module.Active);
                Assert.False(module.Licensed);
            }
            finally
            {
                descriptor.LimitedToStores.Clear();
            }
        }

        [Fact]
        public async Task LocalizationReader_AppliesOnlyEntriesAboveTheStoredRelease()
        {
            // Writes the resource file into the test output folder under
            // Plugins/Incremental.Test/Install, where InstallLocaleResources is expected to look
            // for it.
            var directory = Path.Combine(AppContext.BaseDirectory, "Plugins", "Incremental.Test", "Install");
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "resources.en.xml"), "<Language>" +
                "<LocaleResource Name=\"Incremental.One\" Release=\"1\"><Value>One</Value></LocaleResource>" +
                "<LocaleResource Name=\"Incremental.Two\" Release=\"2\"><Value>Two</Value></LocaleResource></Language>");
            var settings = this._host.Get<ISettingService>();
            var localization = this._host.Get<ILocalizationService>();
            await settings.SetSettingAsync("Incremental.Release", 1);

            // With stored release 1 and target 2, only entries whose Release is above 1 are
            // applied: Two gets its value, One stays missing and reads as its key, and the stored
            // release moves to 2.
            ModuleMetaLoader.GetModuleInstances().OfType<TelroTorCore>().Single().InstallLocaleResources("Incremental.Test", "Incremental.Release", 2);

            Assert.Equal("Incremental.One", await localization.GetResourceAsync("Incremental.One"));
            Assert.Equal("Two", await localization.GetResourceAsync("Incremental.Two"));
            Assert.Equal(2, await settings.GetSettingByKeyAsync<int>("Incremental.Release"));
        }
    }
}
