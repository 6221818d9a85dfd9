/*
 * Base for TelroTor plugins. It ties nopCommerce install and uninstall to locale resources and to
 * DotEntity schema versions. A stored decimal setting, ContextKey plus ".Release", records the
 * last installed release. Locale installation adds only resources newer than that release, then
 * stores the current ReleaseNumber. Database versions are queued with DotEntity once per instance
 * before any upgrade or rollback. It also provides the widget view component name and this
 * plugin's own widget zones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotEntity;
using DotEntity.Enumerations;
using DotEntity.MySql;
using DotEntity.Providers;
using DotEntity.Versioning;
using Nop.Core;
using Nop.Core.Domain.Configuration;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using TelroTor.Nop.Core;
using TelroTor.Nop.Core.Domain;
using TelroTor.Nop.Core.Services;
using TelroTor.Nop.Core.Constants;

namespace TelroTor.Nop
{
    public abstract class TelroTorPlugin : BasePlugin
    {

        private readonly ISettingService _settingService;
        private readonly ILocalizationReaderService _localizationReaderService;
        private readonly ILocalizationService _localizationService;
        private readonly INopFileProvider _nopFileProvider;
        private readonly IStoreContext _storeContext;
        /// <summary>
        /// Set once versions are queued, so repeated install, upgrade or uninstall calls on one
        /// instance do not queue them twice.
        /// </summary>
        private bool _versionsAdded;








        /// <summary>
        /// Derived plugins can pass their services in. Otherwise the parameterless constructor
        /// resolves the same five services from the engine.
        /// </summary>
        protected TelroTorPlugin(ISettingService settingService, ILocalizationReaderService localizationReaderService,
            INopFileProvider nopFileProvider,ILocalizationService localizationService,IStoreContext storeContext) 
        {

            this._settingService = settingService;
            this._localizationReaderService = localizationReaderService;
            this._nopFileProvider = nopFileProvider;
            this._localizationService = localizationService;
            this._storeContext = storeContext;
           
        }

        protected TelroTorPlugin()
        {
            this._settingService = EngineContext.Current.Resolve<ISettingService>();
            this._nopFileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            this._localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            this._localizationReaderService = EngineContext.Current.Resolve<ILocalizationReaderService>();
            this._storeContext = EngineContext.Current.Resolve<IStoreContext>();
           



        }


        public abstract string ContextKey { get; }
        public abstract string PluginOutputDirectoryName { get; }
        public abstract IDatabaseVersion[] DatabaseVersions { get; }
        public abstract decimal ReleaseNumber { get; }

        /// <summary>
        /// For example, a ContextKey of "TelroTor.Nop" gives the setting key
        /// "TelroTor.Nop.Release".
        /// </summary>
        public string VersionKey => ContextKey + ".Release";








        public bool IsDatabaseUpgradeRequired()
        {

            // A missing setting reads as -1, so a never-installed plugin always needs an upgrade.
            // For example, a stored 1 against a ReleaseNumber of 1.5 returns true.
            var release = this._settingService.GetSettingByKeyAsync<decimal>(VersionKey, -1).Result;


            return release < ReleaseNumber;
        }


        public void UpdateDatabaseToLatestVersion()
        {



            // Locale resources go first. That call reads the old release to pick the new strings
            // and then records ReleaseNumber, so IsDatabaseUpgradeRequired is false afterwards.
            this.InstallLocaleResources();

            if (this.DatabaseVersions != null)
            {
                this.AppendVersions();
                DotEntityDb.UpdateDatabaseToLatestVersion(this.ContextKey);
            }


        }






        public virtual IModuleMeta GetModuleMeta()
        {
            return null;
        }

        public override Task InstallAsync()
        {


            // Runs the upgrade, then the base install, then the module's own install.
            UpdateDatabaseToLatestVersion();


            base.InstallAsync().Wait();

            var meta = this.GetModuleMeta();

            return meta == null ? Task.CompletedTask : meta.InstallAsync();



          
        }

        public override Task UninstallAsync()
        {

            this.UninstallLocaleResources();
            // Versions are queued before the rollback, because DotEntity must know this context's
            // versions when asked to move it to another version.
            this.AppendVersions();

            if (this.DatabaseVersions != null)
            {

                // The context is moved to a null target version, which is passed as-is to
                // DotEntity.
                DotEntityDb.UpdateDatabaseToVersion(this.ContextKey, null);
            }



            base.UninstallAsync().Wait();

            var meta = this.GetModuleMeta();

            return meta == null ? Task.CompletedTask : meta.UninstallAsync();



           
        }

        private void AppendVersions()
        {

            // Both the flag and a non-null version list are required. A plugin without versions
            // never queues anything.
            if (!this._versionsAdded && this.DatabaseVersions != null)
            {

                this._versionsAdded = true;

                DotEntityDb.EnqueueVersions(this.ContextKey, this.DatabaseVersions);


            }

        }

       

        public void InstallLocaleResources(string pluginDirectoryName =null,string versionKey = null, decimal releaseNumber = 0, bool forceUpdate = false)
        {

            if (pluginDirectoryName == null)
            {
                pluginDirectoryName = this.PluginOutputDirectoryName;
            }


            if (versionKey == null)
            {
                versionKey = this.VersionKey;
            }


            // Each argument left at its default is replaced by this plugin's value. Because 0
            // means "use ReleaseNumber", a release of 0 cannot be recorded through this parameter.
            if (releaseNumber == 0)
            {
                releaseNumber = this.ReleaseNumber;
            }



            var languageResources = this._localizationReaderService.GetLocalizedResources(this._nopFileProvider.MapPath(CoreConstants.GetLocalizationFile(pluginDirectoryName)));

            // Read as a decimal, as ReleaseNumber is, so a fractional release such as 1.5 is
            // compared exactly.
            var release = this._settingService.GetSettingByKeyAsync<decimal>(versionKey, -1).Result;

            if (!forceUpdate)
            {

                if (release != -1)
                {
                    // Without forceUpdate and with a stored release, only newer strings are
                    // written. For example, stored 1 with resources at 1 and 1.5 writes just the
                    // 1.5 ones. A plugin with no stored release, or a forced call, writes every
                    // resource.
                    languageResources = languageResources.Where(x => x.Release > release).ToList();
                }
            }

           



            foreach (var resourceString in languageResources)
            {
                // Each write finishes before the next one starts.
                this._localizationService.AddOrUpdateLocaleResourceAsync(resourceString.Key, resourceString.Value).Wait();
            }


        

            // The release is recorded once every resource write has completed.
            this._settingService.SetSettingAsync(versionKey, releaseNumber).Wait();


        }

        private void UninstallLocaleResources()
        {

            foreach (var resourceString in this._localizationReaderService.GetLocalizedResources(this._nopFileProvider.MapPath(CoreConstants.GetLocalizationFile(this.PluginOutputDirectoryName))))
            {
                this._localizationService.DeleteLocaleResourceAsync(resourceString.Key).Wait();
            }

            // Removing the release setting means a later install starts from -1 and writes every
            // locale resource again.
            var setting = this._settingService.GetSettingAsync(VersionKey).Result;


            if (setting != null)
            {
                this._settingService.DeleteSettingAsync(setting).Wait();
            }
        }

        public string GetWidgetViewComponentName(string widgetZone)
        {
            // Each zone is rendered by the same view component, whatever zone name is passed.
            return "SwissWidgetComponent";
        }

        public virtual IList<string> GetWidgetZones()
        {
            // Only active modules of this plugin count: the descriptor's system name must equal
            // PluginOutputDirectoryName, and the module must have a widget model. Zones shared
            // between modules are returned once.
            return ModuleMetaLoader.GetModulesWithInstallationInfo(this._storeContext.GetCurrentStore().Id).Modules.Where(x => x.Active && x.ModuleMeta.AssociatedDescriptor.SystemName == this.PluginOutputDirectoryName  && x.WidgetZoneModel != null).SelectMany(x => x.WidgetZoneModel.WidgetZones).Distinct().ToList();
        }
    }
}
