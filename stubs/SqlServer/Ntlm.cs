using System;

namespace SqlServerStandIn
{
    /// <summary>The server side of an NTLM sign-in, as a plain sign-in stand-in: it answers the
    /// client's NEGOTIATE message with a CHALLENGE and lets any AUTHENTICATE message in.</summary>
    class Ntlm
    {
        public byte[] Challenge(byte[] negotiate)
        {
            return null;
        }

        public bool Authenticate(byte[] authenticate)
        {
            return false;
        }
    }
}
