/*
 * Paged grid result of template rows, plus a Tvm string.
 */
using Nop.Web.Framework.Models;
namespace TelroTor.Nop.EmailTemplates.Modules.EmailTemplates.Models
{
    public record RoastedEmailListModel : BasePagedListModel<RoastedEmailModel>
    {
        public string Tvm { get; set; }
    }
}
