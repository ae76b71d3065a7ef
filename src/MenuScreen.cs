/*
 * Shows four round buttons around the screen center over the game drawn as background, and lets
 * the user start a game, open highscores, exit, or call Game.SetAsScreensaver, choosing with
 * either mouse or arrow keys plus Enter. The nested HighscoreScreen reads a list of entries from
 * an XML file in the common application data folder, shows up to six rows, and while a new entry
 * is pending collects a lowercase name of up to ten letters. The static viewHighscore and
 * mouseMode flags are shared with the nested classes; while viewHighscore is set, Update and Draw
 * go only to the highscore view. Initialize must run before Update, Draw or IsNewHighscore,
 * because it creates highscoreScreen and the textures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;

namespace ico_zonga
{
	public class MenuScreen : Screen
	{
		public class MenuButton
		{
			/// <summary>
			/// Serves both as half the side of the drawn quad and as the hover hit radius, easing
			/// between radiusMin and radiusMax at radiusDif per second; with dif 0.1 it moves 15
			/// per frame, so 75 to 105 takes two frames.
			/// </summary>
			public float radius = 75f;	// default radius
			public const float radiusMin = 75f;
			public const float radiusMax = 105f;
			public const float radiusDif = 150f;

			public int textureBack;
			public int textureText;

			public float x, y;

			public bool activated;
			public bool selected;

			public void Update(float dif)
			{
				// This is the enclosing MenuScreen's static flag, so every button switches between
				// mouse and keyboard handling together.
				if (mouseMode)
				{
					// find location
					float difx = x - Game.mouseLocation.X;
					// Squared distances avoid a square root; the mouse 60 right and 50 below the
					// center gives 3600 + 2500 = 6100, outside at radius 75 (5625) but inside at
					// 105 (11025), so a grown button also has a larger hit area.
					difx *= difx;
					float dify = y - Game.mouseLocation.Y;
					dify *= dify;

					// check if we point above it
					if (difx + dify < radius * radius)
					{
						// yes
						activated = Game.mouseDown;
						// The click is consumed so the same press is not read again by a later
						// button or a later frame.
						Game.mouseDown = false;
						selected = true;
						Grow(dif);
					}
					else
					{
						activated = false;
						selected = false;
						Shrink(dif);
					}
				}
				else
				{
					// In keyboard mode selected is set from outside by CheckUserInput; Enter is
					// consumed so a single press activates one button.
					if (selected)
					{
                        if (Game.keys[(int)Keys.Enter])
                        {
                            Game.keys[(int)Keys.Enter] = false;
                            activated = true;
                        }
						Grow(dif);
					}
					else
					{
						// activated is only cleared here, so callers reset it themselves after
						// acting on it.
						activated = false;
						Shrink(dif);
					}
				}
			}

			private void Shrink(float dif)
			{
				// Radius is clamped: from 80 with dif 0.1 it would drop to 65, so it is set to 75.
				if (radius > radiusMin)
				{
					radius -= radiusDif * dif;
					if (radius < radiusMin)
					{
						radius = radiusMin;
					}
				}
			}

			private void Grow(float dif)
			{
				if (radius < radiusMax)
				{
					radius += radiusDif * dif;
					if (radius > radiusMax)
					{
						radius = radiusMax;
					}
				}
			}

			/// <summary>
			/// The identity load discards the previous object's transform; the background and the
			/// text texture are drawn as equal quads at the same spot, so the text lies over the
			/// background.
			/// </summary>
			public void Draw()
			{
				Tao.OpenGl.Gl.glLoadIdentity();
				Tao.OpenGl.Gl.glColor3f(1f, 1f, 1f);
				Tao.OpenGl.Gl.glTranslatef(x, y, 0);
				Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, textureBack);
				DrawSub();
				Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, textureText);
				DrawSub();
			}

			private void DrawSub()
			{
				Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
				Tao.OpenGl.Gl.glTexCoord2f(0f, 0f);
				Tao.OpenGl.Gl.glVertex2f(-radius, -radius);
				Tao.OpenGl.Gl.glTexCoord2f(1f, 0f);
				Tao.OpenGl.Gl.glVertex2f(radius, -radius);
				Tao.OpenGl.Gl.glTexCoord2f(1f, 1f);
				Tao.OpenGl.Gl.glVertex2f(radius, radius);
				Tao.OpenGl.Gl.glTexCoord2f(0f, 1f);
				Tao.OpenGl.Gl.glVertex2f(-radius, radius);
				Tao.OpenGl.Gl.glEnd();
			}
		}
		public class HighscoreScreen
		{
			/// <summary>
			/// Information about a highscore entry
			/// </summary>
			public class HighscoreEntry
			{
				public int icons;
				public int score;
				public string name = "";
			}

			private List<HighscoreEntry> highscore;
			private MenuButton buttonMenu = new MenuButton();

			/// <summary>
			/// Anchor for the table, the title words and the name being typed.
			/// </summary>
			private float topleftX, topleftY;

			private HighscoreEntry entry = new HighscoreEntry();
			private bool newEntryMode;

			/// <summary>
			/// Initialize graphics
			/// </summary>
			public void Initialize(int textureBack, int textureText)
			{
				// load highscore
				LoadHighscore();

				// init graphics
				buttonMenu = new MenuButton();
				buttonMenu.textureBack = textureBack;
				buttonMenu.textureText = textureText;
				buttonMenu.x = Game.width / 2;
				buttonMenu.y = Game.height / 2 + 200;

				// Uses the primary screen's working area rather than Game.width; with both 1920
				// wide, offsetX is 710 and topleftX is 960 - 710 = 250.
				int offsetX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width / 2 -250;

				topleftX = Game.width / 2 - offsetX;
				topleftY = Game.height / 2 - 150;
			}
			private void LoadHighscore()
			{
				XmlSerializer serializer = new XmlSerializer(typeof(List<HighscoreEntry>));

				// SaveHighscore writes to the same path.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\icons highscore.xml";
				if (File.Exists(path))
				{
					FileStream stream = null;
					try
					{
						stream = File.OpenRead(path);
						// If reading or parsing fails, the stream is closed and the code falls
						// through to an empty list, as it does when the file is missing.
						highscore = (List<HighscoreEntry>)serializer.Deserialize(stream);
						stream.Close();
						return;
					}
					catch
					{
						if (stream != null)
						{
							stream.Close();
						}
					}
				}
				highscore = new List<HighscoreEntry>();
			}
			/// <summary>
			/// Deinitialize this highscore screen
			/// </summary>
			public void Deinitialize()
			{
			}
			private void SaveHighscore()
			{
				XmlSerializer serializer = new XmlSerializer(typeof(List<HighscoreEntry>));

				string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\icons highscore.xml";

				FileStream stream = null;
				try
				{
					// FileMode.Create overwrites the whole file with the full list; any failure is
					// swallowed, leaving the in-memory list unchanged.
					stream = new FileStream(path, FileMode.Create, FileAccess.Write);
					serializer.Serialize(stream, highscore);
					stream.Close();
				}
				catch
				{
					if (stream != null)
					{
						stream.Close();
					}
				}
			}
			/// <summary>
			/// Update highscore screen
			/// </summary>
			public void Update(float dif)
			{
				buttonMenu.Update(dif);
				// Either the menu button or Escape leaves the view; a name typed but not yet
				// confirmed is saved on the way out, while an empty one is dropped.
				if (buttonMenu.activated ||
					Game.keys[(int)Keys.Escape])
				{
					buttonMenu.activated = false;
					Game.keys[(int)Keys.Escape] = false;
					viewHighscore = false;

					if (!String.IsNullOrEmpty(entry.name))
					{
						SaveEntry();
					}
				}

				if (newEntryMode)
				{
					if (entry.name.Length < 10)
					{
						// Keys.A through Keys.Z share their codes with uppercase ASCII letters, so
						// the cast gives the letter, which is then lowercased; the break adds at
						// most one letter per frame.
						for (int i = ((int)Keys.A); i <= ((int)Keys.Z); i++)
						{
							if (Game.keys[i])
							{
								Game.keys[i] = false;
								entry.name += ((Char)i).ToString().ToLower();
								break;
							}
						}
					}

					// Backspace removes the last letter; the length check keeps Substring from
					// getting a negative length.
					if (entry.name.Length > 0 && Game.keys[(int)Keys.Back])
					{
						Game.keys[(int)Keys.Back] = false;
						entry.name = entry.name.Substring(0, entry.name.Length - 1);
					}

					if (Game.keys[(int)Keys.Enter])
					{
						Game.keys[(int)Keys.Enter] = false;
						SaveEntry();
					}
				}
			}

			private void SaveEntry()
			{
				newEntryMode = false;
				// The new entry goes to the front, and IsNewHighscore compares only with index 0;
				// a fresh object replaces the saved one so later typing does not change the stored
				// entry.
				highscore.Insert(0, entry);
				SaveHighscore();
				entry = new HighscoreEntry();
			}

			/// <summary>
			/// Check if a score need to be saved on the highscore list
			/// </summary>
			/// <param name="score">score to check</param>
			/// <returns>true if it is a new highscore</returns>
			public bool IsNewHighscore(int score)
			{
				// An empty list accepts any score; with a top score of 500, a score of 500 returns
				// false and 501 returns true.
				if (highscore.Count == 0)
				{
					return true;
				}
				if (score > highscore[0].score)
				{
					return true;
				}
				return false;
			}
			/// <summary>
			/// Ask user for new highscore entry
			/// </summary>
			/// <param name="score">score that is entered</param>
			public void EnterNew(int icons, int score)
			{
				// The name is not touched here, so typing continues from whatever entry holds,
				// which is empty after SaveEntry.
				entry.icons = icons;
				entry.score = score;
				newEntryMode = true;
			}

			/// <summary>
			/// Draw highscore screen
			/// </summary>
			public void Draw()
			{
				// buttons
				buttonMenu.Draw();

				// new entry
				if (newEntryMode)
				{
					DrawNewEntry();
				}

				DrawTable();
			}

			public void DrawNewEntry()
			{
				// title
				Game.textHelper.DrawText("enter", topleftX, topleftY + 120 + 100);
				// The three title words sit at fixed pixel offsets on one row, 220 below topleftY.
				Game.textHelper.DrawText("your", topleftX + 170, topleftY + 120 + 100);
				Game.textHelper.DrawText("name", topleftX + 310, topleftY + 120 + 100);

				// edit box
				if (entry.name.Length > 0)
				{
					Game.textHelper.DrawText(entry.name, topleftX, topleftY + 120 + 140);
				}
			}

			public void DrawTable()
			{
				if (highscore.Count == 0)
				{
					return;
				}

				// title
				int count = 0;
				// Headers sit 45 above the first row; rows are 31 apart, and the rank number sits
				// 30 to the left of the name.
				Game.textHelper.DrawText("name", topleftX, topleftY - 45f);
				Game.textHelper.DrawText("icons", topleftX + 300, topleftY - 45f);
				Game.textHelper.DrawText("score", topleftX + 480, topleftY - 45f);

				foreach (HighscoreEntry entry in highscore)
				{
					// rank
					Game.textHelper.DrawNumber(count + 1, topleftX - 30, topleftY + 31 * count, 0.8f);


					// name
					Game.textHelper.DrawText(entry.name, topleftX, topleftY + 31 * count);

					// icons
					Game.textHelper.DrawNumber(entry.icons, topleftX + 310, topleftY + 31 * count, 0.8f);

					// score
					Game.textHelper.DrawNumber(entry.score, topleftX + 480, topleftY + 31 * count, 0.8f);
					count++;

					// Stops after six rows, so the last one drawn sits at topleftY + 155.
					if (count == 6)
					{
						break;
					}
				}
			}

			/// <summary>
			/// Activate screen when becoming current screen
			/// </summary>
			public void Activate()
			{
				newEntryMode = false;
			}
		}

		private MenuButton buttonNew = new MenuButton();
		private MenuButton buttonHighscore = new MenuButton();
		private MenuButton buttonExit = new MenuButton();
		private MenuButton buttonScreensaver = new MenuButton();
		private HighscoreScreen highscoreScreen;

		/// <summary>
		/// Static, so the nested MenuButton and HighscoreScreen can read and set these flags
		/// without a reference to the menu.
		/// </summary>
		protected static bool viewHighscore = false;
		protected static bool mouseMode = true;

		/// <summary>
		/// Starts at (0,0); any change from the last seen position counts as mouse use.
		/// </summary>
		private Point mouseLastLocation = new Point();

		/// <summary>
		/// Initialize the menu
		/// </summary>
		public override void Initialize()
		{
			float midX = Game.width / 2f;
			float midY = Game.height / 2f;

			Bitmap bitmap;

			// background texture
			bitmap = Properties.Resources.button;
			// One background texture is shared by all four buttons and by the highscore screen's
			// menu button.
			int textureBackground = Game.BitmapToTexture(bitmap);
			bitmap.Dispose();

			// new game button
			buttonNew.x = midX;
			// Buttons form a diamond 145 from the center, which is radiusMax 105 plus 40.
			buttonNew.y = midY - 105 - 40;
			buttonNew.textureBack = textureBackground;
			bitmap = Properties.Resources.button_new;
			buttonNew.textureText = Game.BitmapToTexture(bitmap);
			bitmap.Dispose();

			// highscore button
			buttonHighscore.x = midX + 105 + 40;
			buttonHighscore.y = midY;
			buttonHighscore.textureBack = textureBackground;
			bitmap = Properties.Resources.button_highscore;
			buttonHighscore.textureText = Game.BitmapToTexture(bitmap);
			bitmap.Dispose();

			// exit button
			buttonExit.x = midX;
			buttonExit.y = midY + 105 + 40;
			buttonExit.textureBack = textureBackground;
			bitmap = Properties.Resources.button_exit;
			buttonExit.textureText = Game.BitmapToTexture(bitmap);
			bitmap.Dispose();

			// screensaver button
			buttonScreensaver.x = midX - 105 - 40;
			buttonScreensaver.y = midY;
			buttonScreensaver.textureBack = textureBackground;
			bitmap = Properties.Resources.button_screensaver;
			buttonScreensaver.textureText = Game.BitmapToTexture(bitmap);
			bitmap.Dispose();

			// initialize highscore screen
			highscoreScreen = new HighscoreScreen();
			// The highscore screen's return button reuses the exit button's text texture.
			highscoreScreen.Initialize(textureBackground, buttonExit.textureText);
		}

		/// <summary>
		/// Activate screen when becoming current
		/// </summary>
		public override void Activate()
		{
			// show mouse
			Cursor.Show();
			viewHighscore = false;
		}

		/// <summary>
		/// Deinitialize menuscreen
		/// </summary>
		public override void Deinitialize()
		{
			// delete textures
			Tao.OpenGl.Gl.glDeleteTextures(5, new int[]{
				buttonExit.textureBack,
				buttonExit.textureText,
				buttonScreensaver.textureText,
				buttonHighscore.textureText,
				buttonNew.textureText});
		}

		/// <summary>
		/// Update menuscreen
		/// </summary>
		/// <param name="dif">time since last frame</param>
		public override void Update(float dif)
		{
			// check if we are in highscore view
			if (viewHighscore)
			{
				// Returning early keeps the menu buttons from taking input while highscores are
				// shown.
				highscoreScreen.Update(dif);
				return;
			}

			// ensure we are using mouse or keyboard
			CheckUserInput();

			// update buttons
			buttonNew.Update(dif);
			buttonHighscore.Update(dif);
			buttonExit.Update(dif);
			buttonScreensaver.Update(dif);

			// new game
			if (buttonNew.activated)
			{
				buttonNew.activated = false;
				// The game becomes the current screen first, then is reset and activated.
				Game.screenCurrent = Game.screenGame;
				Game.screenGame.Reset();
				Game.screenGame.Activate();
			}
			else
			{
				// highscore
				if (buttonHighscore.activated)
				{
					buttonHighscore.activated = false;
					ViewHighscore();
				}
				else
				{
					// exit
					if (buttonExit.activated)
					{
						// activated is left set, since the application is exiting.
						Application.Exit();
					}
					else
					{
						// screensaver
						if (buttonScreensaver.activated)
						{
							buttonScreensaver.activated = false;
							Game.SetAsScreensaver();
						}
					}
				}
			}
		}

		/// <summary>
		/// Gather information if we are using mouse or keyboard control
		/// </summary>
		private void CheckUserInput()
		{
			// mouse
			if (mouseLastLocation != Game.mouseLocation)
			{
				// Any mouse movement switches back to mouse mode.
				mouseLastLocation = Game.mouseLocation;
				mouseMode = true;
			}

			// keyboard
            if (Game.keys[(int)Keys.Left] ||
                Game.keys[(int)Keys.Right] ||
                Game.keys[(int)Keys.Up] ||
                Game.keys[(int)Keys.Down])
			{
				// turn off mouse control
				mouseMode = false;

                // select by arrow direction
                buttonScreensaver.selected = Game.keys[(int)Keys.Left];
                // Each button's selected follows whether its own arrow is held, so holding two
                // arrows selects two buttons.
                buttonHighscore.selected = Game.keys[(int)Keys.Right];
                buttonNew.selected = Game.keys[(int)Keys.Up];
                buttonExit.selected = Game.keys[(int)Keys.Down];
			}
		}

		/// <summary>
		/// Check if a score need to be saved on the highscore list
		/// </summary>
		/// <param name="score">score to check</param>
		/// <returns>true if it is a new highscore</returns>
		public bool IsNewHighscore(int score)
		{
			// Delegates to the highscore screen and needs Initialize to have created it.
			return highscoreScreen.IsNewHighscore(score);
		}

		/// <summary>
		/// Draw menu
		/// </summary>
		public override void Draw()
		{
			// background
			Game.screenGame.DrawAsBackground();

			// check if we are in highscore view
			if (viewHighscore)
			{
				highscoreScreen.Draw();
				return;
			}

			// buttons
			buttonNew.Draw();
			buttonHighscore.Draw();
			buttonExit.Draw();
			buttonScreensaver.Draw();
		}

		/// <summary>
		/// View highscores on top of menu screen
		/// </summary>
		public void ViewHighscore()
		{
			// Mouse mode is forced on so the highscore screen's menu button reacts to the mouse.
			viewHighscore = true;
			mouseMode = true;

			highscoreScreen.Activate();
		}

		/// <summary>
		/// Ask user for name and save highscore
		/// </summary>
		/// <param name="score">score for new highscore entry</param>
		public void AddHighscore(int icons, int score)
		{
			// Order matters: ViewHighscore calls Activate, which clears newEntryMode, and EnterNew
			// then sets it again.
			ViewHighscore();
			highscoreScreen.EnterNew(icons, score);
		}
	}
}
