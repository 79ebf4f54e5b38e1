/*
 * Opens an embedded resource whose manifest name contains the given text and returns it as a
 * memory stream positioned at the start. It returns null when no name matches or the lookup
 * throws.
 */
using System;
using System.IO;
using System.Linq;

namespace NorvaNex.Utilities
{
    public class AssemblyUtility
    {
        public static Stream Resource(string resouceName)
        {
            Stream stream = null;
            try
            {
                var assembly = typeof(AssemblyUtility).Assembly;
                // Matching is by substring, and the first manifest name that contains the text
                // wins.
                var fullPath = assembly.GetManifestResourceNames().ToList().Find(s => s.Contains(resouceName));
                if (!string.IsNullOrEmpty(fullPath))
                {
                    stream = assembly.GetManifestResourceStream(fullPath);
                }
            }
            catch (Exception)
            {
                stream = null;
            }


            //Transforma stream em Memory Stream para evitar "ObjectDisposedException" em multiplas leituras simultaneas.
            if (stream != null && !(stream is MemoryStream))
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                stream.Dispose();
                stream = copy;
            }

            if (stream != null)
            {
                if (stream.CanSeek)
                {
                    // Rewinds after the copy, because CopyTo leaves the new stream at its end.
                    stream.Seek(0, SeekOrigin.Begin);
                }
            }

            return stream;
        }
    }
}
