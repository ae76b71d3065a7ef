/*
 * Turns window events into shared input state and paints the game's backdrop. Activation toggles a
 * public flag, and the key and left-button handlers set or clear entries that other code polls
 * each frame. InitializeGraphics should run before DrawBackground; until it does, the texture
 * field stays 0 and the backdrop is drawn in the plain desktop colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Tao.OpenGl;

namespace ico_zonga
{
    /// <summary>
    /// The borderless game window. OpenGL draws into its handle; its keys and mouse go into
    /// Game's statics, which the screens read and clear.
    /// </summary>
    public class MainForm : Form
    {
        public bool active = false;
        /// <summary>
        /// Zero means there is no wallpaper texture, and DrawBackground branches on it.
        /// </summary>
        private int _textureBackground = 0;

        public MainForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Icon = Properties.Resources.ico_zonga;
        }

        protected override void OnActivated(EventArgs e)
        {
            active = true;
            base.OnActivated(e);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            active = false;
            base.OnDeactivate(e);
        }

        // Arrows, Enter and Escape would otherwise be taken for dialog navigation.
        protected override bool IsInputKey(Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The key code is the array index, so Game.keys must cover every key code the form can
            // receive; a repeated key-down just sets true again.
            Game.keys[(int)e.KeyCode] = true;
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            Game.keys[(int)e.KeyCode] = false;
            base.OnKeyUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Game.mouseLocation = e.Location;
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button is tracked; other buttons still reach the base handler.
            if (e.Button == MouseButtons.Left) Game.mouseDown = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) Game.mouseDown = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Loads the desktop wallpaper named in the registry as the background texture; without
        /// one the background stays the plain desktop colour.
        /// </summary>
        public void InitializeGraphics()
        {
            // Any failure, such as a missing key, an unreadable file or a bad image, is swallowed,
            // which leaves _textureBackground at 0.
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop");
                string file = (key == null ? null : key.GetValue("Wallpaper") as string);
                if (!String.IsNullOrEmpty(file))
                {
                    Bitmap bmp = new Bitmap(file);
                    _textureBackground = Game.BitmapToTexture(bmp);
                    bmp.Dispose();
                }
            }
            catch { }
        }

        public void DrawBackground()
        {
            // Resets the current matrix so that earlier transforms don't shift the quad.
            Gl.glLoadIdentity();
            if (_textureBackground == 0)
            {
                Color color = SystemColors.Desktop;
                // Colour bytes 0 to 255 are scaled to 0 to 1; for example, R = 58 gives about
                // 0.227.
                Gl.glColor4f(color.R / 255f, color.G / 255f, color.B / 255f, 1f);
            }
            else
            {
                Gl.glColor4f(1f, 1f, 1f, 1f);
            }
            // Texture 0 leaves the quad untextured.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, _textureBackground);
            Gl.glBegin(Gl.GL_QUADS);
            // Each texture corner is mapped to a window corner, so the whole image is stretched
            // over Game.width by Game.height whatever its aspect.
            Gl.glTexCoord2f(0f, 0f);
            Gl.glVertex2f(0, 0);
            Gl.glTexCoord2f(1f, 0f);
            Gl.glVertex2f(Game.width, 0);
            Gl.glTexCoord2f(1f, 1f);
            Gl.glVertex2f(Game.width, Game.height);
            Gl.glTexCoord2f(0f, 1f);
            Gl.glVertex2f(0, Game.height);
            Gl.glEnd();
        }
    }
}
