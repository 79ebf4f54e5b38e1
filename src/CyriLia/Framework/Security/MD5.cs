/*
 * Computes the MD5 digest of a string's ASCII bytes with BouncyCastle and returns it as 32
 * lowercase hex characters without dashes, the form the AES key derivations and header checksum
 * use.
 */
using System;

namespace CyriLia.Framework.Security
{
    public static class MD5
    {
        public static string Hash(string input)
        {
            var inputBytes = Org.BouncyCastle.Utilities.Strings.ToAsciiByteArray(input);
            var md5 = new Org.BouncyCastle.Crypto.Digests.MD5Digest();
            md5.BlockUpdate(inputBytes, 0, inputBytes.Length);
            byte[] hash = new byte[md5.GetDigestSize()];
            md5.DoFinal(hash, 0);

            return BitConverter.ToString(hash).ToLower().Replace("-", string.Empty);
        }
    }
}
