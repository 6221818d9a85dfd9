/*
 * Carries a message template's name and id, with a flag marking it as selected.
 */
namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.SupportingClasses;

public class RoastedMessageTemplate
{
    public string TemplateName;
    public int TemplateId;
    public bool IsSelected;
}
