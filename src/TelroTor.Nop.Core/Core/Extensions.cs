/*
 * Turns a stored license into the admin display model: the license text is parsed through the
 * shell manager, and the parsed licensed modules, license type, holder, expiry and status become
 * HTML fragments joined with line breaks. A license that cannot be parsed produces null instead of
 * a model.
 */
using Nop.Core.Infrastructure;
using Nop.Services.Helpers;
using TelroTor.Nop.Core.Domain;
using TelroTor.Nop.Core.Models;
using TelroTor.Nop.Core.Services;
using TelroTor.Shell.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelroTor.Nop.Core
{
    public static class Extensions
    {

        public static ManagedLicenseModel ToModel(this ManagedLicense license)
        {
            var model = new ManagedLicenseModel()
            {
                Id = license.Id,
                License = license.License,
            };





            // The text is parsed against the "TelroTor.Nop" context. On failure, null is returned
            // before any module or detail text is set, so callers must be ready to skip null
            // models.
            if (!TelroTor.Shell.ShellManager.TryParse(license.License,"TelroTor.Nop", out var shell))
            {
                return null;
            }


            var modules = shell.GetCustomValues("module");


            // Each value of the license's "module" custom field becomes one line of the HTML list.
            model.Modules = string.Join("<br/>",modules);


            var helper = EngineContext.Current.Resolve<IDateTimeHelper>();

            // The UTC expiry is shifted into the store's default time zone and printed in
            // invariant culture. A license with no expiry shows "Lifetime".
            var exp = shell.ExpirationDateTimeUtc.HasValue ? helper.ConvertToUserTime(shell.ExpirationDateTimeUtc.Value, TimeZoneInfo.Utc, helper.DefaultStoreTimeZone).ToString(CultureInfo.InvariantCulture) : "Lifetime";

            string status = shell.HasExpired ? "Expired" : "Active";

            if (shell.ExpirationDateTimeUtc.HasValue)
            {

                // TimeSpan.Days truncates, so an expiry 3.7 days away gives 3 and the status
                // "Active (Expires in 3 days)". One of 1.2 days gives "1 day". An expired license
                // keeps "Expired", because only "Active" is rewritten.
                if (shell.ExpirationDateTimeUtc.Value.Subtract(DateTime.UtcNow).Days < 10)
                {

                    var days = shell.ExpirationDateTimeUtc.Value.Subtract(DateTime.UtcNow).Days;
                    if (days < 10 && status == "Active")
                    {
                        status = "Active (Expires in " + days + (days > 1 ? " days" : " day") + ")";
                    }

                }


            }


            model.Details=string.Join("<br/>",new List<string>() {
                $"<b>License type</b>: {shell.LicenseType}",
                "<b>Issued to</b>: "+shell.IssuedTo,
                "<b>Valid upto</b>: "+exp,
                 "<b>Status</b>: "+status


            });
           

            return model;
        }
    }
}
