/*
 * Static helpers shared across modules: request inspection, number checks, XML round-tripping of
 * int lists and string-pair lists, two shufflers drawing on one random source, embedded view
 * paths, menu system names, host comparison and store lookup. GetHostName and
 * DoDomainsHaveSameHosts both pass input through AppendProtocolIfRequired so that Uri parsing
 * always sees a scheme. GetCurrentStore uses the store context first and, if that throws, matches
 * the request host against all stores.
 */
namespace TelroTor.Nop.Core.Helpers;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using global::Nop.Core;
using global::Nop.Services.Stores;
using global::Nop.Core.Infrastructure;
using global::Nop.Core.Domain.Stores;

public static class CoreHelper
{
    /// <summary>
    /// Shared by both Shuffle methods; the shared System.Random is safe for concurrent calls.
    /// </summary>
    private static readonly Random Random = System.Random.Shared;

    /// <summary>
    /// With pjaxOnly only a non-empty X-PJAX header counts; otherwise X-Requested-With must equal
    /// "XMLHttpRequest" exactly, in either the query string or the headers.
    /// </summary>
    public static bool IsAjaxRequest(this HttpRequest request, bool pjaxOnly = false)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        if (pjaxOnly)
        {
            return !string.IsNullOrEmpty(request.Headers["X-PJAX"]);
        }

        return request.Query["X-Requested-With"] == "XMLHttpRequest" ||
            request.Headers["X-Requested-With"] == "XMLHttpRequest";
    }


    /// <summary>
    /// Accepts whatever float.TryParse accepts under the current culture, so "1e3" counts as
    /// numeric; null returns false.
    /// </summary>
    public static bool IsNumeric(this string str)
    {
        return float.TryParse(str, out _);
    }

    /// <summary>
    /// Values outside the Int32 range fail, so "2147483648" returns false even though it is all
    /// digits.
    /// </summary>
    public static bool IsInteger(this string str)
    {
        return int.TryParse(str, out _);
    }

    /// <summary>
    /// Produces a full XML document string that DataDeserializeToIntegerList reads back.
    /// </summary>
    public static string DataSerialize(List<int> myList)
    {
        var stringWriter = new StringWriter();
        var x = new XmlSerializer(myList.GetType());
        x.Serialize(stringWriter, myList);
        return stringWriter.ToString();
    }

    public static string DataSerialize(List<KeyValuePair<string,string>> myList)
    {
        var stringWriter = new StringWriter();
        var x = new XmlSerializer(myList.GetType());
        x.Serialize(stringWriter, myList);
        return stringWriter.ToString();
    }

    public static List<int> DataDeserializeToIntegerList(string data)
    {
        // Null or empty stored data yields an empty list rather than a deserialization error.
        if (string.IsNullOrEmpty(data))
        {
            return new List<int>();
        }

        return (List<int>)new XmlSerializer(typeof(List<int>)).Deserialize(new StringReader(data));
    }

    public static List<KeyValuePair<string,string>> DataDeserializeToKeyValuePairList(string data)
    {
        if (string.IsNullOrEmpty(data))
        {
            return new List<KeyValuePair<string,string>>();
        }

        return (List<KeyValuePair<string,string>>)new XmlSerializer(typeof(List<KeyValuePair<string,string>>)).Deserialize(new StringReader(data));
    }

    /// <summary>
    ///     Shuffles an input list
    /// </summary>
    /// <typeparam name="T">Item type</typeparam>
    /// <param name="list">Input list</param>
    public static void Shuffle<T>(this IList<T> list)
    {
        // Fisher-Yates in place: n walks down from the end and swaps slot n with a random slot
        // from 0 to n inclusive; for three items, n = 2 picks k in 0..2, then n = 1 picks k in
        // 0..1. Lists of zero or one item are left unchanged.
        var n = list.Count;
        while (n > 1)
        {
            n--;
            var k = Random.Next(n + 1);
            var value = list[k];
            list[k] = list[n];
            list[n] = value;
        }
    }
    /// <summary>
    /// Returns a new array and leaves the input untouched; each element gets a random key and the
    /// result follows key order, with tied keys keeping input order because OrderBy is stable.
    /// </summary>
    public static string[] Shuffle(string[] arr)
    {
   
        var list = new List<KeyValuePair<int, string>>();

        foreach (var d in arr)
        {
            list.Add(new KeyValuePair<int, string>(Random.Next(), d));
        }

        var sorted = list.OrderBy(item => item.Key);

        var i = 0;
        var result = new string[arr.Length];
        foreach (var s in sorted)
        {
            result[i] = s.Value;
            i++;
        }
        
        return result;
    }

    /// <summary>
    /// "Catalog/Index" becomes "/Modules/Catalog/Views/Catalog/Index.cshtml", or
    /// "/Catalog/Views/Catalog/Index.cshtml" when core is true; the first path segment names the
    /// folder.
    /// </summary>
    public static string GetEmbeddedViewName(string viewName, bool core = false)
    {
        var segments = viewName.Split('/');
        var corePrefix = core ? "" : "Modules/";
        return $"/{corePrefix + segments[0]}/Views/{viewName}.cshtml";
    }

    /// <summary>
    /// Always builds the module (non-core) path.
    /// </summary>
    public static string GetEmbeddedViewName(this HtmlHelper htmlHelper, string viewName)
    {
        return GetEmbeddedViewName(viewName);
    }

    public static string GetMenuSystemName(string moduleKey, string controllerName, string actionName, params string[] extraData)
    {
        var baseName = String.Join(".", "TelroTor.Nop", moduleKey, controllerName, actionName);


        // Extra data is joined straight onto the action with no dot in between;
        // ("K","C","A","x","y") gives "TelroTor.Nop.K.C.Ax_y".
        return baseName + String.Join("_", extraData);
    }

    /// <summary>
    /// Returns null for empty input or for text that Uri cannot parse, instead of throwing.
    /// </summary>
    public static string GetHostName(string domain, bool stripWwwPrefix = true)
    {
        if (string.IsNullOrEmpty(domain))
        {
            return null;
        }

        domain = AppendProtocolIfRequired(domain);

        if (stripWwwPrefix)
        {
            domain = domain.Replace("://www.", "://");
        }

        try
        {
            var uri = new Uri(domain);
            return uri.Host;
        }
        catch
        {
            return null;
        }

    }

    /// <summary>
    /// Any failure, including a null argument or an unparseable domain, is caught and reported as
    /// false.
    /// </summary>
    public static bool DoDomainsHaveSameHosts(string domain1, string domain2)
    {
        try
        {

            domain1 = AppendProtocolIfRequired(domain1.ToLowerInvariant());
            domain2 = AppendProtocolIfRequired(domain2.ToLowerInvariant());


            Uri uri1 = new Uri(domain1);
            Uri uri2 = new Uri(domain2);
            if (uri1.Host == uri2.Host)
            {
                return true;
            }

            var host1 = uri1.Host.Replace("www.", "");
            var host2 = uri2.Host.Replace("www.", "");

            return host1 == host2;
        }
        catch
        {
            return false;
        }
    }

    public static string AppendProtocolIfRequired(string domain)
    {
        var prefixes = new[] { "http://", "https://" };
        foreach (var prefix in prefixes)
        {
            if (domain.StartsWith(prefix))
            {
                return domain;
            }
        }

        return "http://" + domain;
    }

    /// <summary>
    /// Modules that are not installed are ignored even if they would report a pending upgrade.
    /// </summary>
    public static bool IsDatebaseUpgradeRequired()
    {
        return ModuleMetaLoader.GetModuleInstances().Any(p =>
            p.PluginDescriptor.Installed && p.IsDatabaseUpgradeRequired());
    }

    public static Store GetCurrentStore()
    {
        try
        {
           // Any exception from the store context sends control to the fallback below.
           return EngineContext.Current.Resolve<IStoreContext>().GetCurrentStore();
        }
        catch
        {
            
            // The fallback loads every store, needs a current HttpContext for the host, picks the
            // first store whose host values match, else the first store, and throws only if there
            // are no stores at all.
            var stores = DotEntity.EntitySet<Store>.Select().ToList();
            var accessor = EngineContext.Current.Resolve<IHttpContextAccessor>();
            var storeService = EngineContext.Current.Resolve<IStoreService>();
            var host = accessor.HttpContext.Request.Host.Value ?? "";


            var store = stores.FirstOrDefault(s => storeService.ContainsHostValue(s, host)) ?? stores.FirstOrDefault();
           

            if (store == null)
            {
                throw new Exception("No store could be loaded");
            }
            return store;
        }
    }
}
