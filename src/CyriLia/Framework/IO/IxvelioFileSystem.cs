/*
 * Hands out path, file, directory and file-info helpers, each created on first access and then
 * reused. AdjustPath is computed once in the constructor and copied into the file and directory
 * helpers when they are created.
 */
using System;
using System.Security.Cryptography;
using PCLStorage;
using Path = System.IO.Path;

namespace CyriLia.Framework.IO
{
    public class IxvelioFileSystem : IRDPFileSystem
    {
        private IDirectory _directory;

        private IFileInfoFactory infoFactory;

        private IFile _file;

        private IPath _path;

        internal bool AdjustPath { get; }

        public IxvelioFileSystem()
        {
            var root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal, System.Environment.SpecialFolderOption.DoNotVerify);
            var subPath = $"{PortablePath.DirectorySeparatorChar}subPath";
            var documentsPath = System.IO.Path.Combine(root, subPath);
            // This probes how Path.Combine joins the root with a segment that starts with the
            // separator. If the result loses the root or holds a doubled separator, AdjustPath is
            // set. With '/' as separator, "/subPath" is rooted, so Combine returns it alone and
            // the flag comes out true.
            AdjustPath = !documentsPath.Contains(root) || documentsPath.Contains($"{PortablePath.DirectorySeparatorChar}{subPath}");
        }

        public IPath Path
        {
            get => _path ?? (_path = new IxvelioPath());
        }

        public IFile File
        {
            get => _file ?? (_file = new IxvelioFile()
            {
                AdjustPath = AdjustPath

            });
        }

        public IDirectory Directory
        {
            get => _directory ?? (_directory = new IxvelioDirectory()
            {
                AdjustPath = AdjustPath

            });
        }

        public IFileInfoFactory FileInfo
        {
            get => infoFactory ?? (infoFactory = new IxvelioInfoFactory());
        }
    }
}
