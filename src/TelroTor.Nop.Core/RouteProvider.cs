/*
 * Maps the admin endpoints: the module list, the generic module configuration route, the license
 * list and upload pages, and the database upgrade page. It then adds every route declared by each
 * loaded module. The URLs here match those used by the admin menu that TelroTorCore builds.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;
using TelroTor.Nop.Core;

namespace TelroTor.Nop
{
    public class RouteProvider : IRouteProvider
    {


        public void RegisterRoutes(IRouteBuilder routes)
        {
            // nothing    
        }

        public void RegisterRoutes(IEndpointRouteBuilder routes)
        {
            // The bare "TelroTorConfiguration" URL opens the module list. It is named
            // "TelroTorModules", while the name "TelroTorConfiguration" belongs to the segmented
            // pattern below.
            routes.MapControllerRoute("TelroTorModules", "TelroTorConfiguration",new { controller = "TelroTor", action = "ConfigureModules", area = "Admin" });

            routes.MapControllerRoute("TelroTorConfiguration", "TelroTorConfiguration/{moduleName}/{controllerName}/{actionName}",
                new { controller = "TelroTor", action = "Configure", area = "Admin" });


            routes.MapControllerRoute("RoastedNopPluginListLicenses", //set route name
               "TelroTor/License-Manager",
               new { controller = "ManagedLicense", action = "List", area = "Admin" } //Notice we hardcoded the areaName for admin
               );

            routes.MapControllerRoute("RoastedNopPluginUploadLicense", //set route name
                "TelroTor/License-Manager/Upload",
                new { controller = "ManagedLicense", action = "UploadLicense", area = "Admin" } //Notice we hardcoded the areaName for admin
                );


            routes.MapControllerRoute("TelroTorDatabaseUpgrade", "TelroTor/Upgrade",
                new { controller = "TelroTor", action = "Upgrade", area = "Admin" });



            foreach (var module in ModuleMetaLoader.GetAll())
            {
                foreach (var route in module.GetModuleRoutes())
                {
                    // A module route with an empty URL gets the default pattern. For example,
                    // module "Foo", controller "Bar" and action "Index" map to
                    // "TelroTorConfiguration/Foo/Bar/Index". Unlike the fixed routes above, these
                    // defaults set no area.
                    routes.MapControllerRoute(route.RouteName,
                        string.IsNullOrEmpty(route.RouteUrl) ? $"TelroTorConfiguration/{module.ModuleName}/{route.ControllerName}/{route.ActionName}" : route.RouteUrl,
                        new { controller = route.ControllerName, action = route.ActionName });
                }
            }
        }

        public int Priority => 0;
    }
}
