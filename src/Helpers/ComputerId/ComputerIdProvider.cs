/*
 * Builds a computer identifier from the system volume's GUID and the Windows MachineGuid registry
 * value, joined by a colon with all dashes removed. The identifier is computed once per instance.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Installer.Core.Helpers.ComputerId
{
	public class ComputerIdProvider : IComputerIdProvider
	{
		private readonly Lazy<string> _lazyCompId = new Lazy<string>(GetComputerIdImpl);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool GetVolumeNameForVolumeMountPoint(string lpszVolumeMountPoint, [Out] StringBuilder lpszVolumeName, uint cchBufferLength);

		public string GetComputerId()
		{
			return _lazyCompId.Value;
		}

		private static string GetComputerIdImpl()
		{
			var systemVolumeGuid = GetSystemVolumeGuid();
			var machineGuid = GetMachineGuid();
			return $"{systemVolumeGuid}:{machineGuid}".Replace("-", string.Empty);
		}

		private static string GetMachineGuid()
		{
			return (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", string.Empty);
		}

		private static string GetSystemVolumeGuid()
		{
			// GetVolumeNameForVolumeMountPoint returns a path of the form \\?\Volume{GUID}\; the
			// pattern keeps the text between the braces, or an empty string when there are none.
			const string pattern = "{(.*)}";
			var rootSysDir = Path.GetPathRoot(string.IsNullOrEmpty(Environment.SystemDirectory) ? "/" : Environment.SystemDirectory);
			return Regex.Match(GetVolumeNamePinvokeWrapper(rootSysDir), pattern).Groups[1].Value;
		}

		private static string GetVolumeNamePinvokeWrapper(string systemDiskName)
		{
			const uint bufferLength = 100;
			// allocate the necessary buffer
			var outputBuffer = new StringBuilder((int)bufferLength);
			// invoke the Pinvoked function
			if (!GetVolumeNameForVolumeMountPoint(systemDiskName, outputBuffer, bufferLength))
			{
				// A failed call throws the exception mapped from the last Win32 error, so no
				// identifier is produced.
				Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
			}
			return outputBuffer.ToString();
		}
	}
}
