/*
 * Folder helpers used by the installer and the file code. CreateDirectory and DeleteDirectory
 * report failure as false instead of throwing, while CopyDirectory lets copy errors propagate.
 * Paths under \Hard Disk get a stricter create rule, and deletion first clears attributes so that
 * read-only entries can be removed.
 */
namespace UpdaterUI.Utilities
{
    using System;
    using System.IO;

    public sealed class DirectoryUtilities
    {
        // Create all subdirectories of the path that do not already exist.
        public static bool CreateDirectory(string path)
        {
            try
            {
                if (path.StartsWith(@"\Hard Disk"))
                {
                    // Finds the mount folder: for \Hard Disk\Logs\A the next backslash is at index
                    // 10, giving \Hard Disk. A path with no further backslash is checked as a
                    // whole.
                    int secondSlashIndex = path.IndexOf("\\", 1);
                    string sdCardDir = secondSlashIndex < 0 ? path : path.Substring(0, secondSlashIndex);
                    if (!Directory.Exists(sdCardDir))
                    {
                        // a hard requirement is that the SD Card mount path must exist:
                        return false;
                    }
                    if (!Directory.Exists(path))
                    {
                        // Directory.CreateDirectory builds any missing intermediate folders below
                        // the mount.
                        Directory.CreateDirectory(path);
                    }
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(path);
                    if (!di.Exists)
                    {
                        di.Create();
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void CopyDirectory(string sourcePath, string destinationPath)
        {
            // A missing source is silently ignored. destinationPath must not be empty, because its
            // last character is read.
            if (Directory.Exists(sourcePath))
            {
                if (destinationPath[destinationPath.Length -1] != Path.DirectorySeparatorChar)
                {
                    destinationPath += Path.DirectorySeparatorChar;
                }

                if (!Directory.Exists(destinationPath))
                {
                    Directory.CreateDirectory(destinationPath);
                }

                string[] entries = Directory.GetFileSystemEntries(sourcePath);
                foreach (string entry in entries)
                {
                    if (Directory.Exists(entry))
                    {
                        CopyDirectory(entry, destinationPath + Path.GetFileName(entry));
                    }
                    else
                    {
                        // Existing target files are overwritten, and files found only in the
                        // destination are kept.
                        File.Copy(entry, destinationPath + Path.GetFileName(entry), true);
                    }
                }
            }
        }

        public static bool DeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    DirectoryInfo baseDir = new DirectoryInfo(path);
                    // Read-only or similar attributes would make the recursive Delete fail, so
                    // every entry is set to Normal first.
                    baseDir.Attributes = FileAttributes.Normal;
                    foreach (FileSystemInfo fis in baseDir.GetFileSystemInfos("*", SearchOption.AllDirectories))
                    {
                        fis.Attributes = FileAttributes.Normal;
                    }
                    baseDir.Delete(true);
                }
                // A path that does not exist also counts as success.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
