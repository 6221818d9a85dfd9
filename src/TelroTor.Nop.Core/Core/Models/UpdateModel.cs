/*
 * Holds an update check result: whether an update exists, its version, a list of change notes and
 * its URL.
 */
using System.Collections.Generic;
using Nop.Web.Framework.Models;

namespace TelroTor.Nop.Core.Models;

public record UpdateModel : BaseNopModel
{
	#region Properties

	public bool UpdateAvailable { get; set; }

	public string Version { get; set; }

	public IList<string> Changes { get; set; }

	public string UpdateUrl { get; set; }

	#endregion
}
