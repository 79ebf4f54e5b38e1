/*
 * Extension methods that read the remainder of a stream into a byte array or a UTF-8 string.
 */
using System.IO;
using System.Text;

namespace CyriLia.Framework.Utilities
{
    public static class StreamHelper
    {
        public static byte[] ToBytes(this Stream stream)
        {
            // The stream must support Length and Position; the array size is what remains after
            // the current position.
            byte[] result = new byte[stream.Length - stream.Position];
            int offset = 0, read;
            // Read may return fewer bytes than requested, so the loop continues until the array is
            // full or the stream ends; if it ends early the array is trimmed.
            while (offset < result.Length && (read = stream.Read(result, offset, result.Length - offset)) > 0)
                offset += read;
            if (offset < result.Length)
                System.Array.Resize(ref result, offset);
            return result;
        }

        public static string String(this Stream stream, bool leaveOpen = false)
        {
            // BOM detection may override UTF-8. Disposing the reader closes the stream unless
            // leaveOpen is true.
            using (var sr = new StreamReader(stream, Encoding.UTF8, true, 2048, leaveOpen))
                return sr.ReadToEnd();
        }
    }
}
