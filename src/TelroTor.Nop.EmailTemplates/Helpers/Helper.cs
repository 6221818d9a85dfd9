/*
 * Prepares stored email templates for display and for wrapping outgoing message bodies. ToModel
 * turns a saved template into an edit model and resolves its chosen message template ids against
 * the supplied list. GetAvailableThemes and GetDefaultEmailTemplate read HTML files from the
 * plugin's Templates folder. Templatify puts a message body into a template's %Message.Content%
 * placeholder and prefixes it with the commented signature from GetPoweredBySignature.
 */
using Nop.Core.Caching;
using Nop.Core.Domain.Messages;
using Nop.Core.Infrastructure;
using TelroTor.Nop.Core.Helpers;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Models;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.SupportingClasses;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Helpers
{
    /// <summary>
    /// Some Helper functions
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Convert from Entity to Model
        /// </summary>
        /// <param name="template"></param>
        /// <param name="messageTemplates"></param>
        /// <returns></returns>
        public static RoastedEmailModel ToModel(this RoastedEmailTemplate template, IList<MessageTemplate> messageTemplates)
        {
            var model = new RoastedEmailModel()
            {
                EmailTemplate = template.EmailTemplate,
                MessageTemplates = messageTemplates,
                Name = template.Name,
                UseAsFallbackTemplate = template.UseAsFallbackTemplate,
                Id = template.Id,
            };

            // apply to 
            if (!string.IsNullOrEmpty(template.ApplyToIds))
            {
                // if so, turn into list then
                model.ApplyToIds = CoreHelper.DataDeserializeToIntegerList(template.ApplyToIds);
                // When ApplyToIds is null or empty, this block is skipped, so the id array and
                // both selected-template properties keep the model's defaults.
                model.SelectedMessageTemplatesIds = new SelectedMessageTemplates()
                {
                    Ids = model.ApplyToIds.ToArray()
                };
                // selected templates
                model.SelectedMessageTemplates = messageTemplates.Where(x => model.ApplyToIds.Contains(x.Id)).ToList();
                // Builds an HTML display string, e.g. matches named A and B give "A<br/>B". Ids
                // with no matching message template are left out here but stay in ApplyToIds.
                model.SelectedMessageTemplatesString = string.Join("<br/>", model.SelectedMessageTemplates.Select(x => x.Name));
            }
            return model;
        }
        /// <summary>
        /// Get Available themes
        /// </summary>
        /// <param name="cacheManager"></param>
        /// <returns>List of available themes</returns>
        public static IList<string> GetAvailableThemes(IStaticCacheManager cacheManager)
        {
            // The list is cached under one fixed key with no store part, so HTML files added to
            // the folder show up only after this cache entry is removed or expires.
            return cacheManager.Get(new CacheKey("Roasted-email-templates-available-themes"), () =>
            {
                var result = new List<string>();
                // directories
                string[] files = Directory.GetFiles(EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/Plugins/TelroTor.Nop.EmailTemplates/Modules/EmailTemplates/Templates"), "*.html");
                // loop through
                foreach (string file in files)
                {
                    // FileInfo.Name is the file name with extension and without its directory,
                    // e.g. "default.html", the same file GetDefaultEmailTemplate reads.
                    var fileInfo = new FileInfo(file);
                    // add
                    result.Add(fileInfo.Name);
                }
                return result.ToList();
            });
        }
        /// <summary>
        /// Gets the default email template
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultEmailTemplate()
        {
            // Returns the file's full text, or an empty string when default.html is not present,
            // so callers need not handle a missing file.
            string originalPath = EngineContext.Current.Resolve<INopFileProvider>().MapPath("~/Plugins/TelroTor.Nop.EmailTemplates/Modules/EmailTemplates/Templates/default.html");
            // check if file exists
            if (File.Exists(originalPath))
            {
                return File.ReadAllText(originalPath);
            }

            // no file
            return "";
        }
        /// <summary>
        /// Powered-by signature
        /// </summary>
        /// <param name="commented">Or Comment</param>
        /// <returns></returns>
        public static string GetPoweredBySignature(bool commented = false)
        {
            // The false default gives a visible HTML paragraph. True gives an HTML comment that
            // does not show when the email is rendered.
            if (!commented)
            {
                return "<p style='padding:5px;text-align:center;border:dashed 1px gray;background-color:white;font-size:12px;'>Email Template powered by <a href='http://www.templatemaker.example'>Roasted Email Templates</a></p>";
            }
            return "<!--Powered by TelroTor-->";
        }
        /// <summary>
        /// Templatify
        /// </summary>
        /// <param name="template"></param>
        /// <param name="body"></param>
        /// <returns></returns>
        public static string Templatify(RoastedEmailTemplate template, string body, out bool replaced)
        {
            // Lets the caller tell a wrapped body from one returned unchanged.
            replaced = false;
            // powered-by signature as a comment
            string footerSignature = GetPoweredBySignature(true);
            // A null template, or one without the placeholder, leaves the body as it is. Replace
            // fills every occurrence, so a template with the placeholder twice holds the body
            // twice.
            if (template != null && template.EmailTemplate.Contains("%Message.Content%"))
            {
                // inject footer signature page first
                body = footerSignature + template.EmailTemplate.Replace("%Message.Content%", body);
                // The signature comment is added only on this path, never to an unwrapped body.
                replaced = true;
            }
            return body;
        }
    }
}
