/*
 * Adapts a System.IO.FileInfo to IFileInfo, exposing its creation time and full path.
 */
using System;
using System.IO;

namespace CyriLia.Framework.IO
{
    public class IxvelioFileInfo : IFileInfo
    {
        private FileSystemInfo info;

        public IxvelioFileInfo(FileInfo info)
        {
            this.info = info;
        }

        public DateTime CreationTime { get { return info.CreationTime; } }

        public string FullName { get { return info.FullName; } }
    }
}
