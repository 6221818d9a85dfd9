/*
 * Thrown by ShellManager.Initialize when a context name already has a server public key
 * registered. The message ends with that name.
 */
using System;

namespace TelroTor.Shell
{
    public class PublicKeyAlreadyInitializedException : Exception
    {
        public PublicKeyAlreadyInitializedException(string contextName)
            : base("The public key has already been initialized for this application for context :" + contextName)
        {
        }
    }
}
