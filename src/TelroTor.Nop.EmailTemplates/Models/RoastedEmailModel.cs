/*
 * Holds one email template for editing: its markup, name, fallback flag and the message template
 * ids it applies to, plus lists of message templates, allowed tokens and the active store scope.
 */
using Nop.Core.Domain.Messages;
using Nop.Web.Framework.Mvc.ModelBinding;
using Nop.Web.Framework.Models;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.SupportingClasses;
using System.Collections.Generic;
namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Models
{
    public record RoastedEmailModel : BaseNopModel
    {
        [NopResourceDisplayName("TelroTor.Nop.RoastedEmailTemplates.Fields.EmailTemplate")]
        public string EmailTemplate { get; set; }
        [NopResourceDisplayName("TelroTor.Nop.RoastedEmailTemplates.Fields.ApplyToIds")]
        public IList<int> ApplyToIds { get; set; }
        [NopResourceDisplayName("TelroTor.Nop.RoastedEmailTemplates.Fields.TemplateName")]
        public string Name { get; set; }
        [NopResourceDisplayName("TelroTor.Nop.RoastedEmailTemplates.Fields.UseAsFallbackTemplate")]
        public bool UseAsFallbackTemplate { get; set; }
        public int Id { get; set; }
        public SelectedMessageTemplates SelectedMessageTemplatesIds { get; set; }
        /// <summary>
        /// Full set offered for selection; the next lines hold the chosen subset as objects and
        /// again as one string.
        /// </summary>
        public IList<MessageTemplate> MessageTemplates { get; set; }
        public IList<MessageTemplate> SelectedMessageTemplates { get; set; }
        public string SelectedMessageTemplatesString { get; set; }
        public string Tvm { get; set; }
        [NopResourceDisplayName("TelroTor.Nop.RoastedEmailTemplates.Fields.AllowedMessageTokens")]
        public IList<string> AllowedMessageTokens { get; set; }
        public int ActiveStoreScope { get; set; }
    }
}
