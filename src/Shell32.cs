/*
 * Declares the shell32.dll calls and COM interfaces for walking the desktop shell folder.
 * GetDesktopFolder gives the root IShellFolder, whose EnumObjects yields an IEnumIDList of item ID
 * lists, and GetDisplayNameOf names each item. GetUIObjectOf with IID_IExtractIcon returns an
 * IExtractIconW for an item's icon. GetMalloc returns the shell allocator, whose Free releases the
 * ID lists and strings the shell hands back. Interface methods are declared in vtable order, so
 * only methods at the end may be left out.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ico_zonga
{
    /// <summary>
    /// shell32.dll declarations and the COM interfaces of the desktop shell folder.
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// The same GUID as IExtractIconW's attribute; it is passed to GetUIObjectOf to ask for
        /// that interface.
        /// </summary>
        public static readonly Guid IID_IExtractIcon = new Guid("000214FA-0000-0000-C000-000000000046");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEINFO
        {
            /// <summary>
            /// Filled only when SHGFI_ICON is among the flags; the caller then owns the icon and
            /// must destroy it.
            /// </summary>
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            /// <summary>
            /// 260 is MAX_PATH. CharSet.Auto marshals these as wide strings for SHGetFileInfoW, so
            /// cbFileInfo must be Marshal.SizeOf of this struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [Flags]
        public enum SHCONTF
        {
            SHCONTF_FOLDERS = 0x0020,
            SHCONTF_NONFOLDERS = 0x0040,
            SHCONTF_SHAREABLE = 0x0400,
            SHCONTF_STORAGE = 0x0800,
        }

        public enum SHGNO
        {
            /// <summary>
            /// Asks for the name relative to the parent folder rather than a full parsing path.
            /// </summary>
            SHGDN_INFOLDER = 0x0001,
        }

        /// <summary>
        /// The union after uType is 260 bytes; pStr is its pointer member, pOleStr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct STRRET
        {
            /// <summary>
            /// Says which union member holds the name: 0 is STRRET_WSTR in pStr, 1 STRRET_OFFSET, 2
            /// STRRET_CSTR.
            /// </summary>
            public uint uType;
            public IntPtr pStr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] cStr;
        }

        /// <summary>
        /// Only the first three methods are declared, which directly follow IUnknown's in the
        /// vtable.
        /// </summary>
        [ComImport, Guid("00000002-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IMalloc
        {
            [PreserveSig]
            IntPtr Alloc(uint cb);
            [PreserveSig]
            IntPtr Realloc(IntPtr pv, uint cb);
            [PreserveSig]
            void Free(IntPtr pv);
        }

        [ComImport, Guid("000214E6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellFolder
        {
            /// <summary>
            /// Methods without PreserveSig turn a failing HRESULT into a COMException; CompareIDs
            /// and GetUIObjectOf return theirs as an int.
            /// </summary>
            void ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes);
            /// <summary>
            /// grfFlags takes SHCONTF values combined, such as folders with non-folders.
            /// </summary>
            void EnumObjects(IntPtr hwnd, int grfFlags, out IntPtr ppenumIDList);
            void BindToObject(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, out IntPtr ppv);
            void BindToStorage(IntPtr pidl, IntPtr pbc, [In] ref Guid riid, out IntPtr ppv);
            [PreserveSig]
            int CompareIDs(IntPtr lParam, IntPtr pidl1, IntPtr pidl2);
            void CreateViewObject(IntPtr hwndOwner, [In] ref Guid riid, out IntPtr ppv);
            void GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref uint rgfInOut);
            /// <summary>
            /// LPStruct passes riid as a pointer to the GUID. On success ppv is a raw interface
            /// pointer that the caller must wrap and release.
            /// </summary>
            [PreserveSig]
            int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, ref uint rgfReserved, out IntPtr ppv);
            /// <summary>
            /// A STRRET_WSTR result is allocated by the shell and belongs to the caller to free.
            /// </summary>
            void GetDisplayNameOf(IntPtr pidl, uint uFlags, out STRRET pName);
        }

        [ComImport, Guid("000214F2-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IEnumIDList
        {
            /// <summary>
            /// Returns S_OK (0) when celt items came back and S_FALSE (1) at the end, so callers
            /// loop while it is 0; each ID list fetched is the caller's to free.
            /// </summary>
            [PreserveSig]
            int Next(uint celt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] rgelt, out uint pceltFetched);
        }

        [ComImport, Guid("000214FA-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IExtractIconW
        {
            /// <summary>
            /// szIconFile must have room for cchMax characters. pwFlags can tell the caller that
            /// the location is not a file and must go back to Extract.
            /// </summary>
            [PreserveSig]
            int GetIconLocation(uint uFlags, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder szIconFile, int cchMax, out int piIndex, out uint pwFlags);
            /// <summary>
            /// nIconSize holds the large size in its low word and the small size in its high word.
            /// S_FALSE asks the caller to extract the icon itself.
            /// </summary>
            [PreserveSig]
            int Extract([MarshalAs(UnmanagedType.LPWStr)] string pszFile, uint nIconIndex, out IntPtr phiconLarge, out IntPtr phiconSmall, uint nIconSize);
        }

        /// <summary>
        /// cbFileInfo must be the marshalled size of SHFILEINFO.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("shell32.dll")]
        static extern int SHGetMalloc(out IMalloc ppMalloc);

        [DllImport("shell32.dll")]
        static extern int SHGetDesktopFolder(out IShellFolder ppshf);

        public static IMalloc GetMalloc()
        {
            IMalloc malloc;
            SHGetMalloc(out malloc);
            return malloc;
        }

        public static IShellFolder GetDesktopFolder()
        {
            IShellFolder folder;
            SHGetDesktopFolder(out folder);
            return folder;
        }
    }
}
