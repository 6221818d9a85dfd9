// Stand-in for nopCommerce (stubs/Nop): plugins, their descriptors read from Plugins/*/plugin.json, and the
// widget and admin menu plugin types. Install state is kept in memory. Not nopCommerce itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Nop.Core.Infrastructure;

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        PluginDescriptor PluginDescriptor { get; set; }

        Task InstallAsync();

        Task UninstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual PluginDescriptor PluginDescriptor { get; set; }

        public virtual Task InstallAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task UninstallAsync()
        {
            return Task.CompletedTask;
        }
    }

    public class PluginDescriptor
    {
        public string SystemName { get; set; }

        public string FriendlyName { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        [JsonProperty("FileName")]
        public string AssemblyFileName { get; set; }

        public List<int> LimitedToStores { get; set; } = new List<int>();

        [JsonIgnore]
        public bool Installed { get; set; }

        [JsonIgnore]
        public Assembly ReferencedAssembly { get; set; }

        [JsonIgnore]
        public Type PluginType { get; set; }

        /// <summary>
        /// A new instance of the plugin, built from the current services.
        /// </summary>
        public T Instance<T>() where T : class, IPlugin
        {
            var instance = (T)ActivatorUtilities.CreateInstance(EngineContext.Current.Resolve<IServiceProvider>(), this.PluginType);
            instance.PluginDescriptor = this;
            return instance;
        }
    }

    public enum LoadPluginsMode
    {
        All = 0,
        InstalledOnly = 10
    }

    public interface IPluginService
    {
        Task<IList<PluginDescriptor>> GetPluginDescriptorsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin;
    }

    /// <summary>
    /// Reads every Plugins/*/plugin.json under the host's content root once; the plugin's assembly is
    /// the one its AssemblyFileName names, loaded beside the host.
    /// </summary>
    public class PluginService : IPluginService
    {
        private readonly IList<PluginDescriptor> _descriptors;

        public PluginService(INopFileProvider fileProvider)
        {
            this._descriptors = new List<PluginDescriptor>();
            var pluginsPath = fileProvider.MapPath("~/Plugins");
            var files = System.IO.Directory.Exists(pluginsPath) ? System.IO.Directory.GetFiles(pluginsPath, "plugin.json", SearchOption.AllDirectories) : new string[0];
            foreach (var file in files.OrderBy(x => x))
            {
                var descriptor = JsonConvert.DeserializeObject<PluginDescriptor>(File.ReadAllText(file));
                descriptor.ReferencedAssembly = Assembly.Load(Path.GetFileNameWithoutExtension(descriptor.AssemblyFileName));
                descriptor.PluginType = descriptor.ReferencedAssembly.GetTypes().First(x => typeof(IPlugin).IsAssignableFrom(x) && !x.IsAbstract);
                this._descriptors.Add(descriptor);
            }
        }

        public Task<IList<PluginDescriptor>> GetPluginDescriptorsAsync<TPlugin>(LoadPluginsMode loadMode = LoadPluginsMode.InstalledOnly) where TPlugin : class, IPlugin
        {
            // LimitedToStores is read from plugin.json but is not used as a filter here, while
            // nopCommerce also filters descriptors by store and customer.
            return Task.FromResult<IList<PluginDescriptor>>(this._descriptors
                .Where(x => typeof(TPlugin).IsAssignableFrom(x.PluginType) && (loadMode == LoadPluginsMode.All || x.Installed))
                .ToList());
        }
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Nop.Services.Plugins.IPlugin
    {
        bool HideInWidgetList { get; }

        Task<IList<string>> GetWidgetZonesAsync();

        string GetWidgetViewComponentName(string widgetZone);
    }
}

namespace Nop.Web.Framework.Menu
{
    public interface IAdminMenuPlugin : Nop.Services.Plugins.IPlugin
    {
        Task ManageSiteMapAsync(SiteMapNode rootNode);
    }

    public class SiteMapNode
    {
        public string SystemName { get; set; }

        public string Title { get; set; }

        public string ControllerName { get; set; }

        public string ActionName { get; set; }

        public RouteValueDictionary RouteValues { get; set; }

        public string Url { get; set; }

        public IList<SiteMapNode> ChildNodes { get; set; } = new List<SiteMapNode>();

        public string IconClass { get; set; }

        public bool Visible { get; set; }
    }
}
