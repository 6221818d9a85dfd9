/*
 * Collects the TelroTor modules among the host's plugins through the plugin service held by
 * EngineContext, by asking each plugin for its module meta and tagging that meta with the plugin's
 * descriptor. Every lookup here (by name, by type, the installed and active checks and the list
 * model) starts again from GetAll, so this class keeps nothing between calls. A module is active
 * when its descriptor is installed and either names no stores or names the given store.
 * GetModulesWithInstallationInfo adds each meta's widget zones, licence state and file version to
 * build the model used by the widget component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nop.Core.Infrastructure;
using Nop.Services.Plugins;
using TelroTor.Nop.Core.Extension;
using TelroTor.Nop.Core.Models;

namespace TelroTor.Nop.Core
{
    /// <summary>
    /// Finds the modules among the host's plugins.
    /// </summary>
    public static class ModuleMetaLoader
    {
        /// <summary>
        /// A new instance of every TelroTor plugin the host knows, installed or not.
        /// </summary>
        public static IList<TelroTorPlugin> GetModuleInstances()
        {
            // The plugin service is asynchronous, and .Result blocks until the descriptors are
            // loaded.
            var descriptors = EngineContext.Current.Resolve<IPluginService>().GetPluginDescriptorsAsync<TelroTorPlugin>(LoadPluginsMode.All).Result;

            return descriptors.Select(x => x.Instance<TelroTorPlugin>()).ToList();
        }

        /// <summary>
        /// The modules of those plugins; a plugin without module meta, such as the core, is skipped.
        /// </summary>
        public static IList<IModuleMeta> GetAll()
        {
            var result = new List<IModuleMeta>();
            foreach (var plugin in GetModuleInstances())
            {
                var moduleMeta = plugin.GetModuleMeta();
                if (moduleMeta != null)
                {
                    // AssociatedDescriptor is set only here, so meta obtained any other way has no
                    // descriptor.
                    moduleMeta.AssociatedDescriptor = plugin.PluginDescriptor;
                    result.Add(moduleMeta);
                }
            }

            return result;
        }

        public static IModuleMeta Get(string moduleName)
        {
            // Returns the first module with that exact name, or null when there is none.
            return GetAll().FirstOrDefault(x => x.ModuleName == moduleName);
        }

        public static IModuleMeta GetByType(Type type)
        {
            // Matches the exact runtime type only, not a subclass.
            return GetAll().FirstOrDefault(x => x.GetType() == type);
        }

        public static bool IsModuleInstalled(string moduleName)
        {
            // The == true comparison turns a missing module (null) into false.
            return Get(moduleName)?.AssociatedDescriptor.Installed == true;
        }

        /// <summary>
        /// Installed, and its plugin not limited to other stores.
        /// </summary>
        public static bool IsModuleActive(string moduleName, int storeId)
        {
            return IsActive(Get(moduleName)?.AssociatedDescriptor, storeId);
        }

        private static bool IsActive(PluginDescriptor descriptor, int storeId)
        {
            // An empty store list means every store; for LimitedToStores [1, 2], store 2 is active
            // and store 3 is not.
            return descriptor != null && descriptor.Installed &&
                   (!descriptor.LimitedToStores.Any() || descriptor.LimitedToStores.Contains(storeId));
        }

        public static ModuleListModel GetModulesWithInstallationInfo(int storeId)
        {
            var model = new ModuleListModel();
            foreach (var moduleMeta in GetAll())
            {
                model.Modules.Add(new ModuleListModel.Module
                {
                    ModuleName = moduleMeta.ModuleName,
                    Title = moduleMeta.ModuleNameFormatted,
                    Description = moduleMeta.AssociatedDescriptor.Description,
                    Installed = moduleMeta.AssociatedDescriptor.Installed,
                    Active = IsActive(moduleMeta.AssociatedDescriptor, storeId),
                    WidgetZoneModel = moduleMeta.GetWidgetZoneModel(),
                    Licensed = moduleMeta.IsLicensed(storeId),
                    FileVersion = moduleMeta.GetFileVersion(),
                    ModuleMeta = moduleMeta
                });
            }

            return model;
        }
    }
}
