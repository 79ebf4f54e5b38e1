// Stand-in for the Android host's Java.IO: a file path over System.IO.
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }

        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsDirectory || IsFile;

        public long Length() => IsFile ? new FileInfo(Path).Length : 0;

        public File[] ListFiles() => IsDirectory ? Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;

        public Task<File[]> ListFilesAsync() => Task.FromResult(ListFiles());

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            if (IsFile) System.IO.File.Delete(Path);
            else if (IsDirectory) Directory.Delete(Path);
            else return false;
            return true;
        }

        public override string ToString() => Path;
    }
}
