/*
 * Declares P/Invoke bindings to winmm.dll for playing sounds and for the multimedia timer,
 * together with the flag and error constants those calls use. The private constructor means the
 * class is only used through its static members.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;


namespace Tao.Platform.Windows
{
	/// <summary>
	/// Tao Framework wrapper for winmm.dll.
	/// </summary>
	public sealed class Winmm
	{	
		#region --- Native library ---

		private const string WINMM_NATIVE_LIBRARY = "winmm.dll";
		private const CallingConvention CALLING_CONVENTION = CallingConvention.StdCall;

		#endregion
		
		#region --- Constructors ---
		
		private Winmm()
		{
		}

		#endregion
		
		#region --- Native constants ---

		/// <summary>
		/// SND_ values are bits combined with | for PlaySound's soundFlags; SND_RESOURCE already
		/// includes the SND_MEMORY bit 4, and SND_ALIAS_ID includes the SND_ALIAS bit.
		/// </summary>
		public static int SND_SYNC			= 0;
		public static int SND_ASYNC			= 1;
		public static int SND_NODEFAULT		= 2;
		public static int SND_MEMORY		= 4;
		public static int SND_LOOP			= 8;
		public static int SND_NOSTOP		= 16;
		public static int SND_NOWAIT		= 8192;
		public static int SND_ALIAS			= 65536;
		public static int SND_ALIAS_ID		= 1114112;
		public static int SND_FILENAME		= 131072;
		public static int SND_RESOURCE		= 262148;
		public static int SND_PURGE			= 64;
		public static int SND_APPLICATION	= 128;
		public static int TIMERR_BASE		= 96;
		public static int TIMERR_NOERROR	= 0;
		/// <summary>
		/// Equals 97, TIMERR_BASE plus one.
		/// </summary>
		public static int TIMERR_NOCANDO	= TIMERR_BASE + 1;

		#endregion

		#region --- Native methods ---

		[DllImport(WINMM_NATIVE_LIBRARY, EntryPoint="PlaySound", CharSet=CharSet.Auto, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern bool PlaySound(string sound, IntPtr mod, int soundFlags);
		
		/// <summary>
		/// timeBeginPeriod and timeEndPeriod return TIMERR_NOERROR or TIMERR_NOCANDO, and each
		/// begin call must be matched by an end call with the same period.
		/// </summary>
		[DllImport(WINMM_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern int timeBeginPeriod(int period);
		
		[DllImport(WINMM_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern int timeEndPeriod(int period);
		
		/// <summary>
		/// Returns milliseconds since system start; declared as int, so counts above int.MaxValue
		/// show as negative.
		/// </summary>
		[DllImport(WINMM_NATIVE_LIBRARY, CallingConvention=CALLING_CONVENTION), SuppressUnmanagedCodeSecurity]
		public static extern int timeGetTime();

		#endregion
	}
}
