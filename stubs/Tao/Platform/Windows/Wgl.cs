// Replaces the Tao.Platform.Windows package, which no package registry serves: only the members
// that the game calls.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Tao Framework wrapper for opengl32.dll.
	/// </summary>
	public static class Wgl
	{
		#region --- Native library ---

		private const string WGL_NATIVE_LIBRARY = "opengl32.dll";
		private const CallingConvention CALLING_CONVENTION = CallingConvention.StdCall;

		#endregion

		#region --- Native methods ---

		[DllImport(WGL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern IntPtr wglCreateContext(IntPtr deviceContext);

		[DllImport(WGL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool wglMakeCurrent(IntPtr deviceContext, IntPtr renderingContext);

		[DllImport(WGL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool wglDeleteContext(IntPtr renderingContext);

		#endregion
	}
}
