using System;
using System.Diagnostics;

namespace UpdaterUI.Utilities
{
    /// <summary>
    /// Version information of a native file such as a driver DLL.
    /// </summary>
    public class NativeFile
    {
        public Version Version { get; private set; }

        public static NativeFile GetFileInfo(string filenameAndPath)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(filenameAndPath);
            return new NativeFile
            {
                Version = new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart)
            };
        }
    }
}
