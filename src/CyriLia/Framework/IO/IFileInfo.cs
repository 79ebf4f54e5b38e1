/*
 * Read-only file facts: full name and creation time.
 */
using System;

namespace CyriLia.Framework.IO
{
    public interface IFileInfo
    {
        DateTime CreationTime { get; }

        string FullName { get; }
    }
}
