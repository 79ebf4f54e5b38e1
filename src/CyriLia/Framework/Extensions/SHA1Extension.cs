/*
 * Hashes the UTF-8 bytes of a string and returns uppercase hex without dashes; a SHA-1 digest
 * gives 40 characters.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CyriLia.Framework.Extensions
{
    public static class SHA1Extension
    {
        public static string ComputeHash(this SHA1 sha, string input)
        {
            var data = sha.ComputeHash(new UTF8Encoding().GetBytes(input));
            return BitConverter.ToString(data).Replace("-", "");
        }
    }
}
