/*
 * Reads the label and position of each item in the desktop's list view, which lives in another
 * process, by allocating buffers there, sending list view messages that fill them, and copying the
 * bytes back. LoadDesktopIcons drives the whole sequence: it gathers the labels and positions
 * first, then hands them to ExtractIcons, which matches each label against the display names of
 * the desktop shell folder's items. A matched item's icon image is turned into a bitmap by
 * IconToBitmap, or by GetFileIcon as a fallback, and then into a texture through
 * Game.BitmapToTexture. Entries left without a texture are dropped from the result.
 */
namespace ico_zonga
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Diagnostics;
    using System.IO;

    public class IconLoader
    {
        /// <summary>
        /// The list view messages take pointers that must be valid in the list view's own process,
        /// so these imports allocate, fill, read and free buffers there.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
        static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, [Out] byte[] lpBuffer, int nSize, IntPtr lpNumberOfBytesRead);
        [DllImport("kernel32.dll")]
        static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out IntPtr lpNumberOfBytesWritten);
        [DllImport("kernel32.dll", SetLastError=true, ExactSpelling=true)]
        static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, int dwSize, uint flAllocationType, uint flProtect);
        [DllImport("kernel32.dll", SetLastError=true, ExactSpelling=true)]
        static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, int dwSize, uint dwFreeType);
        const uint PAGE_READWRITE = 0x0004;
        const uint MEM_COMMIT = 0x1000;
        const uint MEM_RELEASE = 0x8000;

		/// <summary>
		/// Returns one entry per desktop item that ended up with a texture. Items whose label
		/// matches no shell item, or whose image cannot be loaded, are left out.
		/// </summary>
		public unsafe static IconData[] LoadDesktopIcons()
        {
            List<IconData> icons = new List<IconData>();

            IntPtr listview = FindListView();
            
            // The return value of this message is used as the item count, so the loop below visits
            // indexes 0 to count - 1.
            int count = User32.SendMessage(listview, 0x1004, IntPtr.Zero, IntPtr.Zero).ToInt32();

            uint id;
            // The owning process id is needed so that the buffers can be allocated inside the
            // process that hosts the list view.
            User32.GetWindowThreadProcessId(listview, out id);

            Process p = Process.GetProcessById((int)id);

            int pointSize = Marshal.SizeOf(typeof(User32.POINT));
            int lviSize = Marshal.SizeOf(typeof(User32.LVITEM));
            // Holds 260 UTF-16 characters at two bytes each, which is 520 bytes, matching
            // cchTextMax below.
            int textSize = 260 * 2;

            // These three remote buffers are allocated once, reused for every item, and released
            // after the loop.
            IntPtr pPoint = VirtualAllocEx(p.Handle, IntPtr.Zero, pointSize, MEM_COMMIT, PAGE_READWRITE);
            IntPtr pLvi = VirtualAllocEx(p.Handle, IntPtr.Zero, lviSize, MEM_COMMIT, PAGE_READWRITE);
            IntPtr pText = VirtualAllocEx(p.Handle, IntPtr.Zero, textSize, MEM_COMMIT, PAGE_READWRITE);

            for (int i = 0; i < count; i++)
            {
                byte[] bPoint = new byte[pointSize];
                byte[] bLvi = new byte[lviSize];
                byte[] bText = new byte[textSize];

                // The list view writes the item's position into the remote pPoint buffer. It is
                // copied back into bPoint and reinterpreted as a POINT through a fixed pointer.
                User32.SendMessage(listview, 0x1010, new IntPtr(i), pPoint);
                ReadProcessMemory(p.Handle, pPoint, bPoint, pointSize, IntPtr.Zero);
                User32.POINT pt;
                fixed (byte* pointBytes = bPoint)
                {
                    pt = *(User32.POINT*)pointBytes;
                }

                // The LVITEM is built locally, but pszText points at the remote pText buffer. Its
                // bytes are then written to pLvi so that the list view reads a pointer that is
                // valid in its own address space.
                User32.LVITEM lvi = new User32.LVITEM();
                lvi.iSubItem = 0;
                lvi.cchTextMax = 260;
                lvi.mask = 0;
                lvi.pszText = pText;
                fixed (byte* lviBytes = bLvi)
                {
                    *(User32.LVITEM*)lviBytes = lvi;
                }

                IntPtr tmp;
                WriteProcessMemory(p.Handle, pLvi, bLvi, lviSize, out tmp);
                // After this message, pText is read back as the item's label.
                User32.SendMessage(listview, 0x1073, new IntPtr(i), pLvi);
                ReadProcessMemory(p.Handle, pText, bText, textSize, IntPtr.Zero);

                // Scans in two-byte steps for the first zero UTF-16 unit. For "Hi" stored as 48 00
                // 69 00 00 00, cutPoint becomes 4 and the string is "Hi". If no terminator is
                // found, all 520 bytes are decoded.
                int cutPoint = textSize;
                for (int j = 0; j < textSize - 1; j += 2)
                {
                    if (bText[j] == 0 && bText[j + 1] == 0)
                    {
                        cutPoint = j;
                        break;
                    }
                }

                string text = Encoding.Unicode.GetString(bText, 0, cutPoint);
                IconData icon = new IconData();
                icon.defX = pt.x;
                icon.defY = pt.y;
                icon.label = text;
                icons.Add(icon);
            }
            // With MEM_RELEASE the size must be 0, and the whole allocation is freed.
            VirtualFreeEx(p.Handle, pPoint, 0, MEM_RELEASE);
            VirtualFreeEx(p.Handle, pLvi, 0, MEM_RELEASE);
            VirtualFreeEx(p.Handle, pText, 0, MEM_RELEASE);
            p.Dispose();
            	
            // ExtractIcons matches icons by label, so the labels must be filled in before this
            // call. It sets texture only on the entries it matches.
            ExtractIcons(icons);
            	
            // Drop any icons we don't have textures for
            List<IconData> toRemove = new List<IconData>();
            // Removal takes two passes because removing items from a List while a foreach is
            // enumerating it throws.
            foreach (IconData icon in icons)
            {
                if (icon.texture == 0)
                    toRemove.Add(icon);
            }
            foreach (IconData icon in toRemove)
            {
                icons.Remove(icon);
            }
            	
            return icons.ToArray();
        }

        static IntPtr FindListView()
        {
            IntPtr ptrProgMan = IntPtr.Zero;
            IntPtr ptrSHELLDLL_DefView = IntPtr.Zero;
            IntPtr ptrSysListView32 = IntPtr.Zero;
            // The desktop list view is reached through the Program Manager window and its
            // SHELLDLL_DefView child, or through the top-level WorkerW window that hosts that
            // child instead; if every lookup fails, the zero handle is passed down the chain.
            ptrProgMan = User32.FindWindow(null, "Program Manager");
            ptrSHELLDLL_DefView = User32.FindWindowEx(ptrProgMan, IntPtr.Zero, "SHELLDLL_DefView", null);
            IntPtr ptrWorkerW = IntPtr.Zero;
            // Walks the top-level WorkerW windows in order, passing the previous one as the
            // starting point, until one has a SHELLDLL_DefView child or none are left. The loop
            // does not run if Program Manager already had the child.
            while (ptrSHELLDLL_DefView == IntPtr.Zero && (ptrWorkerW = User32.FindWindowEx(IntPtr.Zero, ptrWorkerW, "WorkerW", null)) != IntPtr.Zero)
                ptrSHELLDLL_DefView = User32.FindWindowEx(ptrWorkerW, IntPtr.Zero, "SHELLDLL_DefView", null);
            ptrSysListView32 = User32.FindWindowEx(ptrSHELLDLL_DefView, IntPtr.Zero, "SysListView32", null);
            return ptrSysListView32;
        }
        
		/// <summary>
		/// Returns null if GetIconInfo fails. An icon whose color bitmap is not 32 bits per pixel
		/// goes through Bitmap.FromHicon. Otherwise the color and mask bitmaps are copied into
		/// 32-bit DIB sections and merged into an ARGB bitmap, and the caller keeps ownership of
		/// hIcon.
		/// </summary>
		public unsafe static Bitmap IconToBitmap(IntPtr hIcon)
        {
			User32.ICONINFO ii;
            if (User32.GetIconInfo(hIcon, out ii) == 0)
                return null;

			Gdi32.BITMAP bitmap;
			Gdi32.GetObject(ii.hbmColor, Marshal.SizeOf(typeof(Gdi32.BITMAP)), out bitmap);
			if (bitmap.bmBitsPixel != 32) {
				Gdi32.DeleteObject(ii.hbmColor);
				Gdi32.DeleteObject(ii.hbmMask);
				return Bitmap.FromHicon(hIcon);
			}

			byte* colorData, maskData;
			Gdi32.BITMAPINFO bi = new Gdi32.BITMAPINFO();
			// The negative height makes the DIB top-down, and 32-bit rows need no padding.
			// Together these let the pixel copy below walk both buffers as one contiguous run that
			// matches the order of Scan0.
			bi.bmiHeader = new Gdi32.BITMAPINFOHEADER {
				biSize = (uint) sizeof(Gdi32.BITMAPINFOHEADER),
				biWidth = bitmap.bmWidth,
				biHeight = -bitmap.bmHeight,
				biPlanes = (ushort) bitmap.bmPlanes,
				biBitCount = (ushort) bitmap.bmBitsPixel,
				biCompression = 0, // BITMAPCOMPRESSION.RGB
				biSizeImage = 0,
				biXPelsPerMeter = 0,
				biYPelsPerMeter = 0,
				biClrUsed = 0,
				biClrImportant = 0,
			};

			IntPtr colorBitmap = Gdi32.CreateDIBSection(IntPtr.Zero, ref bi, 0, (void*) &colorData, IntPtr.Zero, 0);
			// The mask uses the same 32-bit header, so BitBlt expands each mask pixel to 4 bytes
			// and maskData can advance in step with colorData.
			IntPtr maskBitmap = Gdi32.CreateDIBSection(IntPtr.Zero, ref bi, 0, (void*) &maskData, IntPtr.Zero, 0);

			IntPtr colorDC = Gdi32.CreateCompatibleDC(IntPtr.Zero);
			IntPtr maskDC = Gdi32.CreateCompatibleDC(IntPtr.Zero);
			IntPtr oldColor = Gdi32.SelectObject(colorDC, colorBitmap);
			IntPtr oldMask = Gdi32.SelectObject(maskDC, maskBitmap);
			IntPtr srcColorDC = Gdi32.CreateCompatibleDC(IntPtr.Zero);
			IntPtr srcMaskDC = Gdi32.CreateCompatibleDC(IntPtr.Zero);
			IntPtr oldSrcColor = Gdi32.SelectObject(srcColorDC, ii.hbmColor);
			IntPtr oldSrcMask = Gdi32.SelectObject(srcMaskDC, ii.hbmMask);

			const uint SRCCOPY = 0x00CC0020;
			Gdi32.BitBlt(colorDC, 0, 0, bitmap.bmWidth, bitmap.bmHeight, srcColorDC, 0, 0, SRCCOPY);
			Gdi32.BitBlt(maskDC, 0, 0, bitmap.bmWidth, bitmap.bmHeight, srcMaskDC, 0, 0, SRCCOPY);

			// The original objects are selected back before the DCs are deleted. The DIB sections
			// stay alive and are still read through colorData and maskData until they are deleted
			// further down.
			Gdi32.SelectObject(colorDC, oldColor);
			Gdi32.SelectObject(maskDC, oldMask);
			Gdi32.SelectObject(srcColorDC, oldSrcColor);
			Gdi32.SelectObject(srcMaskDC, oldSrcMask);
			Gdi32.DeleteDC(colorDC);
			Gdi32.DeleteDC(maskDC);
			Gdi32.DeleteDC(srcColorDC);
			Gdi32.DeleteDC(srcMaskDC);

			// For a 32x32 icon this is 1024 pixels, or 4096 bytes per buffer.
			int count = bitmap.bmWidth * bitmap.bmHeight;

			// If any pixel has a nonzero alpha byte, the icon's own alpha is used. Otherwise alpha
			// comes from the mask: a mask byte of 0 gives 255 (opaque) and anything else gives 0
			// (transparent).
			bool hasAlpha = false;
			byte* b = colorData;
			for (int i = 0; i < count; ++i) {
				if (*(b + 3) != 0) {
					hasAlpha = true;
					break;
				}
				b += 4;
			}

			Bitmap bmp = new Bitmap(bitmap.bmWidth, bitmap.bmHeight, PixelFormat.Format32bppArgb);
			BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bitmap.bmWidth, bitmap.bmHeight), ImageLockMode.WriteOnly, bmp.PixelFormat);
			byte* bmb = (byte*) bd.Scan0.ToPointer();

			// Both the DIB and Format32bppArgb store bytes in blue, green, red, alpha order, so
			// the color bytes copy across unchanged.
			for (int i = 0; i < count; ++i) {
				bmb[0] = *colorData;
				bmb[1] = *(colorData + 1);
				bmb[2] = *(colorData + 2);
				bmb[3] = hasAlpha ? *(colorData + 3) : (*maskData == 0) ? (byte) 255 : (byte) 0;

				colorData += 4;
				maskData += 4;
				bmb += 4;
			}
			bmp.UnlockBits(bd);

			// GetIconInfo hands its two bitmaps to the caller, so they are deleted here along with
			// both DIB sections, after the last read through the data pointers.
			Gdi32.DeleteObject(ii.hbmColor);
			Gdi32.DeleteObject(ii.hbmMask);
			Gdi32.DeleteObject(colorBitmap);
			Gdi32.DeleteObject(maskBitmap);

			return bmp;
        }
        
        /// <summary>
        /// Returns null when SHGetFileInfo returns 0, yields no icon handle, or throws.
        /// </summary>
        static Bitmap GetFileIcon(string fileName)
        {
            try
            {
                // These are the SHGetFileInfo flags passed as a single value, without the
                // executable type (0x2000), which must stand alone; the icon handle it returns is
                // destroyed once it has been converted.
                uint flags = 0x0f00;

                Shell32.SHFILEINFO shfi = new Shell32.SHFILEINFO();
                uint shfiSize = (uint)Marshal.SizeOf(shfi.GetType());
                int ret = Shell32.SHGetFileInfo(fileName, 0, ref shfi, shfiSize, flags);
                if (ret != 0 && shfi.hIcon != IntPtr.Zero)
                {
                    Bitmap bmp = IconToBitmap(shfi.hIcon);
                    User32.DestroyIcon(shfi.hIcon);
                    return bmp;
                }
            } catch { }

            return null;
        }

        /// <summary>
        /// Enumerates the desktop shell folder and, for each item, looks for the first icon whose
        /// label equals the item's in-folder display name. It first tries the item's IExtractIconW.
        /// If that does not succeed, it falls back to a file in the user's desktop directory with
        /// the same name.
        /// </summary>
        public static void ExtractIcons(List<IconData> icons)
        {
            Shell32.IMalloc malloc = Shell32.GetMalloc();
            Shell32.IShellFolder folder = Shell32.GetDesktopFolder();

            Shell32.SHCONTF contents = Shell32.SHCONTF.SHCONTF_FOLDERS |
                Shell32.SHCONTF.SHCONTF_NONFOLDERS |
                Shell32.SHCONTF.SHCONTF_SHAREABLE | Shell32.SHCONTF.SHCONTF_STORAGE;

            // The pidl array holds the single item returned by each Next call; each item is freed
            // with malloc at the end of its turn, and the slot after the loop.
            IntPtr[] pidl = { IntPtr.Zero };
            uint gotten;
            IntPtr res;
            string[] files = null;
            folder.EnumObjects(IntPtr.Zero, (int)contents, out res);
            // The runtime wrapper takes its own reference to the enumerator, so the raw reference
            // from EnumObjects is released straight away.
            Shell32.IEnumIDList enumerator = (Shell32.IEnumIDList)Marshal.GetObjectForIUnknown(res);
            Marshal.Release(res);
            // Next returns 0 while it delivers an item, and the loop ends on any other result.
            while (enumerator.Next(1, pidl, out gotten) == 0)
            {
                Shell32.STRRET str;
                folder.GetDisplayNameOf(pidl[0], (uint)Shell32.SHGNO.SHGDN_INFOLDER, out str);

                // The display name is copied into a managed string before its buffer is freed with
                // the shell allocator.
                string text = Marshal.PtrToStringAuto(str.pStr);
                malloc.Free(str.pStr);

                // Because of the breaks below, only the first icon with an equal label is handled
                // for each shell item. Later icons with the same label are not given this item's
                // image.
                foreach (IconData icon in icons)
                {
                    if (icon.label == text)
                    {
						Shell32.IExtractIconW extractIcon = null;
						uint rgfReserved = 0;
						// Each step must return 0 to continue: get the UI object, get the icon
						// location with GIL_FORSHELL, then extract with 32 as the requested size.
						if (folder.GetUIObjectOf(IntPtr.Zero, 1, pidl, Shell32.IID_IExtractIcon, ref rgfReserved, out res) == 0) {
							extractIcon = (Shell32.IExtractIconW) Marshal.GetObjectForIUnknown(res);
							Marshal.Release(res);
							StringBuilder sb = new StringBuilder(260);
							int iIndex = 0;
							uint flags = 0;
							if (extractIcon.GetIconLocation(2 /* GIL_FORSHELL */, sb, 260, out iIndex, out flags) == 0) {
								IntPtr large;
								IntPtr small;
								if (extractIcon.Extract(sb.ToString(), (uint) iIndex, out large, out small, 32) == 0) {
									try
									{
										Bitmap b = IconToBitmap(large);
                        				icon.texture = Game.BitmapToTexture(b);
										b.Dispose();

										if (large != IntPtr.Zero)
											User32.DestroyIcon(large);
										if (small != IntPtr.Zero)
											User32.DestroyIcon(small);
										// On success, this leaves the icon loop and skips the file
										// fallback. An exception also ends the handling of this
										// item without trying the fallback.
										break;
									}
									catch {
										break;
									}
								}
							}
						}

						// Reached when any of the IExtractIconW steps returns nonzero.
						Bitmap bmp = null;

				        // The desktop directory listing is read at most once and then reused for
				        // every later item.
				        if (files == null)
				            files = Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
				        foreach (string file in files)
				        {
				            string fileName = Path.GetFileName(file);
				            // A file such as "notes.txt" matches the label "notes" or "notes.txt",
				            // and only the first matching file is tried.
				            if (Path.GetFileNameWithoutExtension(file) == text || fileName == text)
				            {
                                try {
                                    bmp = GetFileIcon(file);
                                    // Any exception from loading or converting the image is
                                    // swallowed, leaving texture as it was.
                                    icon.texture = Game.BitmapToTexture(bmp);
                                    bmp.Dispose();
                                } catch { }
                                break;
                            }
                        }
                        break;
                    }
                }
                // Each item is freed at the end of its own turn, and the slot is reset so that the
                // free after the loop does not release it a second time.
                malloc.Free(pidl[0]);
                pidl[0] = IntPtr.Zero;
            }
            malloc.Free(pidl[0]);
        }
    }
}
