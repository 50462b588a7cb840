/*
 * Implements IFileSystem directly on System.IO file and directory calls.
 */
using System.IO;

namespace Installer.Core.Helpers.FileSystem
{
	public class RealFileSystem : IFileSystem
	{
		public void DeleteFile(string filePath)
		{
			// File.Delete does not throw when the file is already absent.
			File.Delete(filePath);
		}

		public void DeleteDirectory(string dirPath, bool recursive = true)
		{
			Directory.Delete(dirPath, recursive);
		}

		public void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite = true)
		{
			File.Copy(sourceFilePath, destinationFilePath, overwrite);
		}
	}
}
