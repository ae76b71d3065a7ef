/*
 * Loads three strip textures in Initialize, which needs a current GL context, and draws them as
 * textured quads. Each draw call resets the matrix and colour and binds one texture, then emits
 * one quad per character. The pen moves a full cell for every character, even one that is skipped.
 * DrawCell maps cell i of n to the horizontal texture range i/n to (i+1)/n over the full height,
 * with texture row 0 at y.
 */
using System;
using System.Drawing;
using Tao.OpenGl;
using ico_zonga.Properties;

namespace ico_zonga
{
    /// <summary>
    /// Draws lower case text, numbers and the level banner from bitmap fonts: each font is one row
    /// of equal cells, the letters a to z or the digits 0 to 9.
    /// </summary>
    public class TextHelper
    {
        /// <summary>
        /// Drawn width of the level image.
        /// </summary>
        public float widthLevel = 0f;

        /// <summary>
        /// Texture names from Game.BitmapToTexture; they are zero until Initialize, and
        /// Deinitialize deletes all three.
        /// </summary>
        private int _textureCharacters = 0;
        private int _textureNumbers = 0;
        private int _textureLevel = 0;
        private float _characterWidth, _characterHeight;
        private float _numberWidth, _numberHeight;
        private float _levelHeight;

        public void Initialize()
        {
            Bitmap bmp = Resources.characters_small;
            // The strip is split evenly into 26 letters; for example, a 520-pixel strip gives 20
            // per letter.
            _characterWidth = bmp.Width / 26f;
            _characterHeight = bmp.Height;
            _textureCharacters = Game.BitmapToTexture(bmp);
            bmp.Dispose();

            bmp = Resources.numbers;
            _numberWidth = bmp.Width / 10f;
            _numberHeight = bmp.Height;
            _textureNumbers = Game.BitmapToTexture(bmp);
            bmp.Dispose();

            bmp = Resources.level;
            // The level image is a single cell, drawn at its full pixel size.
            widthLevel = bmp.Width;
            _levelHeight = bmp.Height;
            _textureLevel = Game.BitmapToTexture(bmp);
            bmp.Dispose();
        }

        public void Deinitialize()
        {
            Gl.glDeleteTextures(3, new int[] { _textureCharacters, _textureNumbers, _textureLevel });
        }

        /// <summary>
        /// (x, y) is the top-left corner; a character outside a to z leaves its cell empty.
        /// </summary>
        public void DrawText(string text, float x, float y)
        {
            Begin(_textureCharacters);
            foreach (char c in text)
            {
                // Example: "ab c" puts a at x and b at x + w, leaves a gap at x + 2w and puts c at
                // x + 3w; upper case also leaves a gap.
                if (c >= 'a' && c <= 'z') DrawCell(c - 'a', 26, x, y, _characterWidth, _characterHeight);
                x += _characterWidth;
            }
        }

        public void DrawNumber(int number, float x, float y, float scale)
        {
            Begin(_textureNumbers);
            // A negative number's minus sign draws nothing but still takes up a cell.
            foreach (char c in number.ToString())
            {
                // scale enlarges both the drawn size and the step, so the digits keep the spacing
                // of the font.
                if (c >= '0' && c <= '9') DrawCell(c - '0', 10, x, y, _numberWidth * scale, _numberHeight * scale);
                x += _numberWidth * scale;
            }
        }

        public void DrawLevelString(float x, float y)
        {
            Begin(_textureLevel);
            DrawCell(0, 1, x, y, widthLevel, _levelHeight);
        }

        private void Begin(int texture)
        {
            // With identity, vertex positions are used as given; white keeps the texture's own
            // colours.
            Gl.glLoadIdentity();
            Gl.glColor4f(1f, 1f, 1f, 1f);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture);
        }

        private void DrawCell(int cell, int cells, float x, float y, float width, float height)
        {
            // Example: cell 2 of 26 samples s from 0.0769 to 0.1154.
            float left = cell / (float)cells;
            float right = (cell + 1) / (float)cells;
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(left, 0f);
            Gl.glVertex2f(x, y);
            Gl.glTexCoord2f(right, 0f);
            Gl.glVertex2f(x + width, y);
            Gl.glTexCoord2f(right, 1f);
            Gl.glVertex2f(x + width, y + height);
            Gl.glTexCoord2f(left, 1f);
            Gl.glVertex2f(x, y + height);
            Gl.glEnd();
        }
    }
}
