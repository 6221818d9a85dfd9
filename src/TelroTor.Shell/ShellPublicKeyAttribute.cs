using System;
using System.Text;

namespace TelroTor.Shell
{
    /// <summary>
    /// Allows configuring the internal shell dll.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ShellPublicKeyAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the public key.
        /// </summary>
        /// <value>
        /// The decoded public key of the license server.
        /// </value>
        internal string PublicKey { get; set; }

        /// <summary>
        /// Gets or sets the name of the calling context.
        /// </summary>
        /// <value>
        /// The name of the calling context.
        /// </value>
        internal string CallingContextName { get; set; }

        /// <summary>
        /// Sets the licence check dll settings.
        /// </summary>
        /// <param name="callingContextName">The calling application/module.</param>
        /// <param name="publicKeySerialized">The public key.</param>
        public ShellPublicKeyAttribute(string callingContextName, string publicKeySerialized)
        {
            // The argument is Base64 of the UTF-8 XML key text, and the decoded XML is what gets
            // stored. Malformed Base64 throws here, during ShellManager's attribute scan.
            var b = Convert.FromBase64String(publicKeySerialized);
            var str = Encoding.UTF8.GetString(b);

            this.PublicKey = str;
            this.CallingContextName = callingContextName;
        }
    }
}
