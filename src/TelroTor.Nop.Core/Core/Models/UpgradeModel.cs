/*
 * Reports whether an upgrade succeeded and carries a redirect URL.
 */
namespace TelroTor.Nop.Core.Models;

public class UpgradeModel
{
    public bool Success { get; set; }

    public string RedirectUrl { get; set; }
}
