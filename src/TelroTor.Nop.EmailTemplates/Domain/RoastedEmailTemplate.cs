using TelroTor.Nop.Core.Domain;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain
{
    /// <summary>
    /// Domain
    /// </summary>
    public class RoastedEmailTemplate : RoastedBaseEntity
    {
        /// <summary>
        /// Template name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Email Template
        /// </summary>
        public string EmailTemplate { get; set; }
        /// <summary>
        /// Chosen templates
        /// </summary>
        public string ApplyToIds { get; set; }
        /// <summary>
        /// Store
        /// </summary>
        public int Store { get; set; }
        /// <summary>
        /// Use as fallback template
        /// </summary>
        public bool UseAsFallbackTemplate { get; set; }
    }
}
