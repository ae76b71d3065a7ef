/*
 * Models the player ship drawn in place of the cursor: arrow keys drive a turn rate and a velocity
 * with acceleration, drag and caps, the position wraps around the Game.width by Game.height area,
 * and collisions are circle tests against icons. Update turns first, then thrusts along the new
 * heading, then moves. The ship texture is a bitmap of the current system cursor captured through
 * Win32 calls, drawn rotated over a radius ring, and SetSize sets the drawn half-size and the
 * collision radius together.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ico_zonga.Properties;

namespace ico_zonga
{
    public class Mouse
    {
        public float x = 0f;
        public float y = 0f;
        /// <summary>
        /// The constructor's SetSize(48) replaces this with about 33.9, so 576 is never used in
        /// collisions.
        /// </summary>
        public float radius = 576f;
        public bool drawRadius = true;
        public bool drawOverEdge = true;
        public bool drawShielded = false;

        /// <summary>
        /// Caps SetSize at 70, which gives a collision radius of at most about 49.5.
        /// </summary>
        private float _sizeMax = 70f;
        /// <summary>
        /// Heading in degrees used for thrust; Draw adds defaultRotation, so the first drawn angle
        /// is 118 + -118 = 0.
        /// </summary>
        public float rotation = -118f;
        public float defaultRotation = 118f;
        public const float defaultSize = 48f;
        private const float _speedIncrease = 210f;
        private const float _speedDecrease = 20f;
        private const float _maxSpeed = 102f;
        private const float _maxRotation = 185;
        private const float _rotationIncrease = 390f;
        private const float _rotationDecrease = 140f;
        private float _offset = 0f;
        private float _size = 0f;
        private float _moveX = 0f;
        private float _moveY = 0f;
        private float _rotationDif = 0f;
        private int _texture = 0;
        private int _textureRadius = 0;

        public Mouse()
        {
            SetSize(defaultSize);
        }

        private Bitmap CaptureCursor()
        {
            IntPtr hIcon;
            User32.CURSORINFO ci = new User32.CURSORINFO();
            // GetCursorInfo requires cbSize to hold the structure size before the call.
            ci.cbSize = Marshal.SizeOf(ci);
            if (User32.GetCursorInfo(out ci))
            {
                // A flags value of 1 means the cursor is showing; otherwise, or if any call fails,
                // x and y are zeroed and null is returned.
                if (ci.flags == 1)
                {
                    hIcon = User32.CopyIcon(ci.hCursor);
                    User32.ICONINFO icInfo;
                    if (User32.GetIconInfo(hIcon, out icInfo) != 0)
                    {
                        // GetIconInfo creates colour and mask bitmaps that the caller must delete;
                        // only the copied icon handle is needed after this.
                        Gdi32.DeleteObject(icInfo.hbmColor);
                        Gdi32.DeleteObject(icInfo.hbmMask);
                        Icon ic = Icon.FromHandle(hIcon);
                        Bitmap bmp = ic.ToBitmap();
                        User32.DestroyIcon(hIcon);
                        ic.Dispose();                       
                        return bmp;
                    }
                    User32.DestroyIcon(hIcon);
                }
            }
            x = 0;
            y = 0;
            return null;
        }

        public void Update(float dif)
        {
            UpdateRotation(dif);
            UpdateVector(dif);
            UpdatePosition(dif);
        }

        private void UpdatePosition(float dif)
        {
            x += _moveX * dif;
            y += _moveY * dif;
            // Wrapping shifts by one full width or height, e.g. x = 805 with width 800 becomes 5.
            if (x > Game.width) x -= Game.width;
            else if (x < 0) x += Game.width;
            if (y > Game.height) y -= Game.height;
            else if (y < 0) y += Game.height;
        }

        private void UpdateVector(float dif)
        {
            float speed = 0f;
            // Up and Down thrust forward or backward along the current heading.
            if (Game.keys[(int)Keys.Up]) speed = _speedIncrease * dif;
            else if (Game.keys[(int)Keys.Down]) speed = -_speedIncrease * dif;
            else
            {
                // With no thrust key, each axis decays toward zero by 20 per second times dif;
                // Math.Sign is 0 for a component that is exactly 0, so it stays still.
                _moveX += Math.Sign(_moveX) * (-1f) * _speedDecrease * dif;
                _moveY += Math.Sign(_moveY) * (-1f) * _speedDecrease * dif;
                return;
            }
            // Degrees are converted to radians, and the thrust of 210 per second times dif is
            // split along the cosine and sine of the heading.
            _moveX += speed * (float)Math.Cos((rotation * Math.PI) / 180);
            // Each axis is capped at 102 separately, so diagonal speed can reach about 144.
            if (Math.Abs(_moveX) > _maxSpeed)
                _moveX = _maxSpeed * Math.Sign(_moveX);
            _moveY += speed * (float)Math.Sin((rotation * Math.PI) / 180);
            if (Math.Abs(_moveY) > _maxSpeed)
                _moveY = _maxSpeed * Math.Sign(_moveY);
        }

        private void UpdateRotation(float dif)
        {
            // Left and Right accelerate the turn rate up to about ±185 degrees per second.
            if (Game.keys[(int)Keys.Left])
            {
                // The rate only grows while under the cap, so it can pass 185 by one frame's step
                // of 390 times dif.
                if (_rotationDif > -_maxRotation) _rotationDif -= _rotationIncrease * dif;
            }
            else if (Game.keys[(int)Keys.Right])
            {
                if (_rotationDif < _maxRotation) _rotationDif += _rotationIncrease * dif;
            }
            else if (_rotationDif != 0)
            {
                if (_rotationDif < 0) _rotationDif += _rotationDecrease * dif;
                else _rotationDif -= _rotationDecrease * dif;
                // After release the rate falls 140 per second until it is within 140 of zero, then
                // snaps to 0; from 185 that is about 0.32 seconds of decay.
                if (Math.Abs(_rotationDif) <= _rotationDecrease) _rotationDif = 0;
            }
            rotation += _rotationDif * dif;
        }

        public List<IconData> DetectCollision(List<IconData> icons)
        {
            List<IconData> collided = new List<IconData>();
            float a = 0, b = 0, c = 0;
            foreach (IconData icon in icons)
            {
                a = x - icon.x;
                a *= a;
                b = y - icon.y;
                b *= b;
                c = radius + icon.radius;
                c *= c;//its squared because we dont want to use Math.sqrt = replaced to speed up
                // Strict less-than, so circles that only touch do not count as a hit.
                if (a + b < c) collided.Add(icon);
            }
            return collided;
        }

        public void Draw()
        {
            Draw(x, y, rotation);
            if (drawOverEdge)
            {
                // A ship within _size of an edge is drawn again one screen size away so it shows
                // on both sides while wrapping; near a corner the horizontal and vertical copies
                // are drawn, but no diagonal one.
                if (Game.width - x < _size) Draw(x - Game.width, y, rotation);
                else if (x < _size) Draw(Game.width + x, y, rotation);
                if (Game.height - y < _size) Draw(x, y - Game.height, rotation);
                else if (y < _size) Draw(x, Game.height + y, rotation);
            }
        }

        public void Draw(float dx, float dy, float rot)
        {
            // The colour also applies to the radius ring drawn next, so the shield tints both.
            if (drawShielded) Gl.glColor4f(0.4f, 0.8f, 1f, 1f);
            else Gl.glColor4f(1f, 1f, 1f, 1f);
            Gl.glLoadIdentity();
            Gl.glTranslatef(dx, dy, 0f);
            Gl.glRotatef(defaultRotation + rot, 0f, 0f, 1f);
            if (drawRadius) DrawRadius();
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, _texture);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0f, 0f);
            Gl.glVertex2f(-_offset, -_offset);
            Gl.glTexCoord2f(1f, 0f);
            Gl.glVertex2f(_offset, -_offset);
            Gl.glTexCoord2f(1f, 1f);
            Gl.glVertex2f(_offset, _offset);
            Gl.glTexCoord2f(0f, 1f);
            Gl.glVertex2f(-_offset, _offset);
            Gl.glEnd();
        }

        private void DrawRadius()
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, _textureRadius);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0f, 0f);
            Gl.glVertex2f(-radius, -radius);
            Gl.glTexCoord2f(1f, 0f);
            Gl.glVertex2f(radius, -radius);
            Gl.glTexCoord2f(1f, 1f);
            Gl.glVertex2f(radius, radius);
            Gl.glTexCoord2f(0f, 1f);
            Gl.glVertex2f(-radius, radius);
            Gl.glEnd();
        }


        public void InitializeGraphics()
        {
            // CaptureCursor may return null, in which case _texture stays 0, the default texture
            // binding.
            Bitmap bmp = CaptureCursor();
            if (bmp != null)
            {
                _texture = Game.BitmapToTexture(bmp);
                bmp.Dispose();
            }
            bmp = Resources.mouse_radius;
            _textureRadius = Game.BitmapToTexture(bmp);
            bmp.Dispose();
        }

        public void SetSize(float size)
        {
            if (size > _sizeMax) size = _sizeMax;
            _size = size;
            _offset = _size / 2f;
            // The collision radius is the half-diagonal of the square sprite, e.g. size 48 gives
            // offset 24 and radius about 33.9.
            radius = (float)Math.Sqrt(2.0) * _offset;
        }
    }
}
