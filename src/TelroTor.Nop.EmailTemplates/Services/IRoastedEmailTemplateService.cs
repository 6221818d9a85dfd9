/*
 * Stores email layouts and reads them by id, by store, or as a store's fallback layout; both store
 * queries default to store 0.
 */
using System.Collections.Generic;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Domain;

namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Services
{
    public interface IRoastedEmailTemplateService
    {
        void SaveEmailTemplate(RoastedEmailTemplate template);

        RoastedEmailTemplate GetEmailTemplate(int id);

        void DeleteEmailTemplate(RoastedEmailTemplate template);

        IList<RoastedEmailTemplate> GetAllEmailTemplates(int store = 0);

        RoastedEmailTemplate GetFallbackEmailTemplate(int store = 0);
    }
}
