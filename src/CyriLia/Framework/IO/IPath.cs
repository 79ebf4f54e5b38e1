/*
 * Path helpers: Combine joins any number of string parts, and FileFolder takes a path.
 */
namespace CyriLia.Framework.IO
{
    public interface IPath
    {
        string Combine(params string[] args);

        string FileFolder(string path);
    }

}
