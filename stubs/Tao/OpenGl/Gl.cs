// Replaces the Tao.OpenGl package, which no package registry serves: only the members that
// the game calls, declared against opengl32.dll (mapped to Mesa's libGL under Mono).
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Tao.OpenGl
{
	/// <summary>
	/// OpenGL 1.1 binding for opengl32.dll.
	/// </summary>
	public static class Gl
	{
		#region --- Native library ---

		private const string GL_NATIVE_LIBRARY = "opengl32.dll";
		private const CallingConvention CALLING_CONVENTION = CallingConvention.StdCall;

		#endregion

		#region --- Native constants ---

		public const int GL_QUADS = 0x0007;
		public const int GL_DEPTH_BUFFER_BIT = 0x00000100;
		public const int GL_LEQUAL = 0x0203;
		public const int GL_SRC_ALPHA = 0x0302;
		public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;
		public const int GL_DEPTH_TEST = 0x0B71;
		public const int GL_BLEND = 0x0BE2;
		public const int GL_TEXTURE_2D = 0x0DE1;
		public const int GL_UNSIGNED_BYTE = 0x1401;
		public const int GL_MODELVIEW = 0x1700;
		public const int GL_PROJECTION = 0x1701;
		public const int GL_SMOOTH = 0x1D01;
		public const int GL_LINEAR = 0x2601;
		public const int GL_TEXTURE_MAG_FILTER = 0x2800;
		public const int GL_TEXTURE_MIN_FILTER = 0x2801;
		public const int GL_COLOR_BUFFER_BIT = 0x00004000;
		public const int GL_BGRA = 0x80E1;

		#endregion

		#region --- Native methods ---

		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glBegin(int mode);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glBindTexture(int target, int texture);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glBlendFunc(int sfactor, int dfactor);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glClear(int mask);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glClearColor(float red, float green, float blue, float alpha);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glClearDepth(double depth);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glColor3f(float red, float green, float blue);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glColor4f(float red, float green, float blue, float alpha);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glDeleteTextures(int n, int[] textures);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glDepthFunc(int func);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glDisable(int cap);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glEnable(int cap);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glEnd();
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glFlush();
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glGenTextures(int n, out int textures);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glLoadIdentity();
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glMatrixMode(int mode);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glOrtho(double left, double right, double bottom, double top, double zNear, double zFar);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glRotatef(float angle, float x, float y, float z);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glShadeModel(int mode);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glTexCoord2f(float s, float t);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, IntPtr pixels);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glTexParameteri(int target, int pname, int param);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glTranslatef(float x, float y, float z);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glVertex2f(float x, float y);
		[DllImport(GL_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern void glViewport(int x, int y, int width, int height);

		#endregion
	}
}
