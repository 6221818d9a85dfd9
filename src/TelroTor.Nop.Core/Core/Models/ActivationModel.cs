/*
 * Holds the fields of an activation form. Plugin name, email and order id take localized display
 * labels from resource keys; the flags, plugin identifiers, store list and chosen store id have
 * none.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace TelroTor.Nop.Core.Models;

public record ActivationModel : BaseNopEntityModel
{
	#region Constructors

	public ActivationModel()
	{
		// Stores starts as an empty list so a view can enumerate it before any items are added.
		Stores = new List<SelectListItem>();
	}

	#endregion

	#region Properties

	[NopResourceDisplayName("Plugins.TelroTor.Nop.Core.Fields.PluginName")]
	public string PluginName { get; set; }

	[NopResourceDisplayName("Plugins.TelroTor.Nop.Core.Fields.Email")]
	public string Email { get; set; }

	[NopResourceDisplayName("Plugins.TelroTor.Nop.Core.Fields.OrderId")]
	public string OrderId { get; set; }

	public bool Deactivate { get; set; }

	public bool Status { get; set; }

	public string PluginSku { get; set; }

	public string PluginCode { get; set; }

	public IList<SelectListItem> Stores { get; set; }

	public int StoreId { get; set; }

	#endregion
}
