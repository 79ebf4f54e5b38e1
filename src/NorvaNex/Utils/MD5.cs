/*
 * Hashes the ASCII bytes of a string with the BouncyCastle MD5 digest and returns the 16-byte
 * result as 32 lowercase hex characters.
 */
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Utilities;
using System;

namespace NorvaNex.Utils
{
    static class Md5
    {
        public static string Hash(string input)
        {
            var bytes = Strings.ToAsciiByteArray(input);

            var md5 = new MD5Digest();
            md5.BlockUpdate(bytes, 0, bytes.Length);

            var result = new byte[md5.GetDigestSize()];
            md5.DoFinal(result, 0);

            // BitConverter gives text such as "AB-CD-…", which is lowercased and stripped of
            // dashes.
            return BitConverter.ToString(result).ToLower().Replace("-", string.Empty);
        }
    }
}
