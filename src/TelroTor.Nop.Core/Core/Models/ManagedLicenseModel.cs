/*
 * Carries one license row: an integer Id plus license, modules and details text.
 */
using Nop.Web.Framework.Models;

namespace TelroTor.Nop.Core.Models;

public record ManagedLicenseModel : BaseNopModel
{
	#region Properties

	public int Id { get; set; }

	public string License { get; set; }

	public string Modules { get; set; }

	public string Details { get; set; }

	#endregion
}
