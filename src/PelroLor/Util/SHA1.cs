/*
 * Computes the SHA-1 digest of a string's ASCII bytes with BouncyCastle and returns it as
 * lowercase hex, 40 characters long.
 */
using System;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Utilities;

namespace PelroLor.Util
{
    public static class SHA1
    {
        public static string Hash(string input)
        {
            var inputBytes = Strings.ToAsciiByteArray(input);

            var sha1 = new Sha1Digest();
            sha1.BlockUpdate(inputBytes, 0, inputBytes.Length);

            var hash = new byte[sha1.GetDigestSize()];
            sha1.DoFinal(hash, 0);

            // For example, BitConverter gives "A9-99", and lowering it and removing the dashes
            // gives "a999".
            var result = BitConverter.ToString(hash).ToLower().Replace("-", string.Empty);

            return result;
        }
    }
}
