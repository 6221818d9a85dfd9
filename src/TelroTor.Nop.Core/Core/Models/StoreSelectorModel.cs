/*
 * Backs a store picker: the selected store id, labelled through a resource key, the dropdown
 * options (started empty by the constructor) and a return URL.
 */
namespace TelroTor.Nop.Core.Models;

using Microsoft.AspNetCore.Mvc.Rendering;
using global::Nop.Web.Framework.Mvc.ModelBinding;
using System.Collections.Generic;

public class StoreSelectorModel
{
    public StoreSelectorModel() => AvailableStores = new List<SelectListItem>();

    [NopResourceDisplayName("TelroTor.Core.Fields.SelectStore")]
    public int ActiveStoreId { get; set; }

    public string ReturnUrl { get; set; }

    public IList<SelectListItem> AvailableStores { get; set; }
}
