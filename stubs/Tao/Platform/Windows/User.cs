// Replaces the Tao.Platform.Windows package, which no package registry serves: only the members
// that the game calls.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Tao Framework wrapper for user32.dll.
	/// </summary>
	public static class User
	{
		#region --- Native library ---

		private const string USER_NATIVE_LIBRARY = "user32.dll";
		private const CallingConvention CALLING_CONVENTION = CallingConvention.StdCall;

		#endregion

		#region --- Native constants ---

		public const int CDS_FULLSCREEN = 0x00000004;

		#endregion

		#region --- Native methods ---

		[DllImport(USER_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern IntPtr GetDC(IntPtr windowHandle);

		[DllImport(USER_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool ReleaseDC(IntPtr windowHandle, IntPtr deviceContext);

		/// <summary>
		/// A zero devMode with flags 0 restores the mode stored in the registry.
		/// </summary>
		[DllImport(USER_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern int ChangeDisplaySettings(IntPtr devMode, int flags);

		#endregion
	}
}
