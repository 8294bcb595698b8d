/*
 * Thin wrappers over FileStream and File that turn any exception into FileUtilitiesException, with
 * the original as InnerException. Each catch lets an already wrapped exception through unchanged,
 * so nested calls such as FileCopy into FileCompare wrap only once. The create, copy and compare
 * entry points reject paths without an extension before touching the disk. FileCopy makes the
 * target folder through DirectoryUtilities.CreateDirectory, copies the file, and then confirms the
 * copy with a byte-by-byte FileCompare.
 */
namespace UpdaterUI.Utilities
{
    using System;
    using System.IO;

	public sealed class FileUtilities
	{        
        public static void FileWrite(FileStream fileHandle, byte b)
        {
            // Wraps the byte in a one-element array, so the buffer overload does both the write
            // and the exception wrapping.
            byte[] buffer = new byte[] { b };
            FileWrite(fileHandle, buffer, buffer.Length);
        }

        /// <summary>
        /// Writes count copies of b in one call. A count of 0 writes nothing, and a negative count
        /// fails at the array allocation, outside the wrapping try.
        /// </summary>
        public static void FileWrite(FileStream fileHandle, byte b, int count)
        {
            byte[] buffer = new byte[count];
            for (int i = 0; i < count; i++)
            {
                buffer[i] = b;
            }
            FileWrite(fileHandle, buffer, buffer.Length);
        }

        public static void FileWrite(FileStream fileHandle, byte[] buffer, int count)
        {
            try
            {
                fileHandle.Write(buffer, 0, count);
            }
            catch (FileUtilitiesException)
            {
                // throw; rethrows with the original stack trace intact.
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        /// <summary>
        /// Returns the number of bytes actually read, which can be below length and is 0 at end of
        /// stream. buffer must hold offset + length bytes.
        /// </summary>
        public static int FileRead(FileStream fileHandle, ref byte[] buffer, int offset, int length)
        {
            try
            {
                return fileHandle.Read(buffer, offset, length);
            }
            catch (FileUtilitiesException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        /// <summary>
        /// Returns the new position. offset is an int, so a single seek moves at most about 2 GB
        /// from origin.
        /// </summary>
        public static long FileSeek(FileStream fileHandle, int offset, SeekOrigin origin)
        {
            try
            {
                return fileHandle.Seek(offset, origin);
            }
            catch (FileUtilitiesException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        public static void FileClose(FileStream fileHandle)
        {
            // A null handle is allowed and does nothing.
            if (fileHandle != null)
            {
                fileHandle.Close();
            }
        }

        public static FileStream FileCreate(string filenameAndPath)
        {
            try
            {
                string extension = Path.GetExtension(filenameAndPath);
                // Only the extension is checked: \Temp\log is rejected and \Temp\log.txt is
                // accepted. File.Create then truncates any existing file.
                if (string.IsNullOrEmpty(extension))
                {
                    throw new Exception("Filename is not valid.");
                }
                return File.Create(filenameAndPath);
            }
            catch (FileUtilitiesException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        public static void FileDelete(string filenameAndPath)
        {
            try
            {
                if (string.IsNullOrEmpty(filenameAndPath))
                {
                    // Null and empty paths both raise here and leave wrapped as
                    // FileUtilitiesException, while a file that does not exist is not an error.
                    throw new ArgumentNullException(filenameAndPath);
                }
                if (File.Exists(filenameAndPath))
                {
                    File.Delete(filenameAndPath);
                }
            }
            catch (FileUtilitiesException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        public static uint GetFileSizeInBytes(string filenameAndPath)
        {
            try
            {
                if (File.Exists(filenameAndPath))
                {
                    FileInfo fi = new FileInfo(filenameAndPath);
                    // The cast to uint holds sizes up to 4,294,967,295 bytes.
                    return (uint) fi.Length;
                }

                // A missing file reports 0, the same as an empty one.
                return 0;
            }
            catch (FileUtilitiesException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        public static bool FileCopy(string sourceFilenameAndPath, string targetFilenameAndPath, bool overwriteExisting)
        {
            try
            {
                string extension = Path.GetExtension(sourceFilenameAndPath);
                if (string.IsNullOrEmpty(extension))
                {
                    throw new ArgumentException("Filename is not valid.", "sourceFilenameAndPath");
                }
                extension = Path.GetExtension(targetFilenameAndPath);
                if (string.IsNullOrEmpty(extension))
                {
                    throw new ArgumentException("Filename is not valid.", "targetFilenameAndPath");
                }

                // false comes back for identical paths, for a target folder that cannot be made,
                // or for contents that differ after the copy.
                return FileCopyImpl(sourceFilenameAndPath, targetFilenameAndPath, overwriteExisting);
            }
            catch (FileUtilitiesException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        private static bool FileCopyImpl(string sourceFilenameAndPath, string targetFilenameAndPath, bool overwriteExisting)
        {
            // Plain case-sensitive string equality, without resolving the paths.
            if (sourceFilenameAndPath == targetFilenameAndPath)
            {
                return false;
            }

            string targetDir = Path.GetDirectoryName(targetFilenameAndPath);
            if (!DirectoryUtilities.CreateDirectory(targetDir))
            {
                return false;
            }
            // With overwriteExisting false, an existing target makes File.Copy throw, and FileCopy
            // wraps that exception.
            File.Copy(sourceFilenameAndPath, targetFilenameAndPath, overwriteExisting);

            // now verify the copied file is the same
            return FileCompare(sourceFilenameAndPath, targetFilenameAndPath);
        }

        public static bool FileCompare(string sourceFilenameAndPath, string filenameAndPathToCompare)
        {
            try
            {
                string extension = Path.GetExtension(sourceFilenameAndPath);
                if (string.IsNullOrEmpty(extension))
                {
                    throw new ArgumentException("Filename is not valid.", "sourceFilenameAndPath");
                }
                extension = Path.GetExtension(filenameAndPathToCompare);
                if (string.IsNullOrEmpty(extension))
                {
                    throw new ArgumentException("Filename is not valid.", "filenameAndPathToCompare");
                }

                return FileCompareImpl(sourceFilenameAndPath, filenameAndPathToCompare);
            }
            catch (FileUtilitiesException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        private static bool FileCompareImpl(string filenameAndPath, string filenameAndPathToCompare)
        {
            FileStream file1 = null;
            FileStream file2 = null;

            try
            {
                // If the second open throws, the finally block still closes the first stream.
                file1 = File.OpenRead(filenameAndPath);
                file2 = File.OpenRead(filenameAndPathToCompare);

                // check the file sizes first	
                if (file1.Length != file2.Length)
                {
                    return false;
                }

                // then the contents
                int b;
                // The lengths are equal here, so both streams hit -1 together. For two 3-byte
                // files, three pairs are compared, the fourth read gives -1 on both, and the loop
                // ends with true.
                do
                {
                    b = file1.ReadByte();
                    if (b != file2.ReadByte())
                    {
                        return false;
                    }
                } while (b != -1);

                return true;
            }
            finally
            {
                if (file1 != null)
                {
                    file1.Close();
                }
                if (file2 != null)
                {
                    file2.Close();
                }
            }
        }
    }

    public class FileUtilitiesException : Exception
    {
        /// <summary>
        /// Message is always the fixed text FileUtilitiesException, and the cause lives in
        /// InnerException.
        /// </summary>
        public FileUtilitiesException(System.Exception e) : base("FileUtilitiesException", e) { }

        /// <summary>
        /// Returns that fixed Message, not the inner exception's text.
        /// </summary>
        public string ErrorMessage
        {
            get { return Message; }
        }
    }
}
