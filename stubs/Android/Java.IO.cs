// Stand-in for the Android host's Java.IO: a file path over System.IO, the input stream base and its exception.
using System;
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
        /// <summary>
        /// Taken from the full path, so a bare name like "a" gives the current directory here,
        /// where java.io.File gives null.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => IsDirectory || IsFile;

        public long Length() => IsFile ? new FileInfo(Path).Length : 0;

        public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(Path)).ToUnixTimeMilliseconds() : 0;

        public File[] ListFiles() => IsDirectory ? Directory.GetFileSystemEntries(Path).Select(p => new File(p)).ToArray() : null;

        public Task<File[]> ListFilesAsync() => Task.FromResult(ListFiles());

        public string[] List() => IsDirectory ? Directory.GetFileSystemEntries(Path).Select(System.IO.Path.GetFileName).ToArray() : null;

        public bool Mkdir()
        {
            if (Exists() || !Directory.Exists(Parent ?? "")) return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            // Directory.Delete throws IOException on a non-empty directory, whereas
            // java.io.File.delete returns false there.
            if (IsFile) System.IO.File.Delete(Path);
            else if (IsDirectory) Directory.Delete(Path);
            else return false;
            return true;
        }

        public override string ToString() => Path;
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    /// <summary>A byte stream read one byte at a time (Read() gives -1 at the end).</summary>
    public abstract class InputStream : Java.Lang.Object
    {
        protected InputStream() { }
        protected InputStream(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public abstract int Read();

        public virtual int Read(byte[] b, int off, int len)
        {
            var n = 0;
            // A negative len returns 0 here, whereas Java's InputStream throws
            // IndexOutOfBoundsException.
            for (; n < len; n++)
            {
                var c = Read();
                if (c < 0) return n == 0 ? -1 : n;
                b[off + n] = (byte)c;
            }
            return n;
        }

        public virtual int Available() => 0;

        public virtual void Close() { }
    }
}
