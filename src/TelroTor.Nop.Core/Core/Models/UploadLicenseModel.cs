/*
 * Result of a license upload: an error flag with its message text.
 */
namespace TelroTor.Nop.Core.Models;

public class UploadLicenseModel
{
    public bool IsError { get; set; }

    public string ErrorText { get; set; }
}
