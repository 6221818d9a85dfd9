using Microsoft.AspNetCore.Mvc;
using TelroTor.Nop.Core.Helpers;

namespace TelroTor.Nop.Core.Components
{
    /// <summary>
    /// Base for the core's view components, whose views are embedded in the core assembly.
    /// </summary>
    public abstract class SwissViewBaseComponent : ViewComponent
    {
        /// <summary>
        /// Not public: MVC takes a view component's one public Invoke, which each component declares.
        /// </summary>
        protected IViewComponentResult Invoke(string widgetZone, object additionalData)
        {
            return this.EmptyResult();
        }

        protected IViewComponentResult EmptyResult()
        {
            return this.Content(string.Empty);
        }

        protected IViewComponentResult EmbeddedCoreView(string viewName, object model)
        {
            return this.View(CoreHelper.GetEmbeddedViewName(viewName, true), model);
        }
    }
}
