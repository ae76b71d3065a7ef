// Replaces the Tao.Platform.Windows package, which no package registry serves: only the members
// that the game calls.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Tao.Platform.Windows
{
	/// <summary>
	/// Tao Framework wrapper for gdi32.dll.
	/// </summary>
	public static class Gdi
	{
		#region --- Native library ---

		private const string GDI_NATIVE_LIBRARY = "gdi32.dll";
		private const CallingConvention CALLING_CONVENTION = CallingConvention.StdCall;

		#endregion

		#region --- Native constants ---

		public const int PFD_DOUBLEBUFFER = 0x00000001;
		public const int PFD_DRAW_TO_WINDOW = 0x00000004;
		public const int PFD_SUPPORT_OPENGL = 0x00000020;
		public const byte PFD_TYPE_RGBA = 0;
		public const byte PFD_MAIN_PLANE = 0;

		#endregion

		#region --- Native structures ---

		[StructLayout(LayoutKind.Sequential)]
		public struct PIXELFORMATDESCRIPTOR
		{
			public short nSize;
			public short nVersion;
			public int dwFlags;
			public byte iPixelType;
			public byte cColorBits;
			public byte cRedBits;
			public byte cRedShift;
			public byte cGreenBits;
			public byte cGreenShift;
			public byte cBlueBits;
			public byte cBlueShift;
			public byte cAlphaBits;
			public byte cAlphaShift;
			public byte cAccumBits;
			public byte cAccumRedBits;
			public byte cAccumGreenBits;
			public byte cAccumBlueBits;
			public byte cAccumAlphaBits;
			public byte cDepthBits;
			public byte cStencilBits;
			public byte cAuxBuffers;
			public byte iLayerType;
			public byte bReserved;
			public int dwLayerMask;
			public int dwVisibleMask;
			public int dwDamageMask;
		}

		#endregion

		#region --- Native methods ---

		[DllImport(GDI_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern int ChoosePixelFormat(IntPtr deviceContext, ref PIXELFORMATDESCRIPTOR pixelFormatDescriptor);

		[DllImport(GDI_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool SetPixelFormat(IntPtr deviceContext, int pixelFormat, ref PIXELFORMATDESCRIPTOR pixelFormatDescriptor);

		[DllImport(GDI_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool SwapBuffers(IntPtr deviceContext);

		#endregion
	}
}
