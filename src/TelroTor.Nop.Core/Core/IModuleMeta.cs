using System.Collections.Generic;
using System.Threading.Tasks;
using Nop.Services.Plugins;
using TelroTor.Nop.Core.Models;

namespace TelroTor.Nop.Core
{
    /// <summary>
    /// What a module tells the core about itself: its routes, names, install steps and widgets.
    /// </summary>
    public interface IModuleMeta
    {
        IList<ModuleRouteInfo> GetModuleRoutes();

        string ModuleName { get; }

        string ModuleNameFormatted { get; }

        Task InstallAsync();

        Task UninstallAsync();

        WidgetZoneModel GetWidgetZoneModel();

        /// <summary>
        /// The descriptor of the plugin that holds the module; set by ModuleMetaLoader.
        /// </summary>
        PluginDescriptor AssociatedDescriptor { get; set; }
    }
}
