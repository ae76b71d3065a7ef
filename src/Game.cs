/*
 * Runs the whole program: it builds a window with an OpenGL context, sets up a pixel-space 2D
 * view, loads the desktop icons and the menu and game screens, and then drives frames until the
 * window closes. Each frame of Loop pumps Windows messages, advances the clock, updates and draws
 * the current screen and swaps buffers, while screensaver mode runs a smaller loop that only
 * animates icons and stops on mouse movement or a key press. Other classes read shared static
 * state from here, such as the form, screen size, key flags, mouse, icons, clock and current
 * screen. Initialize must run before Loop, and Deinitialize releases the GL context and restores
 * the display afterwards.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Tao.Platform.Windows;
using Tao.OpenGl;

namespace ico_zonga
{
    public static class Game
    {
        public static MainForm form = null;                 // The Main Form

        /// <summary>
        /// ScreensaverLoop treats any true entry in this array as a key press and exits.
        /// </summary>
        public static bool[] keys = new bool[256];          // Key States

        public static int width = 0;                        // Screen Width
        public static int height = 0;                       // Screen Height

        public static IconData[] icons = null;              // Desktop Icons

        public static Mouse mouse = null;                   // Mouse
        public static Point mouseLocation = new Point();    // Last Known Mouse Location
        public static bool mouseDown = false;               // Is The Left Mouse Button Down?

        /// <summary>
        /// Holds raw counter ticks, or milliseconds when useTickCount is set, not seconds; dividing
        /// a difference by performanceFrequency gives seconds.
        /// </summary>
        public static long time = 0;                        // Current Time
        /// <summary>
        /// Counts per second for the active clock: the value from QueryPerformanceFrequency, or
        /// 1000 for GetTickCount milliseconds.
        /// </summary>
        static float performanceFrequency = 1000.0f;        // Performance Frequency Used By QueryPerformanceCounterFast()

        public static bool screenSaverMode = false;         // Start As Screensaver?
        static bool useTickCount = false;                   // Use GetTickCount Instead Of QueryPerformanceCounterFast?
        static bool drawPerformanceWarning = false;         // Draw Performance Warning?
        static int texturePerformanceWarning = 0;           // Performance Warning Texture
        /// <summary>
        /// Accumulates seconds of display time; Update hides the warning once this passes 8.
        /// </summary>
        static float timeoutPerformanceWarning = 0;         // How Long The Performance Warning Should Be Displayed For

        public static TextHelper textHelper = null;         // Text Helper Object

        public static Screen screenCurrent = null;          // Current Screen
        public static MenuScreen screenMenu = null;         // Menu Screen
        public static GameScreen screenGame = null;         // Game Screen

        // Main Loop
        public static void Loop()
        {
            // Screensaver
            if (screenSaverMode)
            {
                // Screensaver mode never enters the game loop below, so screens are neither
                // updated nor drawn.
                ScreensaverLoop();
                return;
            }

            // Game
            while (form.Created)
            {
                Application.DoEvents();
                // Update runs before Draw so each frame draws the state advanced by this frame's
                // dt.
                Update();
                Draw();
                if (!form.active)
                {
                    // Throttles the loop while the form is inactive; dt then grows by the sleep,
                    // so updates still follow real time.
                    Thread.Sleep(15);
                }
                // Draw only issues GL calls into the back buffer; this swap is what makes the
                // frame visible.
                Gdi.SwapBuffers(hDC);
            }
        }

        // Screensaver-Specific Loop
        static void ScreensaverLoop()
        {
            // Snapshot of the cursor position; any later difference in Game.mouseLocation ends the
            // screensaver.
            Point mouseLocation = Game.mouseLocation;

            while (form.Created)
            {
                Application.DoEvents();

                // Quit On Mouse Move
                if (mouseLocation != Game.mouseLocation)
                {
                    return;
                }
                else
                {
                    mouseLocation = Game.mouseLocation;
                }

                // Quit On Key Down
                for (int i = 0; i < keys.Length; i++)
                {
                    if (keys[i])
                    {
                        return;
                    }
                }

                // Update Time
                long lastTime = time;
                if (useTickCount)
                {
                    // Same clock step as Update: for example, 16 ms on the tick count over a
                    // frequency of 1000 gives a dt of 0.016 s.
                    time = Kernel.GetTickCount();
                }
                else
                {
                    Kernel.QueryPerformanceCounterFast(out time);
                }
                float dt = (time - lastTime) / performanceFrequency;

                // Update Desktop Icons
                foreach (IconData icon in icons)
                {
                    icon.Update(dt);
                }

                // Draw Desktop Icons
                form.DrawBackground();
                foreach (IconData icon in icons)
                {
                    icon.Draw();
                }

                Gdi.SwapBuffers(hDC);
            }
        }

        #region // Boilerplate Code

        /// <summary>
        /// Device context of the form; CreateWindow sets it and KillWindow releases it.
        /// </summary>
        static IntPtr hDC = IntPtr.Zero;
        /// <summary>
        /// OpenGL rendering context built on hDC and made current on this thread.
        /// </summary>
        static IntPtr hRC = IntPtr.Zero;

        // Create Window
        static bool CreateWindow()
        {
            form = null;

            GC.Collect();

            // Passing -1 for both sizes asks Windows to trim the process working set after the
            // collection above.
            Kernel.SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);

            int pixelFormat;

            // A screensaver covers the full primary screen, while the game uses the working area
            // that excludes the taskbar.
            Rectangle rect = screenSaverMode ? System.Windows.Forms.Screen.PrimaryScreen.Bounds : System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;

            // On failure of the fullscreen mode change the code shows a message and falls back to
            // the working area rather than aborting.
            if (screenSaverMode && User.ChangeDisplaySettings(IntPtr.Zero, User.CDS_FULLSCREEN) != 0)
            {
                MessageBox.Show("The Requested Fullscreen Mode Is Not Supported By\r\n" +
                "Your Video Card.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            }

            form = new MainForm();
            form.Location = rect.Location;
            form.Size = rect.Size;

            // These shared sizes feed the viewport and orthographic projection set up in
            // Initialize.
            width = rect.Width;
            height = rect.Height;

            Gdi.PIXELFORMATDESCRIPTOR pfd = new Gdi.PIXELFORMATDESCRIPTOR();
            pfd.nSize = (short)Marshal.SizeOf(pfd);
            pfd.nVersion = 1;
            // A double-buffered window format is required because Loop presents frames with
            // SwapBuffers.
            pfd.dwFlags = Gdi.PFD_DRAW_TO_WINDOW | Gdi.PFD_SUPPORT_OPENGL | Gdi.PFD_DOUBLEBUFFER;
            pfd.iPixelType = Gdi.PFD_TYPE_RGBA;
            // Color depth matches the primary screen; the zero per-channel fields let
            // ChoosePixelFormat pick the layout.
            pfd.cColorBits = (byte)System.Windows.Forms.Screen.PrimaryScreen.BitsPerPixel;
            pfd.cRedBits = 0;
            pfd.cRedShift = 0;
            pfd.cGreenBits = 0;
            pfd.cGreenShift = 0;
            pfd.cBlueBits = 0;
            pfd.cBlueShift = 0;
            pfd.cAlphaBits = 0;
            pfd.cAlphaShift = 0;
            pfd.cAccumBits = 0;
            pfd.cAccumRedBits = 0;
            pfd.cAccumGreenBits = 0;
            pfd.cAccumBlueBits = 0;
            pfd.cAccumAlphaBits = 0;
            // A 16-bit depth buffer is requested although Initialize disables depth testing.
            pfd.cDepthBits = 16;
            pfd.cStencilBits = 0;
            pfd.cAuxBuffers = 0;
            pfd.iLayerType = Gdi.PFD_MAIN_PLANE;
            pfd.bReserved = 0;
            pfd.dwLayerMask = 0;
            pfd.dwVisibleMask = 0;
            pfd.dwDamageMask = 0;

            hDC = User.GetDC(form.Handle);
            if (hDC == IntPtr.Zero)
            {
                // Each failure path tears down whatever was already created before reporting, so
                // CreateWindow returns false with hDC, hRC and form cleared.
                KillWindow();
                MessageBox.Show("Can't Create A GL Device Context.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            pixelFormat = Gdi.ChoosePixelFormat(hDC, ref pfd);
            if (pixelFormat == 0)
            {
                KillWindow();
                MessageBox.Show("Can't Find A Suitable PixelFormat.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!Gdi.SetPixelFormat(hDC, pixelFormat, ref pfd))
            {
                KillWindow();
                MessageBox.Show("Can't Set The PixelFormat.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            hRC = Wgl.wglCreateContext(hDC);
            if (hRC == IntPtr.Zero)
            {
                KillWindow();
                MessageBox.Show("Can't Create A GL Rendering Context.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // The context must be current on this thread before any Gl call, including the setup
            // in Initialize.
            if (!Wgl.wglMakeCurrent(hDC, hRC))
            {
                KillWindow();
                MessageBox.Show("Can't Activate The GL Rendering Context.", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }

        // Properly Kill The Window
        static void KillWindow()
        {
            if (hRC != IntPtr.Zero)
            {
                // The context is detached from the thread before it is deleted.
                if (!Wgl.wglMakeCurrent(IntPtr.Zero, IntPtr.Zero))
                {
                    MessageBox.Show("Release Of DC And RC Failed.", "SHUTDOWN ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                if (!Wgl.wglDeleteContext(hRC))
                {
                    MessageBox.Show("Release Rendering Context Failed.", "SHUTDOWN ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                hRC = IntPtr.Zero;
            }

            if (hDC != IntPtr.Zero)
            {
                // ReleaseDC is only attempted while the form still has a live handle; in every
                // case hDC is cleared below.
                if (form != null && !form.IsDisposed && form.Handle != IntPtr.Zero && !User.ReleaseDC(form.Handle, hDC))
                {
                    MessageBox.Show("Release Device Context Failed.", "SHUTDOWN ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                hDC = IntPtr.Zero;
            }

            if (form != null)
            {
                form.Hide();
                form.Close();
                form = null;
            }
        }

        #endregion

        // Initialize Stuff
        public static void Initialize()
        {
            // Create Window
            if (!CreateWindow())
            {
                // On failure Initialize stops here, leaving icons, screens and textHelper null.
                return;
            }

            // OpenGL Setup
            Gl.glViewport(0, 0, width, height);

            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            // Top and bottom are swapped so (0,0) is the top-left pixel and y grows downward,
            // matching window coordinates.
            Gl.glOrtho(0, width, height, 0, 0, 1);

            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();

            Gl.glShadeModel(Gl.GL_SMOOTH);
            Gl.glClearColor(0.0f, 0.0f, 0.0f, 0.0f);
            Gl.glColor4f(1.0f, 1.0f, 1.0f, 1.0f);

            Gl.glClearDepth(1.0f);
            // With depth testing off, overlap is decided purely by draw order.
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glDepthFunc(Gl.GL_LEQUAL);

            Gl.glEnable(Gl.GL_TEXTURE_2D);
            // Standard alpha blending so texture transparency shows the layers drawn underneath.
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glEnable(Gl.GL_BLEND);

            // Load Desktop Icons
            icons = IconLoader.LoadDesktopIcons();
            // This runs before the clock is read further down, so icons are restored with whatever
            // time holds at this point, which is 0 on a first start.
            RestoreIcons();

            // Init Screens
            screenMenu = new MenuScreen();
            screenMenu.Initialize();
            screenGame = new GameScreen();
            screenGame.Initialize();
            // The menu screen is shown first; both screens are created up front so switching needs
            // no further setup.
            screenCurrent = screenMenu;
            screenCurrent.Activate();

            // Init Text Helper
            textHelper = new TextHelper();
            textHelper.Initialize();

            // Show Form
            form.Show();
            form.Focus();
            Application.DoEvents();

            // Init Form Graphics
            form.InitializeGraphics();
            Application.DoEvents();

            // Init Mouse
            mouse = new Mouse();
            // Mouse graphics are created after the form graphics and the message pumps above, once
            // the form is shown.
            mouse.InitializeGraphics();

            // Hide Cursor
            Cursor.Hide();

            // Collect Garbage
            GC.Collect();

            // Measure Time
            long frequency = 0;
            bool ok = false;
            // The high-resolution counter is used only if the frequency query succeeds, is
            // non-zero, and the first counter read reports 1; otherwise the tick count takes over.
            if (Kernel.QueryPerformanceFrequency(out frequency) && frequency != 0)
            {
                performanceFrequency = frequency;
                ok = (Kernel.QueryPerformanceCounterFast(out Game.time) == 1);
            }
            if (!ok)
            {
                EnableUseTickCount();
            }

            // Reset Game Values
            screenGame.Reset();
        }

        // Enable Use Of GetTickCount()
        static void EnableUseTickCount()
        {
            // Use GetTickCount()
            useTickCount = true;

            // Load Performance Warning Texture
            drawPerformanceWarning = true;
            timeoutPerformanceWarning = 0;
            Bitmap bmp = Properties.Resources.performance_warning;
            // Needs the GL context made current by CreateWindow, since it creates a texture; the
            // bitmap is disposed right after upload because the texture keeps its own copy.
            texturePerformanceWarning = BitmapToTexture(bmp);
            bmp.Dispose();

            // Time Measurement Data
            performanceFrequency = 1000.0f;
            // Restarting the clock in milliseconds keeps the first dt in Update from mixing
            // counter units with tick units.
            time = Kernel.GetTickCount();
        }

        // Switch Back To Normal Display
        public static void Deinitialize()
        {
            // Passing a null mode with flags 0 returns the display to its registry settings after
            // the screensaver's fullscreen change.
            if (screenSaverMode) { User.ChangeDisplaySettings(IntPtr.Zero, 0); }
            KillWindow();
            textHelper.Deinitialize();
            screenGame.Deinitialize();
            screenMenu.Deinitialize();
        }

        // Convert GDI .NET Bitmap To OpenGL Texture
        public static int BitmapToTexture(Bitmap bmp)
        {
            int texture = 0;
            Gl.glGenTextures(1, out texture);

            Rectangle rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Format32bppArgb is stored in memory as B, G, R, A bytes, which is why the upload
            // below uses GL_BGRA.
            BitmapData bitmapData = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR);
            // Uploads only level 0 with 4 components; both filters are linear, so no mipmaps are
            // needed.
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, 4, bmp.Width, bmp.Height, 0, Gl.GL_BGRA, Gl.GL_UNSIGNED_BYTE, bitmapData.Scan0);
            
            if (bmp != null)
            {
                bmp.UnlockBits(bitmapData);
            }

            // The returned texture stays bound; the caller still owns and must dispose the bitmap.
            return texture;
        }

        // Update One Frame
        public static void Update()
        {
            // Update Time
            long lastTime = time;
            if (useTickCount)
            {
                time = Kernel.GetTickCount();
            }
            else
            {
                Kernel.QueryPerformanceCounterFast(out time);
            }
            float dt = (time - lastTime) / performanceFrequency;

            // Update Performance Warning
            if (drawPerformanceWarning)
            {
                // For example, at 60 frames per second each dt is about 0.0167, so the 8 s limit
                // is passed after roughly 480 frames.
                timeoutPerformanceWarning += dt;

                if (timeoutPerformanceWarning > 8.0f)
                {
                    drawPerformanceWarning = false;
                    // The texture is deleted once, together with clearing the flag, so Draw never
                    // binds it after deletion.
                    Gl.glDeleteTextures(1, new int[] { texturePerformanceWarning });
                }
            }

            // Update Screen
            screenCurrent.Update(dt);
        }

        // Draw One Frame
        public static void Draw()
        {
            // Clear Screen
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

            // Draw Desktop
            form.DrawBackground();

            // Draw Screen
            screenCurrent.Draw();

            // Draw Performance Warning
            if (drawPerformanceWarning)
            {
                // Resets the modelview matrix so the translation is absolute, regardless of what
                // the screen left behind.
                Gl.glLoadIdentity();
                Gl.glTranslatef(8, 8, 0);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, texturePerformanceWarning);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0, 0); Gl.glVertex2f(0, 0);
                Gl.glTexCoord2f(1, 0); Gl.glVertex2f(512, 0);
                Gl.glTexCoord2f(1, 1); Gl.glVertex2f(512, 32);
                // A 512 by 32 pixel quad drawn 8 pixels in from the top-left corner.
                Gl.glTexCoord2f(0, 1); Gl.glVertex2f(0, 32);
                Gl.glEnd();
            }

            // Finish
            Gl.glFlush();
        }

        // Sets Icon Restore Time To Current Time
        public static void RestoreIcons()
        {
            // The clock value is cast to int before being handed to each icon.
            int restoreTime = (int)time;

            for (int i = 0; i < icons.Length; i++)
            {
                icons[i].Restore(restoreTime);
            }
        }

        // Install As Screensaver
        public static void SetAsScreensaver()
        {
            try
            {
                string ssFile = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\ico zonga screensaver.scr";
                // The embedded screensaver file is written only if absent, so an existing copy is
                // kept.
                if (!File.Exists(ssFile))
                {
                    byte[] data = Properties.Resources.Ico_Zonga_Screensaver;
                    FileStream fileOut = new FileStream(ssFile, FileMode.Create, FileAccess.Write);
                    fileOut.Write(data, 0, data.Length);
                    fileOut.Flush();
                    fileOut.Close();
                }

                string path = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\ico zonga screensaver.dat";
                // This file is always overwritten, recording where the current executable lives.
                StreamWriter sw = new StreamWriter(path, false);
                sw.WriteLine(Application.ExecutablePath);
                sw.Flush();
                sw.Close();

                MessageBox.Show("The screensaver was installed successfully.\r\n" +
                "You can now select it under the Control Panel > Display > Screensaver tab.\r\n" +
                "Please don't move/delete the original Ico Zonga.exe file.",
                "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch
            {
                // Any exception while writing either file lands here, reported as a single generic
                // failure.
                MessageBox.Show("Could not install the screensaver.\r\n" +
                "Maybe you haven't got enough rights to access the system directory.",
                "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
