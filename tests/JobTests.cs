/*
 * Drives the running game end to end inside GameThread.Run and then reads its public fields back.
 * Input reaches the game in one of two ways: the test sets entries of Game.keys and the Game.mouse
 * fields and advances GameThread.Frame by a chosen time, or it sends real input through
 * GameThread.Xdo and MoveMouse and waits for a condition. All tests share the static Game state
 * (screens, icons, keys, mouse), so the helpers NewGame and Touch start every in-game test from
 * the same point. Results also come from the highscore file through XmlSerializer, and from
 * private members through reflection and RuleTests.Count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using ico_zonga;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One test a job, through the game as Program joins it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The menu's own way into a game: Up selects the new game button, Enter activates it;
        /// then the level banner runs out with the ship in the middle of the screen.
        /// </summary>
        static GameScreen NewGame()
        {
            Game.keys[(int)Keys.Up] = true;
            // Up is cleared before the second frame, so that frame sees Enter alone.
            GameThread.Frame(0.02f);
            Game.keys[(int)Keys.Up] = false;
            Game.keys[(int)Keys.Enter] = true;
            GameThread.Frame(0.02f);
            // Enter must switch to the game screen within a single 0.02 s frame.
            Assert.Same(Game.screenGame, Game.screenCurrent);
            Game.mouse.x = Game.width / 2;
            Game.mouse.y = Game.height / 2;
            // The rest of each in-game test assumes play is live once this one long frame returns.
            GameThread.Frame(3f);
            return Game.screenGame;
        }

        /// <summary>
        /// Puts the ship exactly on the icon's x and y and runs a 0.001 s frame, so the icon has
        /// barely moved before the collision check.
        /// </summary>
        static void Touch(IconData icon)
        {
            Game.mouse.x = icon.x;
            Game.mouse.y = icon.y;
            GameThread.Frame(0.001f);
        }

        [Fact]
        public void StartLoadsTheDesktopItemsAsIconsUnderTheMenu()
        {
            GameThread.Run(() =>
            {
                // Four icons come back, ordered by label, each at its own default spot and each
                // with a loaded texture.
                Assert.Equal(new[] { "alpha", "beta", "delta", "gamma" }, Game.icons.Select(icon => icon.label));
                Assert.Equal(4, Game.icons.Select(icon => new Point(icon.defX, icon.defY)).Distinct().Count());
                Assert.All(Game.icons, icon => Assert.NotEqual(0, icon.texture));
                // The live x is offset 16 from defX; for example defX 100 gives x 116.
                Assert.All(Game.icons, icon => Assert.Equal(icon.defX + 16, icon.x));
                Assert.True(Game.form.Visible);
                Assert.Same(Game.screenMenu, Game.screenCurrent);

                // A desktop view hosted outside the Program Manager window is found all the same,
                // and a desktop file's own icon is read when the shell folder gives none.
                Environment.SetEnvironmentVariable("WIN32_DESKTOP_HOST", "WorkerW");
                // The finally block clears the variable even if the assertion fails, so the
                // WorkerW host does not carry over to other tests in the same process.
                try
                {
                    Assert.Equal(4, IconLoader.LoadDesktopIcons().Length);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("WIN32_DESKTOP_HOST", null);
                }
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "alpha.txt");
                // GetFileIcon is private and static, so it is reached by reflection; the test only
                // checks that alpha.txt on the desktop gives a non-null result.
                Assert.NotNull(typeof(IconLoader).GetMethod("GetFileIcon", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { file }));
            });
        }

        [Fact]
        public void MenuAnswersTheArrowKeysAndTheMouse()
        {
            GameThread.Run(() =>
            {
                // With no window manager, the keyboard focus is given by hand.
                GameThread.Xdo("windowfocus " + Game.form.Handle, () => true);
                // Each Xdo call passes a command string and a condition that must become true
                // afterwards, so the real input path into Game.keys, Game.mouseDown and the menu
                // state is tested rather than set by hand.
                GameThread.MoveMouse(new Point(10, 10));
                // Right from the starting selection is expected to reach the highscore button, so
                // Return opens the highscore view and Escape closes it.
                GameThread.Xdo("keydown Right", () => Game.keys[(int)Keys.Right]);
                GameThread.Xdo("keyup Right", () => !Game.keys[(int)Keys.Right]);
                GameThread.Xdo("keydown Return", () => MenuProbe.ViewingHighscore);
                // The keyup checks show that releasing a key clears its entry in Game.keys.
                GameThread.Xdo("keyup Return", () => !Game.keys[(int)Keys.Enter]);
                GameThread.Xdo("keydown Escape", () => !MenuProbe.ViewingHighscore);
                GameThread.Xdo("keyup Escape", () => !Game.keys[(int)Keys.Escape]);

                // 145 pixels above the screen centre is where this test clicks to start a game.
                GameThread.MoveMouse(new Point(Game.width / 2, Game.height / 2 - 145));
                GameThread.Xdo("mousedown 1", () => Game.screenCurrent == Game.screenGame);
                GameThread.Xdo("mouseup 1", () => !Game.mouseDown);
            });
        }

        [Fact]
        public void AShotThatHitsAnIconScoresAndClearingTheIconsStartsTheNextLevel()
        {
            GameThread.Run(() =>
            {
                GameScreen game = NewGame();
                // The ship sits 80 px to the right of the last icon, facing 180 degrees; rotation
                // 0 moves along +x in RuleTests, so 180 faces back toward the target.
                IconData target = game.icons.Last();
                Game.mouse.x = target.x + 80;
                Game.mouse.y = target.y;
                Game.mouse.rotation = 180f;
                game.bulletLastShot = 1f;
                Game.keys[(int)Keys.Space] = true;
                // At most 30 frames of 0.02 s (0.6 s) run, and the loop stops at the first score
                // change, so the asserts see the first hit only.
                for (int i = 0; i < 30 && game.score == 0; i++) GameThread.Frame(0.02f);

                Assert.Equal(1 + 4, game.score);
                // The hit icon leaves the list, which drops from four icons to three, and one
                // explosion is in the private explosions list.
                Assert.DoesNotContain(target, game.icons);
                Assert.Equal(3, game.icons.Count);
                Assert.Equal(1, RuleTests.Count(game.explosion, "explosions"));

                // Emptying the list by hand stands in for shooting every icon; one frame must then
                // raise the level to 2 and load four icons again.
                game.icons.Clear();
                GameThread.Frame(0.02f);
                Assert.Equal(2, game.level);
                Assert.Equal(4, game.icons.Count);
            });
        }

        [Fact]
        public void AnIconTouchingTheShipCostsALifeAndThePastTheLastTheMenuAsksForAName()
        {
            GameThread.Run(() =>
            {
                GameScreen game = NewGame();
                IconData icon = game.icons[0];
                GameThread.Frame(0.1f);
                Touch(icon);
                // Touching an icon takes one life and leaves the level at 1, and the icon is put
                // back at defX + 16, defY + 16, checked to 0 decimal places.
                Assert.Equal(2, game.lives);
                Assert.Equal(1, game.level);
                Assert.Equal(icon.defX + 16f, icon.x, 0);
                Assert.Equal(icon.defY + 16f, icon.y, 0);

                GameThread.Frame(3f);
                // Two icons on the ship in the last life's frame end the game once.
                game.lives = 0;
                // A score this high places the game over in the highscore table, so the menu opens
                // the name view checked below.
                game.score = 1000000;
                // Icon 1 is moved onto icon 0; lives going from 0 to -1 shows only one life is
                // taken, not two.
                game.icons[1].x = icon.x;
                game.icons[1].y = icon.y;
                Touch(icon);
                Assert.Equal(-1, game.lives);
                Assert.Same(Game.screenMenu, Game.screenCurrent);
                Assert.True(MenuProbe.ViewingHighscore);
            });
        }

        [Fact]
        public void EscapePausesUnderTheMenuAndResumesWhereTheShipWas()
        {
            GameThread.Run(() =>
            {
                GameScreen game = NewGame();
                // The ship is moved to (500, 400) before pausing, so the resume check can see this
                // position restored.
                Game.mouse.x = 500;
                Game.mouse.y = 400;
                Game.keys[(int)Keys.Escape] = true;
                GameThread.Frame(0.02f);
                float x = game.icons[0].x;
                GameThread.Frame(1f);
                // Over a one-second paused frame icon 0 stays put, and screenCurrent is still the
                // game screen.
                Assert.Equal(x, game.icons[0].x);
                Assert.Same(game, Game.screenCurrent);

                // The ship is moved to x 10 while paused; after Escape resumes play, x is back at
                // 500, so the paused position is what play continues from.
                Game.mouse.x = 10;
                Game.keys[(int)Keys.Escape] = true;
                GameThread.Frame(0.02f);
                Assert.Equal(500, Game.mouse.x);
                GameThread.Frame(1f);
                // Once resumed, the icons move again.
                Assert.NotEqual(x, game.icons[0].x);
            });
        }

        [Fact]
        public void AHighscoreNameIsTypedSavedAndLoadedAgain()
        {
            GameThread.Run(() =>
            {
                // Opens name entry for a score of 120 with 4 icons, which are the values read back
                // from the file below.
                Game.screenMenu.AddHighscore(4, 120);
                // Each key is held for one frame. B, O, B gives "bob", Back removes the last "b"
                // and X adds "x", giving "box", and Enter saves it.
                foreach (Keys key in new[] { Keys.B, Keys.O, Keys.B, Keys.Back, Keys.X, Keys.Enter })
                {
                    Game.keys[(int)key] = true;
                    GameThread.Frame(0.02f);
                }

                List<MenuScreen.HighscoreScreen.HighscoreEntry> saved;
                // The file is read straight with XmlSerializer as a List of HighscoreEntry, with
                // the new entry first.
                using (FileStream stream = File.OpenRead(GameThread.HighscoreFile))
                    saved = (List<MenuScreen.HighscoreScreen.HighscoreEntry>)new XmlSerializer(typeof(List<MenuScreen.HighscoreScreen.HighscoreEntry>)).Deserialize(stream);
                Assert.Equal("box", saved[0].name);
                Assert.Equal(120, saved[0].score);
                Assert.Equal(4, saved[0].icons);

                // A fresh table loads the file in Initialize; 120 only ties the saved score and is
                // not new, while 121 is.
                MenuScreen.HighscoreScreen loaded = new MenuScreen.HighscoreScreen();
                loaded.Initialize(0, 0);
                Assert.False(loaded.IsNewHighscore(120));
                Assert.True(loaded.IsNewHighscore(121));

                // A game over below the newest entry goes back to the menu without asking.
                Game.keys[(int)Keys.Escape] = true;
                // Escape first leaves the highscore view, then a new game is lost at once with a
                // score of 0.
                GameThread.Frame(0.02f);
                GameScreen game = NewGame();
                game.lives = 0;
                Touch(game.icons[0]);
                Assert.Same(Game.screenMenu, Game.screenCurrent);
                Assert.False(MenuProbe.ViewingHighscore);
            });
        }

        [Fact]
        public void TheScreensaverButtonInstallsTheFilesAndSaysWhetherItCould()
        {
            GameThread.Run(() =>
            {
                string folder = Path.GetFullPath(Environment.GetFolderPath(Environment.SpecialFolder.System) + "/");
                // Earlier "* screensaver.*" files are deleted so the Single checks below only see
                // this run's files.
                foreach (string file in Directory.GetFiles(folder, "* screensaver.*")) File.Delete(file);
                List<string> said = new List<string>();
                // Every 100 ms this WinForms timer records the title of each open form other than
                // MainForm and closes it, so the dialogs opened by the install do not hold up the
                // frame.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
                answer.Interval = 100;
                answer.Tick += delegate
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => !(form is MainForm)).ToList())
                    {
                        said.Add(box.Text);
                        box.Close();
                    }
                };
                answer.Start();

                // Left together with Enter in one frame picks the screensaver button and installs
                // a .dat and an .scr file.
                Game.keys[(int)Keys.Left] = true;
                Game.keys[(int)Keys.Enter] = true;
                GameThread.Frame(0.02f);
                string dat = Directory.GetFiles(folder, "* screensaver.dat").Single();
                Assert.Single(Directory.GetFiles(folder, "* screensaver.scr"));
                // The .dat file holds the game's executable path.
                Assert.Equal(Application.ExecutablePath, File.ReadAllText(dat).Trim());

                File.Delete(dat);
                // A directory of the same name makes the second install fail to write the .dat
                // file, which is expected to bring the "Error" dialog.
                Directory.CreateDirectory(dat);
                Game.keys[(int)Keys.Enter] = true;
                GameThread.Frame(0.02f);
                Directory.Delete(dat);
                foreach (string file in Directory.GetFiles(folder, "* screensaver.*")) File.Delete(file);
                answer.Dispose();
                Assert.Equal(new[] { "Information", "Error" }, said);
            });
        }

        [Fact]
        public void ScreensaverModeDriftsTheIconsUntilAKeyOrAMouseMove()
        {
            GameThread.Run(() =>
            {
                // The finally block resets screensaver mode so later tests run the normal game.
                Game.screenSaverMode = true;
                float x = Game.icons[0].x;
                bool pressed = false, moved = false;
                try
                {
                    // LoopEnds runs the given action and reports whether the loop stopped;
                    // pressing A ends it, and icon 0's x has changed, so the icons drifted
                    // meanwhile.
                    Assert.True(GameThread.LoopEnds(() => { pressed = true; Game.keys[(int)Keys.A] = true; }));
                    Assert.True(pressed);
                    Assert.NotEqual(x, Game.icons[0].x);
                    Game.keys[(int)Keys.A] = false;
                    // With A released, moving the pointer by one pixel also ends the loop.
                    Assert.True(GameThread.LoopEnds(() => { moved = true; Game.mouseLocation = new Point(Game.mouseLocation.X + 1, 0); }));
                    Assert.True(moved);
                }
                finally
                {
                    Game.screenSaverMode = false;
                }
            });
        }

        [Fact]
        public void TheExitButtonEndsTheLoop()
        {
            GameThread.Run(() =>
            {
                // Down together with Enter picks the exit button; the loop must stop and the
                // window must no longer be created.
                Game.keys[(int)Keys.Down] = true;
                Game.keys[(int)Keys.Enter] = true;
                Assert.True(GameThread.LoopEnds(() => { }));
                Assert.False(Game.form.Created);
            });
        }
    }
}
