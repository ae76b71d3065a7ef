using System;
using System.Windows.Forms;
using System.Threading;

namespace ico_zonga
{
    public class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
                // Screensaver mode is enabled only when the first argument is exactly
                // "/screensaver". Any other argument, or no argument, runs the normal game.
                bool screenSaverMode = (args.Length > 0 ? args[0] == "/screensaver" : false);
                Game.screenSaverMode = screenSaverMode;
                // The splash form lives on its own thread and is closed from this one through
                // Invoke, once it is shown; the cross-thread check is turned off as well.
                Control.CheckForIllegalCrossThreadCalls = false;
                Application.EnableVisualStyles();
                try
                {
                    FormSplash frm = null;
                    ManualResetEvent splashShown = new ManualResetEvent(false);
                    if (screenSaverMode == false)
                    {
                        frm = new FormSplash();
                        // The splash screen runs a message loop on a background thread, so it
                        // stays responsive during Game.Initialize and cannot keep the process
                        // alive.
                        new Thread(new ThreadStart(delegate { frm.Show(); splashShown.Set(); Application.Run(frm); })) { IsBackground = true }.Start();
                    }
                    Game.Initialize();
                    if (frm != null)
                    {
                        splashShown.WaitOne();
                        frm.Invoke(new MethodInvoker(frm.Close));
                        frm = null;
                        // Focus returns to the game window after the splash screen is closed.
                        Game.form.Activate();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString() + "\r\n\r\nGame initialization failed." + "\r\n" + "The program will close now.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                try
                {
                    Game.Loop();
                    Game.Deinitialize();
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString() + "\r\n\r\n" + "The program will close now.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // Under Mono, Application.Exit leaves a quit message queued that would end the
                // end form's message loop at once; DoEvents takes it off first.
                Application.DoEvents();
                // The end form appears only in normal mode, and only after a clean loop and
                // deinitialize.
                if(screenSaverMode == false)Application.Run(new EndForm());
        }
    }
}
