/*
 * Paged list model whose items are ManagedLicenseModel records.
 */
namespace TelroTor.Nop.Core.Models;

using global::Nop.Web.Framework.Models;

public record ManagedLicenseListModel : BasePagedListModel<ManagedLicenseModel>
{
}
