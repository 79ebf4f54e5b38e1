/*
 * Holds a fixed table of 17 AES base key strings, each joined from four parts, and hands them out
 * by index. The index is stored in a secure file's header so the same base key can be found again
 * when reading.
 */
using System;

namespace CyriLia.Framework.Security
{
    public class SecureKeys
    {
        static string SecureString(string p1, string p2, string p3, string p4) =>
            p1 + p2 + p3 + p4;

        static readonly string[] Keys = new string[]
        {
            SecureString("KEY01PT1", "KEY01PT2", "KEY01PT3", "KEY01PT4"),
            SecureString("KEY02PT1", "KEY02PT2", "KEY02PT3", "KEY02PT4"),
            SecureString("KEY03PT1", "KEY03PT2", "KEY03PT3", "KEY03PT4"),
            SecureString("KEY04PT1", "KEY04PT2", "KEY04PT3", "KEY04PT4"),
            SecureString("KEY05PT1", "KEY05PT2", "KEY05PT3", "KEY05PT4"),
            SecureString("KEY06PT1", "KEY06PT2", "KEY06PT3", "KEY06PT4"),
            SecureString("KEY07PT1", "KEY07PT2", "KEY07PT3", "KEY07PT4"),
            SecureString("KEY08PT1", "KEY08PT2", "KEY08PT3", "KEY08PT4"),
            SecureString("KEY09PT1", "KEY09PT2", "KEY09PT3", "KEY09PT4"),
            SecureString("KEY10PT1", "KEY10PT2", "KEY10PT3", "KEY10PT4"),
            SecureString("KEY11PT1", "KEY11PT2", "KEY11PT3", "KEY11PT4"),
            SecureString("KEY12PT1", "KEY12PT2", "KEY12PT3", "KEY12PT4"),
            SecureString("KEY13PT1", "KEY13PT2", "KEY13PT3", "KEY13PT4"),
            SecureString("KEY14PT1", "KEY14PT2", "KEY14PT3", "KEY14PT4"),
            SecureString("KEY15PT1", "KEY15PT2", "KEY15PT3", "KEY15PT4"),
            SecureString("KEY16PT1", "KEY16PT2", "KEY16PT3", "KEY16PT4"),
            SecureString("KEY17PT1", "KEY17PT2", "KEY17PT3", "KEY17PT4")
        };

        /// <summary>
        /// The index comes from a header byte; values outside 0 to 16 throw
        /// IndexOutOfRangeException. Each entry is 32 characters, the minimum AesKeyFromString
        /// accepts when Open(Stream) uses an entry directly.
        /// </summary>
        public static string CorrectKey(int index) => Security.SecureKeys.Keys[index];

        /// <summary>
        /// Next(Keys.Length) returns 0 to 16 inclusive, which fits the header's single key-index
        /// byte.
        /// </summary>
        public static int RandowKeyIndex() => (new Random()).Next(Keys.Length);
    }
}
