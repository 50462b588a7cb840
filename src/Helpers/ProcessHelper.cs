/*
 * Process lookups: whether a process of a name runs, and the parent of a process, found through a
 * Toolhelp32 snapshot of all processes.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Installer.Core.Helpers
{
	public static class ProcessHelper
	{
		/// <summary>
		/// Toolhelp32 flag that asks the snapshot for the processes of the system.
		/// </summary>
		private const uint SnapProcess = 0x00000002;
		/// <summary>
		/// CreateToolhelp32Snapshot signals failure with INVALID_HANDLE_VALUE, which is -1 and not
		/// zero, so that is the value compared.
		/// </summary>
		private static readonly IntPtr InvalidHandle = new IntPtr(-1);

		/// <summary>
		/// Mirrors PROCESSENTRY32 field by field in order, with szExeFile as its fixed
		/// 260-character buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct ProcessEntry32
		{
			/// <summary>
			/// Must hold the marshaled size of the structure before the first Process32First call,
			/// or the call fails.
			/// </summary>
			public uint dwSize;
			public uint cntUsage;
			public uint th32ProcessID;
			public IntPtr th32DefaultHeapID;
			public uint th32ModuleID;
			public uint cntThreads;
			public uint th32ParentProcessID;
			public int pcPriClassBase;
			public uint dwFlags;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szExeFile;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr CreateToolhelp32Snapshot(uint flags, uint processId);

		[DllImport("kernel32.dll")]
		private static extern bool Process32First(IntPtr snapshot, ref ProcessEntry32 entry);

		[DllImport("kernel32.dll")]
		private static extern bool Process32Next(IntPtr snapshot, ref ProcessEntry32 entry);

		[DllImport("kernel32.dll")]
		private static extern bool CloseHandle(IntPtr handle);

		public static bool IsProcessExist(string name)
		{
			// A null or empty name gives false without a lookup; GetProcessesByName takes the name
			// without its .exe extension.
			return !string.IsNullOrEmpty(name) && Process.GetProcessesByName(name).Length > 0;
		}

		/// <summary>
		/// Null when the process is not in the snapshot or its parent has already ended.
		/// </summary>
		public static Process GetParent(this Process process)
		{
			// With this flag the process id argument is ignored, so 0 covers the whole system.
			var snapshot = CreateToolhelp32Snapshot(SnapProcess, 0);
			if (snapshot == InvalidHandle)
				throw new InvalidOperationException("Cannot take a process snapshot.");
			try
			{
				var entry = new ProcessEntry32 { dwSize = (uint)Marshal.SizeOf(typeof(ProcessEntry32)) };
				// The same entry is reused across calls, so dwSize stays set for each
				// Process32Next.
				for (var found = Process32First(snapshot, ref entry); found; found = Process32Next(snapshot, ref entry))
				{
					if (entry.th32ProcessID == process.Id)
						return GetProcess((int)entry.th32ParentProcessID);
				}
				return null;
			}
			finally
			{
				// Runs on every path out, including the return from inside the loop, so the
				// snapshot handle is always closed.
				CloseHandle(snapshot);
			}
		}

		private static Process GetProcess(int id)
		{
			try
			{
				// GetProcessById throws ArgumentException when no process has this id, which
				// becomes a null parent here.
				return Process.GetProcessById(id);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
