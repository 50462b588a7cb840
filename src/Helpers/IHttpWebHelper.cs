/*
 * Fetches the body of a URL as text.
 */
namespace Installer.Core.Helpers
{
	public interface IHttpWebHelper
	{
		string GetData(string url);
	}
}
