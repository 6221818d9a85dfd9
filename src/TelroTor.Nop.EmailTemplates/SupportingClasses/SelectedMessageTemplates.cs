/*
 * Holds an array of message template ids in a single field.
 */
namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.SupportingClasses;

public class SelectedMessageTemplates
{
    public int[] Ids;
}
