using Microsoft.AspNetCore.Routing;

namespace TelroTor.Nop.Core
{
    /// <summary>
    /// One route of a module. Without a RouteUrl the route is
    /// TelroTorConfiguration/{module}/{controller}/{action}.
    /// </summary>
    public class ModuleRouteInfo
    {
        public string RouteName { get; set; }

        public string Title { get; set; }

        public string ActionName { get; set; }

        public string ControllerName { get; set; }

        public RouteValueDictionary RouteValueDictionary { get; set; }

        /// <summary>
        /// Hidden routes are left out of the menu.
        /// </summary>
        public bool Visible { get; set; }

        public string RouteUrl { get; set; }
    }
}
