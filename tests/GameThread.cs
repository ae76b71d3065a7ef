using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ico_zonga;

namespace Tests
{
    /// <summary>
    /// Runs each test on one thread of its own, as the program runs the game: the form, its GL
    /// context and its message queue belong to the thread that made them.
    /// </summary>
    static class GameThread
    {
        public static readonly string HighscoreFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\icons highscore.xml";

        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GameThread()
        {
            Thread thread = new Thread(() => { foreach (Action action in work.GetConsumingEnumerable()) action(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action test)
        {
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            work.Add(() => { try { Start(); test(); } catch (Exception e) { error = e; } done.Set(); });
            done.WaitOne();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Game.Initialize over a Desktop of four items, again after a test closed the window;
        /// then a new game reset and the menu current, as after the start.
        /// </summary>
        static void Start()
        {
            if (Game.form == null || !Game.form.Created)
            {
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                Directory.CreateDirectory(Path.Combine(desktop, "gamma"));
                foreach (string file in new string[] { "beta.doc", "alpha.txt", "delta.png" })
                    File.WriteAllText(Path.Combine(desktop, file), "");
                File.Delete(HighscoreFile);
                // Takes off what a closed window left queued.
                Application.DoEvents();
                Game.screenSaverMode = false;
                Game.Initialize();
            }
            Array.Clear(Game.keys, 0, Game.keys.Length);
            Game.mouseDown = false;
            Game.screenGame.Reset();
            Game.screenCurrent = Game.screenMenu;
            Game.screenMenu.Activate();
        }

        /// <summary>
        /// One frame as Game.Loop runs it, with a fixed time step.
        /// </summary>
        public static void Frame(float dt)
        {
            Game.screenCurrent.Update(dt);
            Game.Draw();
        }

        /// <summary>
        /// Sends real X input with xdotool, then runs frames until the form has handled it.
        /// </summary>
        public static void Xdo(string command, Func<bool> handled)
        {
            Process.Start(new ProcessStartInfo("xdotool", command) { UseShellExecute = false }).WaitForExit();
            Stopwatch watch = Stopwatch.StartNew();
            while (!handled())
            {
                if (watch.ElapsedMilliseconds > 5000) throw new TimeoutException("xdotool " + command);
                Application.DoEvents();
                Frame(0.02f);
            }
        }

        public static void MoveMouse(Point client)
        {
            Point screen = Game.form.PointToScreen(client);
            Xdo("mousemove " + screen.X + " " + screen.Y, () => Game.mouseLocation == client);
        }

        /// <summary>
        /// Runs Game.Loop until it returns; a timer does what the test wants while it runs, and
        /// closes the form if the loop is still going after five seconds.
        /// </summary>
        public static bool LoopEnds(Action during)
        {
            bool closed = false;
            int ticks = 0;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                if (++ticks == 3) during();
                if (ticks == 50) { closed = true; Game.form.Close(); }
            };
            timer.Start();
            Game.Loop();
            timer.Dispose();
            return !closed;
        }
    }

    /// <summary>
    /// Reads the menu's view state, which the menu keeps to itself and its kind.
    /// </summary>
    class MenuProbe : MenuScreen
    {
        public static bool ViewingHighscore { get { return viewHighscore; } }
        public static bool MouseMode { set { mouseMode = value; } }
    }
}
