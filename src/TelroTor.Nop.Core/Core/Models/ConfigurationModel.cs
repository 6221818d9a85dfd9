/*
 * Carries the module, controller and action names with route values for a configuration view, plus
 * an expiry flag and the active store scope id.
 */
namespace TelroTor.Nop.Core.Models;

using Microsoft.AspNetCore.Routing;

public class ConfigurationModel
{
    public string ModuleName { get; set; }

    public string ActionName { get; set; }

    public string ControllerName { get; set; }

    public RouteValueDictionary RouteValueDictionary { get; set; }

    public string ModuleNameFormatted { get; set; }

    public bool Expired { get; set; }

    public int ActiveStoreScope { get; set; }
}
