/*
 * Holds the license fields deserialized from the decrypted JSON, along with derived read-only
 * values for expiry and for JSON text of the two dictionary fields.
 */
using Newtonsoft.Json;
using TelroTor.Shell.Extensions;
using System;
using System.Collections.Generic;

namespace TelroTor.Shell
{
    using System.Security.Cryptography;
    using TelroTor.Shell.Enum;

    public class ShellLicense
    {
        [JsonProperty]
        public string IssuedTo { get; set; }

        [JsonProperty]
        public LicenseType LicenseType { get; set; }

        [JsonProperty]
        public Dictionary<string, List<string>> Restrictions { get; set; }

        [JsonProperty]
        public Dictionary<string, List<string>> CustomValues { get; set; }

        [JsonProperty]
        public string OrderId { get; set; }

        /// <summary>
        /// A null expiration means the license never expires. The value is compared with
        /// DateTime.UtcNow, so it must hold UTC time. StartDateTimeUtc plays no part in this check.
        /// </summary>
        public bool HasExpired => this.ExpirationDateTimeUtc.HasValue && this.ExpirationDateTimeUtc.Value < DateTime.UtcNow;

        [JsonProperty]
        public DateTime? ExpirationDateTimeUtc { get; set; }

        [JsonProperty]
        public DateTime StartDateTimeUtc { get; set; }
        
        [JsonProperty]
        public string ProductName { get; set; }

        /// <summary>
        /// Returns Restrictions as a JSON string, or null when there is no dictionary. An empty
        /// dictionary still gives "{}".
        /// </summary>
        public string RestrictionsSerialized => this.Restrictions != null 
            ? JsonConvert.SerializeObject(this.Restrictions)
            : null;

        /// <summary>
        /// Works the same way as RestrictionsSerialized, but for CustomValues.
        /// </summary>
        public string CustomValuesSerialized => this.CustomValues != null
            ? JsonConvert.SerializeObject(this.CustomValues)
            : null;
    }
}
