/*
 * Declares the Email Templates plugin: its name constants, context key, output directory and
 * database versions. GetModuleMeta creates one ModuleMeta on its first call and returns that same
 * instance after that.
 */
using DotEntity.Versioning;
using TelroTor.Nop.Core;
using TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Versions;

namespace TelroTor.Nop.EmailTemplates;

public class EmailTemplateModule: TelroTorPlugin
{
    public const string ModuleName = "EmailTemplates";
    public const string ModuleNameFormatted = "Email Templates";
    
    public override string ContextKey => "TelroTor.Nop.EmailTemplates";
    public override string PluginOutputDirectoryName => ContextKey;

    /// <summary>
    /// A new array is built each time this property is read.
    /// </summary>
    public override IDatabaseVersion[] DatabaseVersions => new IDatabaseVersion[]
    {
        new Initialv100()
    };

    public override decimal ReleaseNumber { get; } = 1;

    private IModuleMeta _moduleMeta;
    
    public override IModuleMeta GetModuleMeta()
    {
        return this._moduleMeta ??= new TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.ModuleMeta();
    }
}
