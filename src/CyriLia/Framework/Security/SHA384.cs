/*
 * Hashes a string with SHA-384 by feeding its ASCII bytes to a BouncyCastle digest and turning the
 * 48-byte result into 96 lowercase hex characters, with BitConverter's dashes removed.
 */
using System;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Crypto.Digests;

namespace CyriLia.Framework.Security
{
    public static class Sha384
    {
        public static string Hash (string input)
        {
            byte[] data = Strings.ToAsciiByteArray (input);
            var shaDigest = new Sha384Digest ();

            shaDigest.BlockUpdate (data, 0, data.Length);

            byte[] bytes = new byte[shaDigest.GetDigestSize()];
            shaDigest.DoFinal (bytes, 0);

            return BitConverter.ToString(bytes).ToLower().Replace("-", string.Empty);
        }
    }
}
