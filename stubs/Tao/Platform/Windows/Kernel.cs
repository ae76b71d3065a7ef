// Replaces the Tao.Platform.Windows package, which no package registry serves: only the members
// that the game calls.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Tao Framework wrapper for kernel32.dll.
	/// </summary>
	public static class Kernel
	{
		#region --- Native library ---

		private const string KERNEL_NATIVE_LIBRARY = "kernel32.dll";
		private const CallingConvention CALLING_CONVENTION = CallingConvention.StdCall;

		#endregion

		#region --- Native methods ---

		[DllImport(KERNEL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern int GetTickCount();

		[DllImport(KERNEL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool QueryPerformanceFrequency(out long frequency);

		[DllImport(KERNEL_NATIVE_LIBRARY, EntryPoint="QueryPerformanceCounter", CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern int QueryPerformanceCounterFast(out long performanceCount);

		[DllImport(KERNEL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool SetProcessWorkingSetSize(IntPtr handle, int minimumWorkingSetSize, int maximumWorkingSetSize);

		#endregion
	}
}
