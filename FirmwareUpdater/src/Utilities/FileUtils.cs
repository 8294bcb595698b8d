/*
 * Static helpers that run FileStream and File operations and turn any failure into a
 * FileUtilitiesException, with the original error as its inner exception. The single-byte and
 * repeated-byte write overloads build a buffer and pass it to the array overload, so every write
 * goes through one wrapping path. Callers own the streams they get from FileCreate and release
 * them with FileClose.
 */
namespace FirmwareUpdater.Utilities
{
    using System;
    using System.IO;

    public sealed class FileUtils
    {
        public static void FileWrite(FileStream fileHandle, byte b)
        {
            byte[] buffer = { b };
            FileWrite(fileHandle, buffer, buffer.Length);
        }

        public static void FileWrite(FileStream fileHandle, byte b, int count)
        {
            // A count of zero writes nothing; a negative count throws here, before any try block,
            // so that error reaches the caller unwrapped.
            byte[] buffer = new byte[count];
            for (int i = 0; i < count; i++)
                buffer[i] = b;
            FileWrite(fileHandle, buffer, buffer.Length);
        }

        public static void FileWrite(FileStream fileHandle, byte[] buffer, int count)
        {
            try
            {
                // Writes from the start of buffer; a count larger than buffer.Length makes the
                // stream throw, and that error is wrapped below.
                fileHandle.Write(buffer, 0, count);
            }
            catch (FileUtilitiesException)
            {
                // Rethrown as is, so an error that is already wrapped is not nested a second time.
                throw;
            }
            catch (Exception e)
            {
                throw new FileUtilitiesException(e);
            }
        }

        public static ushort FileRead(FileStream fileHandle, ref byte[] buffer, int offset, int length)
        {
            try
            {
                // The count is cast to ushort, so it comes back correct only for lengths up to
                // 65535; a result of 0 means the end of the stream.
                return (ushort)(fileHandle.Read(buffer, offset, length));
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
            if (fileHandle != null)
            {
                // A null handle is ignored, and Close is not wrapped, so its errors reach the
                // caller unchanged.
                fileHandle.Close();
            }
        }

        public static FileStream FileCreate(string filenameAndPath)
        {
            try
            {
                string extension = Path.GetExtension(filenameAndPath);
                // A name with no extension, such as "log" or "data.", is rejected; the plain
                // Exception thrown here is wrapped below like any other error.
                if (string.IsNullOrEmpty(extension))
                {
                    throw new Exception("Filename is not valid.");
                }

                // File.Create overwrites an existing file and returns an open stream that the
                // caller must close.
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
                    // A null or empty path fails here, and this exception is wrapped below like
                    // the others.
                    throw new ArgumentNullException(filenameAndPath);
                }
                // A file that does not exist is not treated as an error.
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
                    return (uint)fi.Length;
                }
                else
                {
                    // A missing file gives 0, the same result as an empty file.
                    return 0;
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
    }
}
