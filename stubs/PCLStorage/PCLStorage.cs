// Stand-in for PCLStorage (not served here): files and folders really on disk, through System.IO.
// LocalStorage is the app's files folder, as on the phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PCLStorage
{
    public enum FileAccess { Read, ReadAndWrite }

    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum NameCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists }

    public enum ExistenceCheckResult { NotFound, FileExists, FolderExists }

    public static class PortablePath
    {
        public static char DirectorySeparatorChar => Path.DirectorySeparatorChar;

        public static string Combine(params string[] paths) => Path.Combine(paths);
    }

    public interface IFile
    {
        string Name { get; }
        string Path { get; }
        Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default);
        Task DeleteAsync(CancellationToken cancellationToken = default);
        Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists, CancellationToken cancellationToken = default);
        Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting, CancellationToken cancellationToken = default);
    }

    public interface IFolder
    {
        string Name { get; }
        string Path { get; }
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default);
        Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default);
        Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default);
        Task<IList<IFolder>> GetFoldersAsync(CancellationToken cancellationToken = default);
        Task DeleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IFileSystem
    {
        IFolder LocalStorage { get; }
        Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default);
        Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default);
    }

    public static class FileSystem
    {
        public static IFileSystem Current { get; } = new DiskFileSystem();
    }

    internal class DiskFileSystem : IFileSystem
    {
        public IFolder LocalStorage => new DiskFolder(Android.App.Application.Context.FilesDir.AbsolutePath);

        public Task<IFile> GetFileFromPathAsync(string path, CancellationToken cancellationToken = default)
            => Task.FromResult<IFile>(File.Exists(path) ? new DiskFile(path) : null);

        public Task<IFolder> GetFolderFromPathAsync(string path, CancellationToken cancellationToken = default)
            => Task.FromResult<IFolder>(Directory.Exists(path) ? new DiskFolder(path) : null);
    }

    internal class DiskFile : IFile
    {
        public DiskFile(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; private set; }

        public Task<Stream> OpenAsync(FileAccess fileAccess, CancellationToken cancellationToken = default)
        {
            Stream stream = fileAccess == FileAccess.Read
                ? new FileStream(Path, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)
                : new FileStream(Path, FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
            return Task.FromResult(stream);
        }

        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            if (!File.Exists(Path))
                throw new FileNotFoundException(Path);
            File.Delete(Path);
            return Task.CompletedTask;
        }

        public Task RenameAsync(string newName, NameCollisionOption collisionOption = NameCollisionOption.FailIfExists, CancellationToken cancellationToken = default)
            => MoveAsync(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Path), newName), collisionOption, cancellationToken);

        /// <summary>
        /// Only ReplaceExisting overwrites. GenerateUniqueName fails like FailIfExists, with the
        /// IOException File.Move throws, where PCLStorage picks a free numbered name. RenameAsync
        /// goes through here too.
        /// </summary>
        public Task MoveAsync(string newPath, NameCollisionOption collisionOption = NameCollisionOption.ReplaceExisting, CancellationToken cancellationToken = default)
        {
            File.Move(Path, newPath, collisionOption == NameCollisionOption.ReplaceExisting);
            Path = newPath;
            return Task.CompletedTask;
        }
    }

    internal class DiskFolder : IFolder
    {
        public DiskFolder(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar));
        public string Path { get; }

        private string Full(string name) => System.IO.Path.Combine(Path, name);

        /// <summary>
        /// When the file exists, GenerateUniqueName gives back that file as OpenIfExists does,
        /// unlike PCLStorage, which creates a new file under a numbered name.
        /// </summary>
        public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Full(desiredName);
            if (File.Exists(path) && option == CreationCollisionOption.FailIfExists)
                throw new IOException("File already exists: " + path);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            if (!File.Exists(path) || option == CreationCollisionOption.ReplaceExisting)
                File.Create(path).Dispose();
            return Task.FromResult<IFile>(new DiskFile(path));
        }

        /// <summary>
        /// When the folder exists, GenerateUniqueName gives back that folder, unlike PCLStorage,
        /// which creates one under a numbered name.
        /// </summary>
        public Task<IFolder> CreateFolderAsync(string desiredName, CreationCollisionOption option, CancellationToken cancellationToken = default)
        {
            var path = Full(desiredName);
            if (Directory.Exists(path) && option == CreationCollisionOption.FailIfExists)
                throw new IOException("Folder already exists: " + path);
            if (Directory.Exists(path) && option == CreationCollisionOption.ReplaceExisting)
                Directory.Delete(path, true);
            Directory.CreateDirectory(path);
            return Task.FromResult<IFolder>(new DiskFolder(path));
        }

        public Task<ExistenceCheckResult> CheckExistsAsync(string name, CancellationToken cancellationToken = default)
        {
            var path = Full(name);
            var result = File.Exists(path) ? ExistenceCheckResult.FileExists
                : Directory.Exists(path) ? ExistenceCheckResult.FolderExists : ExistenceCheckResult.NotFound;
            return Task.FromResult(result);
        }

        public Task<IList<IFile>> GetFilesAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<IList<IFile>>(Directory.GetFiles(Path).Select(f => (IFile)new DiskFile(f)).ToList());

        public Task<IList<IFolder>> GetFoldersAsync(CancellationToken cancellationToken = default)
            => Task.FromResult<IList<IFolder>>(Directory.GetDirectories(Path).Select(d => (IFolder)new DiskFolder(d)).ToList());

        /// <summary>
        /// Deletes any folder, the LocalStorage root included, which PCLStorage refuses with an
        /// IOException.
        /// </summary>
        public Task DeleteAsync(CancellationToken cancellationToken = default)
        {
            Directory.Delete(Path, true);
            return Task.CompletedTask;
        }
    }
}
