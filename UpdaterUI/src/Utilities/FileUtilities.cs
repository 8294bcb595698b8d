using System;
using System.IO;

namespace UpdaterUI.Utilities
{
    public sealed class FileUtilities
    {
        /// <summary>
        /// Write a single byte out to a file.
        /// </summary>
        /// <param name="fileHandle">Handle to the file to write to</param>
        /// <param name="b">The byte to write.</param>

        public static void FileWrite(FileStream fileHandle, byte b)
        {
            byte[] buffer = new byte[1];
            buffer[0] = b;
            FileWrite(fileHandle, buffer, buffer.Length);
        }

        public static void FileWrite(FileStream fileHandle, byte b, int count)
        {
            byte[] buffer = new byte[count];
            for (int i = 0; i < count; i++)
                buffer[i] = b;
            FileWrite(fileHandle, buffer, buffer.Length);
        }

        /// <summary>
        /// Write a range of bytes out to a file.
        /// </summary>
        /// <param name="fileHandle">Handle to the file to write to</param>
        /// <param name="buffer">The bytes to write.</param>
        /// <param name="count">The number of bytes to write.</param>
        public static void FileWrite(FileStream fileHandle, byte[] buffer, int count)
        {
            try
            {
                fileHandle.Write(buffer, 0, count);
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
        /// Read a sequence of bytes from a file at a specified
        /// position.
        /// </summary>
        /// <param name="fileHandle">The handle to the file to read it from.</param>
        /// <param name="buffer">An array of bytes where the read values are stored.</param>
        /// <param name="offset">Position in the file to start reading the bytes from.</param>
        /// <param name="length">Length of the array of bytes</param>
        /// <returns>Number of bytes actually read.</returns>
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
        /// Move a file's read/write pointer.
        /// </summary>
        /// <param name="fileHandle">Handle to the file to move.</param>
        /// <param name="offset">Number of bytes to move the pointer.</param>
        /// <param name="origin">Reference point to move from
        /// (In the file, at its beginning, or at its end.)</param> 
        /// <returns></returns>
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

        /// <summary>
        /// Close a file.
        /// </summary>
        /// <param name="fileHandle">Handle to the file to close</param>
        public static void FileClose(FileStream fileHandle)
        {
            if (fileHandle != null)
                fileHandle.Close();
        }

        public static FileStream FileCreate(string filenameAndPath)
        {
            try
            {
                String extension = Path.GetExtension(filenameAndPath);
                if (String.IsNullOrEmpty(extension))
                    throw new Exception("Filename is not valid.");	            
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
                if (String.IsNullOrEmpty(filenameAndPath))
                    throw new ArgumentNullException(filenameAndPath);
                if (File.Exists(filenameAndPath))
                    File.Delete(filenameAndPath);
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
                    FileInfo info = new FileInfo(filenameAndPath);
                    return (uint)info.Length;
                }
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
        

        public static bool FileCopy(string sourceFilenameAndPath, string targetFilenameAndPath, 
                                    bool overwriteExisting)
        {
            try
            {
                String sourceExtension = Path.GetExtension( sourceFilenameAndPath );
                if ( String.IsNullOrEmpty( sourceExtension ) )
                    throw new ArgumentException( "Filename is not valid.", "sourceFilenameAndPath" );

                String targetExtension = Path.GetExtension( targetFilenameAndPath );
                if ( String.IsNullOrEmpty( targetExtension ) )
                    throw new ArgumentException( "Filename is not valid.", "targetFilenameAndPath" );

                return FileCopyImpl( sourceFilenameAndPath, targetFilenameAndPath, overwriteExisting );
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

        private static bool FileCopyImpl(String sourceFilenameAndPath, 
                                            String targetFilenameAndPath, bool overwriteExisting)
        {
            if (sourceFilenameAndPath == targetFilenameAndPath)
                return false;

            string targetPath = Path.GetDirectoryName(targetFilenameAndPath);
            if (!DirectoryUtilities.CreateDirectory(targetPath))
                return false;

            File.Copy(sourceFilenameAndPath, targetFilenameAndPath, overwriteExisting);

            return FileCompare(sourceFilenameAndPath, targetFilenameAndPath);
        }

        /// <summary>
        /// Compares the length and the contents of two files
        /// </summary>
        /// <param name="sourceFilenameAndPath">The path of the first file
        /// to compare.</param>
        /// <param name="filenameAndPathToCompare">The path of the second
        /// file to compare.</param>
        /// <returns>True if 1 file holds the same bytes as the other.
        /// False otherwise.</returns>
        public static bool FileCompare(String sourceFilenameAndPath, 
                                       String filenameAndPathToCompare)
        {
            try
            {
                String sourceExtension = Path.GetExtension(sourceFilenameAndPath);
                if (String.IsNullOrEmpty( sourceExtension ) )
                    throw new ArgumentException( "Filename is not valid.", "sourceFilenameAndPath" );

                String targetExtension = Path.GetExtension(filenameAndPathToCompare);
                if (String.IsNullOrEmpty(targetExtension))
                    throw new ArgumentException( "Filename is not valid.", "filenameAndPathToCompare" );

                return FileCompareImpl( sourceFilenameAndPath, 
                                        filenameAndPathToCompare );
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

        private static bool FileCompareImpl(string filenameAndPath, 
                                            string filenameAndPathToCompare)
        {
            FileStream fileHandle1 = null;
            FileStream fileHandle2 = null;

            try
            {
                // get handles
                fileHandle1 = File.OpenRead(filenameAndPath);
                fileHandle2 = File.OpenRead(filenameAndPathToCompare);

                // Compare lengths.
                if (fileHandle1.Length != fileHandle2.Length)
                    return false;

                // Compare contents.
                int b;
                do
                {
                    b = fileHandle1.ReadByte();
                    if (b != fileHandle2.ReadByte())
                        return false;
                } while (b != -1);

                return true;
            }
            finally
            {
                // release handles
                if (fileHandle1 != null)
                    fileHandle1.Close();
                if (fileHandle2 != null)
                    fileHandle2.Close();
            }
        }
    }

    public class FileUtilitiesException : Exception 
    { 
        public string ErrorMessage
        {
            get { return Message; }
        }

        public FileUtilitiesException(Exception innerException) 
        : base("FileUtilitiesException", innerException) { } 
    }
}
