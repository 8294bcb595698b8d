using System;
using System.IO;

namespace UpdaterUI.Utilities
{
    public sealed class DirectoryUtilities
    {
        /// <summary>
        /// Create a folder (and all required subfolders).
        /// </summary>
        /// <param name="path">The path of the folder to create.</param>
        /// <returns>True if successful; False otherwise.</returns>
		public static bool CreateDirectory( string path )
		{
			try
			{
				if ( path.StartsWith( "\\Hard Disk" ) )
				{
					int index = path.IndexOf( "\\", 1 );
					string hardDisk = path.Substring( 0, index );
					if ( !Directory.Exists( hardDisk ) )
						return false;
					if ( !Directory.Exists( path ) )
						Directory.CreateDirectory( path );
				}
				else
				{
					DirectoryInfo info = new DirectoryInfo( path );

					if( !info.Exists )
						info.Create();
				}
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
		}

		public static void CopyDirectory( string sourcePath, string destinationPath )
		{
			if ( Directory.Exists( sourcePath ) )
			{
				if ( destinationPath[ destinationPath.Length-1] != Path.DirectorySeparatorChar )
					destinationPath += Path.DirectorySeparatorChar;

				if ( !Directory.Exists( destinationPath ) )
					Directory.CreateDirectory( destinationPath );

				String[] fileSystemEntries = Directory.GetFileSystemEntries( sourcePath );

				foreach ( string entry in fileSystemEntries )
				{
					if ( Directory.Exists( entry ) )
						CopyDirectory( entry, destinationPath + Path.GetFileName( entry ) );
					else
						File.Copy( entry, destinationPath + Path.GetFileName( entry ), true );
				}
			}
		}  

        /// <summary>
        /// Recursively delete a folder and all of its subfolders and files.
        /// </summary>
        /// <param name="path">The path of the folder to delete.</param>
        /// <returns>True if successful; False otherwise.</returns>
        public static bool DeleteDirectory(String path)
        {
			try
			{
				if ( Directory.Exists( path ) )
				{
					DirectoryInfo directory = new DirectoryInfo( path );
					directory.Attributes = FileAttributes.Normal;
					foreach ( FileSystemInfo info in directory.GetFileSystemInfos( "*", SearchOption.AllDirectories ) )
					{
						info.Attributes = FileAttributes.Normal;
					}
					directory.Delete( true );
				}
				return true;
			}
			catch ( Exception )
			{
				return false;
			}
        }
    }
}
