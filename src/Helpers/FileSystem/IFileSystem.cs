/*
 * The file and folder operations the flows use, so they can be replaced.
 */
namespace Installer.Core.Helpers.FileSystem
{
	public interface IFileSystem
	{
		void DeleteFile(string filePath);
		void DeleteDirectory(string dirPath, bool recursive = true);
		void CopyFile(string sourceFilePath, string destinationFilePath, bool overwrite = true);
	}
}
