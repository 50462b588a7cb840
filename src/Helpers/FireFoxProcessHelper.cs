/*
 * Registered at startup for the Firefox checks of the install screens; no member is used yet.
 */
namespace Installer.Core.Helpers
{
	public class FireFoxProcessHelper
	{
	}
}
