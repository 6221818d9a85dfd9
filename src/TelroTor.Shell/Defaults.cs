/*
 * RSA key sizes in bits for the two providers that ShellVerifier creates.
 */
namespace TelroTor.Shell
{
    public static class Defaults
    {
        public const int ServerKeyLength = 1024;
        public const int ClientKeyLength = 1024;
    }
}
