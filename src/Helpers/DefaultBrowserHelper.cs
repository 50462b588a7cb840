/*
 * Reads the ProgId of the user's default browser for http links, or an empty string when none is
 * chosen.
 */

namespace Installer.Core.Helpers
{
	public static class DefaultBrowserHelper
	{
		private const string UserChoiceKey = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

		public static string GetDefaultBrowser()
		{
			using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(UserChoiceKey))
			{
				return key?.GetValue("ProgId") as string ?? string.Empty;
			}
		}
	}
}
