using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Syrenor.SqlSpec
{
	/// <summary>
	/// Finds the process that started this one, through ntdll's process information (Windows
	/// only; elsewhere the call throws and the caller carries on).
	/// </summary>
	internal static class ParentProcessUtilities
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct ProcessBasicInformation
		{
			internal IntPtr ExitStatus;
			internal IntPtr PebBaseAddress;
			internal IntPtr AffinityMask;
			internal IntPtr BasePriority;
			internal IntPtr UniqueProcessId;
			internal IntPtr InheritedFromUniqueProcessId;
		}

		[DllImport("ntdll.dll")]
		private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
			ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

		/// <summary>
		/// The parent of the current process, or null when it has already exited.
		/// </summary>
		internal static Process GetParentProcess()
		{
			ProcessBasicInformation pbi = new ProcessBasicInformation();
			int returnLength;
			int status = NtQueryInformationProcess(Process.GetCurrentProcess().Handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
			if (status != 0)
				throw new System.ComponentModel.Win32Exception(status);
			try
			{
				return Process.GetProcessById(pbi.InheritedFromUniqueProcessId.ToInt32());
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}
}
