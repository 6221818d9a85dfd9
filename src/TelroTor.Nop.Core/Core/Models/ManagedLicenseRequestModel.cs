/*
 * Search request whose get-only paging values are fixed when the constructor runs.
 */
using Nop.Web.Framework.Models;

namespace TelroTor.Nop.Core.Models;

public record ManagedLicenseRequestModel : BaseSearchModel
{
	#region Properties

	public int Page { get; }

	public int PageSize { get; }

	#endregion

	#region Constructors

	public ManagedLicenseRequestModel()
	{
		Page = 1;
		// Page 1 with a size of int.MaxValue puts every result on one page.
		PageSize = int.MaxValue;
	}

	#endregion
}
