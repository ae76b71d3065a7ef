/*
 * Declares user32.dll calls and structs for two tasks. One is finding the desktop list view
 * window, learning which process owns it and sending it messages. The other is reading the current
 * cursor and its icon bitmaps. The structs mirror the Win32 layouts, so field order and types must
 * not change. Icons from CopyIcon are the caller's to free with DestroyIcon, and the bitmaps
 * GetIconInfo returns must be freed with DeleteObject.
 */
using System;
using System.Runtime.InteropServices;

namespace ico_zonga
{
    /// <summary>
    /// user32.dll declarations for reading the desktop list view and the cursor image.
    /// </summary>
    public static class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// LVITEMW; blittable, since it is copied byte for byte into the list view's process.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LVITEM
        {
            /// <summary>
            /// Flags that say which fields the list view reads or fills, such as LVIF_TEXT for
            /// pszText.
            /// </summary>
            public uint mask;
            public int iItem;
            public int iSubItem;
            public uint state;
            public uint stateMask;
            /// <summary>
            /// When the struct is sent to another process, this must be an address in that process,
            /// with cchTextMax giving the buffer's size in characters.
            /// </summary>
            public IntPtr pszText;
            public int cchTextMax;
            public int iImage;
            /// <summary>
            /// The IntPtr fields make the size and offsets depend on this process's pointer size.
            /// </summary>
            public IntPtr lParam;
            public int iIndent;
            public int iGroupId;
            public uint cColumns;
            public IntPtr puColumns;
            public IntPtr piColFmt;
            public int iGroup;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ICONINFO
        {
            /// <summary>
            /// Nonzero for an icon and zero for a cursor; only a cursor uses its hotspot.
            /// </summary>
            public int fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            /// <summary>
            /// Null for a monochrome cursor, whose hbmMask then holds the AND and XOR masks stacked
            /// at twice the height.
            /// </summary>
            public IntPtr hbmColor;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CURSORINFO
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before GetCursorInfo, or the call
            /// fails.
            /// </summary>
            public int cbSize;
            /// <summary>
            /// CURSOR_SHOWING (1) is set while the cursor is visible.
            /// </summary>
            public int flags;
            public IntPtr hCursor;
            /// <summary>
            /// Position in screen coordinates.
            /// </summary>
            public POINT ptScreenPos;
        }

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// Blocks until the target window's thread has handled the message.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Returns the thread id; the process id comes out through lpdwProcessId.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        public static extern int GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

        [DllImport("user32.dll")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern IntPtr CopyIcon(IntPtr hIcon);

        [DllImport("user32.dll")]
        public static extern bool GetCursorInfo(out CURSORINFO pci);
    }
}
