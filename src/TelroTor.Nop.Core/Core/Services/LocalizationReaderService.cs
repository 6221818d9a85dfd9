/*
 * Turns a plugin's resource XML file into key, value and release entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TelroTor.Nop.Core.Domain;

namespace TelroTor.Nop.Core.Services
{
    /// <summary>
    /// Reads a plugin's resources file:
    /// &lt;Language&gt;&lt;LocaleResource Name="key" Release="1"&gt;&lt;Value&gt;text&lt;/Value&gt;&lt;/LocaleResource&gt;&lt;/Language&gt;
    /// </summary>
    public class LocalizationReaderService : ILocalizationReaderService
    {
        public IList<LocalizedString> GetLocalizedResources(string path)
        {
            // A missing Name or Value becomes null, and a missing Release becomes 0; Load throws
            // when the file is missing or is not well-formed XML.
            return XDocument.Load(path).Root.Elements("LocaleResource").Select(x => new LocalizedString
            {
                Key = (string)x.Attribute("Name"),
                Value = (string)x.Element("Value"),
                Release = (int?)x.Attribute("Release") ?? 0
            }).ToList();
        }
    }
}
