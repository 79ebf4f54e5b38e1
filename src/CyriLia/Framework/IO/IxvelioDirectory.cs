/*
 * Implements IDirectory over PCLStorage's FileSystem.Current. Create and Exists turn an absolute
 * path into one relative to LocalStorage through ValidatePath. Delete, Move and the listing
 * methods resolve absolute paths with GetFolderFromPathAsync. Delete and Move walk subfolders
 * recursively; Delete swallows per-item errors, and Move lets them propagate. Size walks the tree
 * with Java.IO.File on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using PCLStorage;
using Java.Interop;
using Java.IO;

namespace CyriLia.Framework.IO
{
    public class IxvelioDirectory : IDirectory
    {

        /// <summary>
        /// Set by IxvelioFileSystem. When true, a leading separator left after the storage root is
        /// stripped is also removed.
        /// </summary>
        public bool AdjustPath { get; set; }

        /// <summary>
        /// Exists is checked with the original absolute path. CreateFolderAsync still uses
        /// OpenIfExists, so a folder that appears between the check and the create is simply
        /// opened.
        /// </summary>
        public async Task Create(string path)
        {
            // Remove o primeiro caracter
            var internalPath = ValidatePath(path);

            if (!await Exists(path).ConfigureAwait(false))
            {
                await FileSystem.Current.LocalStorage.CreateFolderAsync(internalPath, CreationCollisionOption.OpenIfExists).ConfigureAwait(false);
            }
        }

        // Coloca a raiz até um caractere antes do path, para evitar cair no bug da nossa implementação do File Plugin
        private string ValidatePath(string path)
        {
            // Replace removes the root wherever it occurs. With a root of "/data/files",
            // "/data/files/ed/1" becomes "/ed/1", and with AdjustPath set, "ed/1". A path without
            // the root is returned unchanged.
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

        public async Task<bool> Exists(string path)
        {
            try
            {
                var internalPath = ValidatePath(path);
                // The root itself maps to an empty relative path, so it is answered directly.
                if (path == FileSystem.Current.LocalStorage.Path)
                    return true;
                // Only FolderExists counts, so a file at that path gives false; any exception from
                // the check also gives false.
                return (await FileSystem.Current.LocalStorage.CheckExistsAsync(internalPath).ConfigureAwait(false)) == ExistenceCheckResult.FolderExists;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// A missing folder, or one that cannot be resolved, is a silent no-op.
        /// </summary>
        public async Task Delete(string path, bool recursive = true)
        {
            if (!await Exists(path).ConfigureAwait(false))
                return;

            var folder = await FileSystem.Current.GetFolderFromPathAsync(path).ConfigureAwait(false);
            if (folder == null)
                return;

            // With recursive false, the folder is deleted in a single call with no walk over its
            // contents.
            if (recursive == false)
                await folder.DeleteAsync().ConfigureAwait(false);
            else
            {
                // Subfolders are removed first, each by a recursive Delete, which recurses by
                // default; a failure on one does not stop the others.
                var dirs = await folder.GetFoldersAsync().ConfigureAwait(false);
                foreach (var dir in dirs)
                {
                    try
                    {
                        await Delete(dir.Path).ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                        // Não da pra logar aqui.
                        // No caso do FileNotFoundException, pode ocorrer do pcl não renomear para .bin,
                        // como ele faz de outro lado, então pode existir aqui o .not, e nao .bin, enquanto folter
                        // dao o valor de .bin, nao existem.
                        // Usar delete.bin da base pode dar erro de FileNotFoundException, entao temos que engolir a exception aqui e seguir o fluxo                        
                    }
                }

                IList<PCLStorage.IFile> files = new List<PCLStorage.IFile>();
                // Existence is checked again after the subfolder pass; if the folder has gone, the
                // file list stays empty and the file pass does nothing.
                if (await Exists(path))
                {
                    files = await folder.GetFilesAsync().ConfigureAwait(false);
                }

                foreach (var file in files)
                {
                    try
                    {
                        await file.DeleteAsync().ConfigureAwait(false);
                    }
                    catch (Exception) { }
                }
                // The final folder delete also swallows errors, so a recursive Delete never throws
                // once the folder has been resolved.
                try
                {
                    // Delete do folder.
                    await folder.DeleteAsync().ConfigureAwait(false);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Moves contents rather than renaming. For example, "/a" holding x.txt and c/y.txt, moved
        /// to "/b", gives "/b/x.txt" and "/b/c/y.txt", and "/a" is then deleted. Nothing is caught,
        /// so a failure partway leaves some items moved.
        /// </summary>
        public async Task Move(string fromPath, string toPath)
        {
            if (!await Exists(toPath).ConfigureAwait(false))
                await Create(toPath).ConfigureAwait(false);

            var fromFolder = await FileSystem.Current.GetFolderFromPathAsync(fromPath).ConfigureAwait(false);
            var toFolder = await FileSystem.Current.GetFolderFromPathAsync(toPath).ConfigureAwait(false);

            var files = await fromFolder.GetFilesAsync().ConfigureAwait(false);
            foreach (var file in files)
            {
                var targetPath = PortablePath.Combine(toFolder.Path, file.Name);
                // ReplaceExisting lets a moved file overwrite a file of the same name in the
                // target.
                await file.MoveAsync(targetPath, NameCollisionOption.ReplaceExisting).ConfigureAwait(false);
            }

            var dirs = await fromFolder.GetFoldersAsync().ConfigureAwait(false);
            foreach (var dir in dirs)
            {
                var targetPath = PortablePath.Combine(toPath, dir.Name);
                await Move(dir.Path, targetPath).ConfigureAwait(false);
            }

            // The source is deleted only after its files and subfolders have been moved.
            await fromFolder.DeleteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns full paths of the folder's direct files; a null or empty path, or an unresolved
        /// folder, gives an empty array.
        /// </summary>
        public async Task<string[]> GetFiles(string path)
        {
            if (string.IsNullOrEmpty(path))
                return new string[0];

            var folder = await FileSystem.Current.GetFolderFromPathAsync(path).ConfigureAwait(false);
            if (folder == null)
                return new string[0];

            var result = await folder.GetFilesAsync().ConfigureAwait(false);
            var files = new string[result.Count];
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = result[i].Path;
            }
            return files;
        }

        public async Task<string[]> GetDirectories(string path)
        {
            if (string.IsNullOrEmpty(path))
                return new string[0];

            var folder = await FileSystem.Current.GetFolderFromPathAsync(path).ConfigureAwait(false);
            if (folder == null)
                return new string[0];

            var result = await folder.GetFoldersAsync().ConfigureAwait(false);
            var dirs = new List<string>(result.Count);
            for (int i = 0; i < result.Count; i++)
            {
                var dirName = result[i].Name;
                // ignora as pastas com __ (mac os <- ios) e .dirs.
                // Isso inclui a pasta .pcl, pcl.blob - storage do pcl.storage
                if (dirName.IndexOf("__", StringComparison.Ordinal) == 0
                    || dirName.IndexOf(".", StringComparison.Ordinal) == 0)
                    continue;

                // Full paths are returned, though the filter above tests only the folder name.
                dirs.Add(result[i].Path);
            }
            return dirs.ToArray();
        }

        /// <summary>
        /// Total bytes of a file, or of every file below a directory; directories themselves add 0.
        /// For example, a directory with a 100-byte file and a subfolder holding a 50-byte file
        /// gives 150. A missing path gives 0.
        /// </summary>
        public Task<long> Size(string path)
        {
            if (string.IsNullOrEmpty(path))
                return Task.FromResult((long)0);

            return Task.Run<long>(async () =>
            {
                var info = new Java.IO.File(path);
                if (!info.Exists())
                    return 0;

                long size = 0;
                if (info.IsDirectory)
                {
                    // A null listing is treated as empty, so an unreadable directory counts as 0.
                    var dirs = await info.ListFilesAsync().ConfigureAwait(false) ?? new Java.IO.File[0];
                    foreach (var item in dirs)
                    {
                        size += await Size(item.Path).ConfigureAwait(false);
                    }
                }
                else
                {
                    size = info.Length();
                }
                return size;
            });
        }
    }
}
