/*
 * Gives an identifier of this computer.
 */
namespace Installer.Core.Helpers.ComputerId
{
	public interface IComputerIdProvider
	{
		string GetComputerId();
	}
}
