/*
 * Exposes the regular IxvelioFileSystem but replaces file access with a lazily created
 * SecureFileWrapper that shares its AdjustPath; directory, path and file-info calls pass straight
 * through.
 */
using CyriLia.Framework.IO;

namespace CyriLia.Framework.Security
{
    public class SecureFileSystem : IRDPFileSystem
    {
        private IxvelioFileSystem regularFs;

        public SecureFileSystem()
        {
            this.regularFs = new IxvelioFileSystem();
        }

        private IFile file;
        public IFile File => this.file ?? (this.file = new SecureFileWrapper { AdjustPath = regularFs.AdjustPath });

        public IDirectory Directory => regularFs.Directory;

        public IPath Path => regularFs.Path;

        public IFileInfoFactory FileInfo => regularFs.FileInfo;
    }
}
