/*
 * Hashes a string with SHA-1 by feeding its ASCII bytes to a BouncyCastle digest and turning the
 * 20-byte result into 40 lowercase hex characters, with BitConverter's dashes removed.
 */
using System;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Utilities;

namespace CyriLia.Framework.Security
{
    public static class SHA1
    {
        public static string Hash (string input)
        {
            byte[] data = Strings.ToAsciiByteArray (input);
            var shaDigest = new Sha1Digest ();

            shaDigest.BlockUpdate (data, 0, data.Length);

            byte[] bytes = new byte[shaDigest.GetDigestSize()];
            shaDigest.DoFinal (bytes, 0);

            return BitConverter.ToString(bytes).ToLower().Replace("-", string.Empty);
        }
    }
}
