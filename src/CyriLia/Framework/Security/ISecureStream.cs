using System.Threading.Tasks;

namespace CyriLia.Framework.Security
{
    /// <summary>
    /// A stream that decrypts a secure file (header + AES content) as it is read.
    /// </summary>
    public interface ISecureStream
    {
        ISecureFileHeader Header { get; set; }

        long FullLength { get; }

        Task LoadPath(string path);
    }
}
