/*
 * Lets Razor find views in the core plugin folder and in each module's folder. The current theme
 * name is recorded as an expander value, and when that value is present the TelroTor folders are
 * placed ahead of the default locations.
 */
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Nop.Web.Framework.Themes;
using TelroTor.Nop.Core;
using System.Collections.Generic;
using System.Linq;

namespace TelroTor.Nop
{
    public class NopViewLocationExpander : IViewLocationExpander
    {
        

        private const string SwissKnifeViewKey = "swissknife.views";

        
        public void PopulateValues(ViewLocationExpanderContext context)
        {
            
            var themeContext = context.ActionContext.HttpContext.RequestServices.GetService(typeof(IThemeContext)) as IThemeContext;


          // Values set here become part of Razor's view-location cache key. Storing the working
          // theme name keeps resolved locations separate per theme. The theme is awaited
          // synchronously through Result.
          context.Values[SwissKnifeViewKey] = themeContext.GetWorkingThemeNameAsync().Result;
           
        }

        

        public IEnumerable<string> ExpandViewLocations(ViewLocationExpanderContext context, IEnumerable<string> viewLocations)
        {

            if (context.Values.TryGetValue(SwissKnifeViewKey, out _))
            {


                var addFolder = new List<string>()
                {
                    "~/Plugins/TelroTor.Nop/Core/Views/{0}.cshtml",
                };


                foreach(var moduleMeta in ModuleMetaLoader.GetAll())
                {

                    // The braces are doubled so the output keeps a literal {0} for Razor. For
                    // example, module "Foo" in plugin "TelroTor.Nop.X" gives
                    // "~/Plugins/TelroTor.Nop.X/Modules/Foo/Views/{0}.cshtml".
                    addFolder.Add($"~/Plugins/{moduleMeta.AssociatedDescriptor.SystemName}/Modules/{moduleMeta.ModuleName}/Views/{{0}}.cshtml");
                }



                // Prepending means a core or module view with a given name is chosen over a view
                // of the same name in the default locations.
                viewLocations = addFolder.Concat(viewLocations);

            }

            // Return `viewLocations` untouched if you don't need to change anything
            return viewLocations;
        }
    }
}
