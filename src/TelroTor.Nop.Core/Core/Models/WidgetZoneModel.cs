/*
 * Names widget zones and a view component, with route values and an untyped extra payload to pass
 * along.
 */
namespace TelroTor.Nop.Core.Models;
using System.Collections.Generic;
using Microsoft.AspNetCore.Routing;

public class WidgetZoneModel
{
    public IList<string> WidgetZones { get; set; }

    public string ViewComponentName { get; set; }

    public RouteValueDictionary RouteValueDictionary { get; set; }

    public object AdditionalData { get; set; }
}
