using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// The server side of an integrated (NTLM) sign-in, as a plain sign-in stand-in: it answers the
    /// client's NTLM NEGOTIATE message, bare or inside SPNEGO as GSSAPI sends it, with a CHALLENGE,
    /// and lets any AUTHENTICATE message in without checking it.
    /// </summary>
    class Ntlm
    {
        static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");
        static readonly byte[] NtlmOid = { 0x06, 0x0A, 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };
        bool spnego;

        static int Find(byte[] b)
        {
            for (int i = 0; i + Signature.Length + 4 <= b.Length; i++)
                if (b.Skip(i).Take(Signature.Length).SequenceEqual(Signature)) return i;
            return -1;
        }

        /// <summary>The CHALLENGE for a NEGOTIATE message, or null when the blob holds none.</summary>
        public byte[] Challenge(byte[] negotiate)
        {
            int at = Find(negotiate);
            if (at < 0 || BitConverter.ToInt32(negotiate, at + 8) != 1) return null;
            spnego = negotiate[0] == 0x60;
            // The client's flags, one of each pair chosen (Unicode over OEM, extended session security
            // over LM_KEY), the supplied-name flags dropped; TARGET_TYPE_DOMAIN and TARGET_INFO added.
            uint flags = BitConverter.ToUInt32(negotiate, at + 12) & ~0x3000u | 0x00810004;
            if ((flags & 0x1) != 0) flags &= ~0x2u;
            if ((flags & 0x80000) != 0) flags &= ~0x80u;
            byte[] name = Encoding.Unicode.GetBytes("STANDIN");
            MemoryStream info = new MemoryStream();
            BinaryWriter iw = new BinaryWriter(info);
            foreach (ushort id in new ushort[] { 2, 1, 4, 3 })
            {
                iw.Write(id);
                iw.Write((ushort)name.Length);
                iw.Write(name);
            }
            iw.Write((ushort)7);
            iw.Write((ushort)8);
            iw.Write(DateTime.UtcNow.ToFileTimeUtc());
            iw.Write(0);
            byte[] targetInfo = info.ToArray();

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            int payload = 56;
            w.Write(Signature);
            w.Write(2);
            w.Write((ushort)name.Length); w.Write((ushort)name.Length); w.Write(payload);
            w.Write(flags);
            byte[] challenge = new byte[8];
            new Random().NextBytes(challenge);
            w.Write(challenge);
            w.Write(0L);
            w.Write((ushort)targetInfo.Length); w.Write((ushort)targetInfo.Length); w.Write(payload + name.Length);
            w.Write(new byte[] { 10, 0, 0x63, 0x45, 0, 0, 0, 15 });
            w.Write(name);
            w.Write(targetInfo);
            byte[] message = ms.ToArray();
            if (!spnego) return message;
            // SPNEGO NegTokenResp: accept-incomplete, the NTLM mechanism, the CHALLENGE as response token.
            byte[] body = Der(0x30, Der(0xA0, new byte[] { 0x0A, 0x01, 0x01 }).Concat(Der(0xA1, NtlmOid)).Concat(Der(0xA2, Der(0x04, message))).ToArray());
            return Der(0xA1, body);
        }

        /// <summary>True when the blob holds an AUTHENTICATE message.</summary>
        public bool Authenticate(byte[] authenticate)
        {
            int at = Find(authenticate);
            return at >= 0 && BitConverter.ToInt32(authenticate, at + 8) == 3;
        }

        static byte[] Der(byte tag, byte[] content)
        {
            List<byte> b = new List<byte> { tag };
            if (content.Length < 0x80) b.Add((byte)content.Length);
            else if (content.Length < 0x100) { b.Add(0x81); b.Add((byte)content.Length); }
            else { b.Add(0x82); b.Add((byte)(content.Length >> 8)); b.Add((byte)content.Length); }
            b.AddRange(content);
            return b.ToArray();
        }
    }
}
