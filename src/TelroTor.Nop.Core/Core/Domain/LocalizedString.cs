/*
 * Holds a resource key, its text and an integer release number.
 */
namespace TelroTor.Nop.Core.Domain
{
    public class LocalizedString
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public int Release { get; set; }
    }
}
