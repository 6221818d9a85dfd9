/*
 * Lets a Razor view render another controller action inline and get its output as HTML. The Action
 * overloads take the controller and area from the current route data when they are not given, then
 * block on RenderActionAsync. That method builds route data from the current routers, the target
 * names, the given parameters and any posted form values, then selects the matching action. It
 * runs the action on the current HttpContext with the response body swapped for a memory stream,
 * and the stream's text becomes the result. The original body is put back afterwards, and the
 * cached IUrlHelper is cleared both before and after.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace TelroTor.Nop.Core.Extension
{
    public static class HtmlHelperViewExtensions
    {
        public static IHtmlContent Action(this IHtmlHelper helper, string action, object parameters = null)
        {
            var controller = (string)helper.ViewContext.RouteData.Values["controller"];

            return helper.Action(action, controller, parameters);
        }

        public static IHtmlContent Action(this IHtmlHelper helper, string action, string controller, object parameters = null)
        {
            var area = (string)helper.ViewContext.RouteData.Values["area"];

            return helper.Action(action, controller, area, parameters);
        }

        public static IHtmlContent Action(this IHtmlHelper helper, string action, string controller, string area, object parameters = null)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }

            // Result blocks the calling view until the nested action finishes.
            return helper.RenderActionAsync(action, controller, area, parameters).Result;
        }

        private static async Task<IHtmlContent> RenderActionAsync(this IHtmlHelper helper, string action, string controller, string area, object parameters = null)
        {
            var serviceProvider = helper.ViewContext.HttpContext.RequestServices;
            var actionContextAccessor = serviceProvider.GetRequiredService<IActionContextAccessor>();
            var httpContextAccessor = serviceProvider.GetRequiredService<IHttpContextAccessor>();
            var actionSelector = serviceProvider.GetRequiredService<IActionSelector>();

            var routeData = new RouteData();
            foreach (var router in helper.ViewContext.RouteData.Routers)
            {
                routeData.PushState(router, null, null);
            }
            // Values are pushed in order (target names, then parameters, then form values), so a
            // later value replaces an earlier one with the same key.
            routeData.PushState(null, new RouteValueDictionary(new
            {
                controller,
                action,
                area
            }), null);

            // Null parameters become an empty object, so PushState still gets a dictionary.
            routeData.PushState(null, new RouteValueDictionary(parameters ?? new { }), null);
            // for [Fromform] paramaters
            if (httpContextAccessor.HttpContext.Request.HasFormContentType)
            {
                var parameterForm = await httpContextAccessor.HttpContext.Request.ReadFormAsync();

                dynamic formData = new ExpandoObject();
                var dict = (IDictionary<string, object>)formData;
                foreach (var pair in parameterForm)
                {

                    // Only multi-valued fields whose first value is "true" or "false" collapse to
                    // that first value; for example ["true","false"] becomes "true", while
                    // ["a","b"] keeps both values.
                    if (pair.Value.Count > 1)
                    {
                        if (pair.Value[0] == "true" || pair.Value[0] == "false")// for check/uncheck form data
                        {
                            dict.Add(pair.Key, pair.Value[0]);
                            continue;
                        }
                    }

                    dict.Add(pair.Key, pair.Value);
                }

                routeData.PushState(null, new RouteValueDictionary(formData), null);
            }

            var routeContext = new RouteContext(helper.ViewContext.HttpContext)
            {
                RouteData = routeData
            };
            var candidates = actionSelector.SelectCandidates(routeContext);
            var actionDescriptor = actionSelector.SelectBestCandidate(routeContext, candidates);

            var oldHttpContext = httpContextAccessor.HttpContext;
            var oldBody = oldHttpContext.Response.Body;

            try
            {
                // This is the current HttpContext itself, not a copy, so the body swap below
                // applies to the live request until the finally block puts the original back.
                var newHttpContext = oldHttpContext;
                // ASP.NET Core caches the IUrlHelper under this key, so removing it makes the
                // nested action build one from its own route data.
                if (newHttpContext.Items.ContainsKey(typeof(IUrlHelper)))
                {
                    newHttpContext.Items.Remove(typeof(IUrlHelper));
                }



                //provide a new memory string in memory to store the value in
                newHttpContext.Response.Body = new System.IO.MemoryStream();

                var newActionContext = new ActionContext(newHttpContext, routeData, actionDescriptor);

                var invoker = serviceProvider.GetRequiredService<IActionInvokerFactory>().CreateInvoker(newActionContext);
                await invoker.InvokeAsync();

                //read content
                newHttpContext.Response.Body.Position = 0;
                // Position is reset to zero first, so reading starts at the beginning of what the
                // action wrote.
                using (var reader = new System.IO.StreamReader(newHttpContext.Response.Body))
                {
                    return new HtmlString(reader.ReadToEnd());
                }
            }
            catch (Exception e)
            {
                // Any failure comes back as the encoded exception message in place of the output,
                // instead of being thrown.
                return new HtmlString(helper.Encode(e.Message));
            }
            finally
            {
                // Putting the body back sends the outer view's output to the real response again,
                // and dropping the nested IUrlHelper makes the outer view build a fresh one.
                oldHttpContext.Response.Body = oldBody;

                if (helper.ViewContext.HttpContext.Items.ContainsKey(typeof(IUrlHelper)))
                {
                    helper.ViewContext.HttpContext.Items.Remove(typeof(IUrlHelper));
                }
            }
        }
    }
}
