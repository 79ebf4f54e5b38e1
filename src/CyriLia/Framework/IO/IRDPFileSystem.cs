/*
 * Groups the path, file, directory and file-info services behind one object.
 */
namespace CyriLia.Framework.IO
{
    public interface IRDPFileSystem
    {
        IPath Path { get; }
       
        IFile File { get; }

        IDirectory Directory { get; }

        IFileInfoFactory FileInfo { get; }
    }

}
