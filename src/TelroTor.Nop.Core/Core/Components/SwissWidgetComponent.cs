using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;

namespace TelroTor.Nop.Core.Components
{
    /// <summary>
    /// The one widget of TelroTor plugins: renders, for a zone, the view component of each active
    /// module of the current store that lists the zone.
    /// </summary>
    [ViewComponent(Name = "SwissWidgetComponent")]
    public class SwissWidgetComponent : SwissViewBaseComponent
    {
        private readonly IStoreContext _storeContext;

        public SwissWidgetComponent(IStoreContext storeContext)
        {
            this._storeContext = storeContext;
        }

        public new IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            var widgets = ModuleMetaLoader.GetModulesWithInstallationInfo(this._storeContext.GetCurrentStore().Id).Modules
                .Where(x => x.Active && x.WidgetZoneModel != null && x.WidgetZoneModel.WidgetZones.Contains(widgetZone))
                .Select(x => x.WidgetZoneModel)
                .ToList();
            this.ViewData["WidgetZone"] = widgetZone;

            return this.EmbeddedCoreView("Core/Widget", widgets);
        }
    }
}
