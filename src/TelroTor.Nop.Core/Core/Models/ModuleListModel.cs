/*
 * Lists modules for display; each entry carries names, text, install, active and license flags, a
 * file version, widget zone settings and the module's metadata object. The constructor starts
 * Modules empty rather than null.
 */
namespace TelroTor.Nop.Core.Models;

using System.Collections.Generic;

public class ModuleListModel
{
    public ModuleListModel() => Modules = new List<Module>();

    public IList<Module> Modules { get; set; }

    public class Module
    {
        public string ModuleName { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool Installed { get; set; }

        public bool Active { get; set; }

        public WidgetZoneModel WidgetZoneModel { get; set; }

        public bool Licensed { get; set; }

        public string FileVersion { get; set; }

        public IModuleMeta ModuleMeta { get; set; }
    }
}
