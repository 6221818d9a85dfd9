/*
 * Reads localized resource strings from a file at a given path.
 */
using System.Collections.Generic;
using TelroTor.Nop.Core.Domain;

namespace TelroTor.Nop.Core.Services
{
    public interface ILocalizationReaderService
    {
        IList<LocalizedString> GetLocalizedResources(string path);
    }
}
