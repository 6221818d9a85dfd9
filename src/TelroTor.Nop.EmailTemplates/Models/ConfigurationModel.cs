/*
 * Form model for plugin settings: the active store scope, a message template string, and whether
 * that value is overridden for the store.
 */
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Models
{
    public record ConfigurationModel : BaseNopModel
    {
        public int ActiveStoreScopeConfiguration { get; set; }
        [NopResourceDisplayName("TelroTor.Plugins.Misc.RoastedEmailTemplates.MessageTemplate")]
        public string MessageTemplate { get; set; }
        public bool MessageTemplate_OverrideForStore { get; set; }
    }
}
