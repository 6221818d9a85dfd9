/*
 * Kinds of license stored in ShellLicense.LicenseType. Explicit numbers fix each kind's integer in
 * license JSON.
 */
using System;

namespace TelroTor.Shell.Enum
{
    public enum LicenseType
    {
        Floating = 0,
        Subscription = 1,
        Trial = 2,
        Perpetual = 3,
        None = 4,
    }
}
