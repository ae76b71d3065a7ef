/*
 * Declares gdi32.dll calls and structs for copying a bitmap into a DIB section. The structs mirror
 * the Win32 layouts field for field, so their order and types must not change. GetObject reads a
 * bitmap's size and format into BITMAP, and BITMAPINFO describes the section that CreateDIBSection
 * makes. CreateCompatibleDC, SelectObject and BitBlt copy between bitmaps, and DeleteDC and
 * DeleteObject free the handles afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace ico_zonga
{
    /// <summary>
    /// gdi32.dll declarations for copying an icon's bitmaps into 32-bit DIB sections.
    /// </summary>
    public static class Gdi32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public ushort bmPlanes;
            public ushort bmBitsPixel;
            /// <summary>
            /// GetObject fills this with the pixel address only for a DIB section; for a
            /// device-dependent bitmap it stays null.
            /// </summary>
            public IntPtr bmBits;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFOHEADER
        {
            public uint biSize;
            public int biWidth;
            /// <summary>
            /// A positive height makes a bottom-up DIB whose first row in memory is the bottom one;
            /// a negative height makes it top-down.
            /// </summary>
            public int biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFO
        {
            public BITMAPINFOHEADER bmiHeader;
            /// <summary>
            /// Stands for the first RGBQUAD of the colour table, held as one uint; a 32-bit BI_RGB
            /// section uses no colour table.
            /// </summary>
            public uint bmiColors;
        }

        /// <summary>
        /// cbBuffer should be the marshalled size of BITMAP; the call returns the number of bytes
        /// written, or 0 when it fails.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetObject(IntPtr hgdiobj, int cbBuffer, out BITMAP lpvObject);

        /// <summary>
        /// ppvBits receives the address of the section's pixel memory, which GDI owns and releases
        /// when DeleteObject frees the returned handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static unsafe extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, void* ppvBits, IntPtr hSection, uint dwOffset);

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdc, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
