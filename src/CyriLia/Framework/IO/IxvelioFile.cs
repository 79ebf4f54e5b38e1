/*
 * Implements IFile over PCLStorage. Most methods resolve the absolute path with
 * GetFileFromPathAsync. Create instead maps the path to one relative to LocalStorage, using the
 * same rule as IxvelioDirectory, because it creates through LocalStorage. Most failures come back
 * as false, Stream.Null or null rather than as exceptions. Size and OpenWrite let lookup errors
 * propagate.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Runtime;
using Java.Interop;
using PCLStorage;

namespace CyriLia.Framework.IO
{
    public class IxvelioFile : IFile
    {
        /// <summary>
        /// Set by IxvelioFileSystem; only Create uses it, through ValidateInternalPath.
        /// </summary>
        public bool AdjustPath { get; set; }

        public async Task<bool> Exists(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                var file = await FileSystem.Current.GetFileFromPathAsync(path).ConfigureAwait(false);
                return file != null;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Callers must handle two empty results: Stream.Null when no file is found, and null when
        /// the lookup or open throws.
        /// </summary>
        public virtual async Task<Stream> OpenRead(string path)
        {
            try
            {
                var file = await FileSystem.Current.GetFileFromPathAsync(path).ConfigureAwait(false);
                if (file == null)
                    return Stream.Null;
                return await file.OpenAsync(PCLStorage.FileAccess.Read).ConfigureAwait(false);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the size by opening the file for reading and taking the stream Length; a missing
        /// file gives 0.
        /// </summary>
        public async Task<long> Size(string path)
        {
            var file = await FileSystem.Current.GetFileFromPathAsync(path).ConfigureAwait(false);
            if (file == null)
                return 0;

            long size = 0;
            using (var stream = await file.OpenAsync(PCLStorage.FileAccess.Read).ConfigureAwait(false))
            {
                if (stream != null)
                    size = stream.Length;
                if (stream != null)
                    stream.Close();
            }
            return size;
        }

        /// <summary>
        /// Opens an existing file for reading and writing; a missing file gives Stream.Null.
        /// </summary>
        public async Task<Stream> OpenWrite(string path)
        {
            var file = await FileSystem.Current.GetFileFromPathAsync(path).ConfigureAwait(false);
            if (file == null)
                return Stream.Null;
            return await file.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).ConfigureAwait(false);
        }


        /// <summary>
        /// Creates the file or replaces it, and returns it open for reading and writing; the caller
        /// owns the stream and must dispose it. Any failure gives Stream.Null.
        /// </summary>
        public async Task<Stream> Create(string path)
        {
            var internalPath = ValidateInternalPath(path);
            Stream stream = Stream.Null;
            try
            {
                var pclFile = await FileSystem.Current.LocalStorage.CreateFileAsync(internalPath, CreationCollisionOption.ReplaceExisting).ConfigureAwait(false);

                stream = await pclFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // ignored
            }
            return stream;
        }

        private string ValidateInternalPath(string path)
        {
            // Same mapping as IxvelioDirectory: strip the LocalStorage root, then a leading separator
            // when AdjustPath is set.
            var internalPath = path.Replace(FileSystem.Current.LocalStorage.Path, "");
            if (path != internalPath && AdjustPath)
            {
                if (internalPath.StartsWith(PortablePath.DirectorySeparatorChar.ToString()))
                {
                    internalPath = internalPath.Substring(1);
                }
            }

            return internalPath;
        }

        /// <summary>
        /// A missing file, or a failed delete, is ignored without a signal.
        /// </summary>
        public async Task Delete(string path)
        {
            try
            {
                var file = await FileSystem.Current.GetFileFromPathAsync(path).ConfigureAwait(false);
                if (file == null)
                    return;

                await file.DeleteAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// newName is a name, not a path. ReplaceExisting overwrites a sibling with that name. The
        /// result is true only when the file was found and the rename finished without throwing.
        /// </summary>
        public async Task<bool> Rename(string path, string newName)
        {
            bool status = false;
            try
            {
                var file = await FileSystem.Current.GetFileFromPathAsync(path).ConfigureAwait(false);
                if (file != null)
                {
                    await file.RenameAsync(newName, NameCollisionOption.ReplaceExisting);
                    status = true;
                }
            }
            catch (Exception)
            {
            }
            return status;
        }
    }
}
