/*
 * Keeps a list of short-lived explosion sprites, grows and fades each one in over time, and draws
 * them as textured quads with OpenGL. InitializeGraphics loads the three textures that
 * CreateExplosion picks from, so it has to run first. Update ages and expires entries, Draw
 * renders those left, and Reset drops them all.
 */
using System;
using System.Collections.Generic;
using Tao.OpenGl;
using System.Drawing;
using ico_zonga.Properties;

namespace ico_zonga
{
    public class Explosion
    {
        /// <summary>
        /// Texture ids from InitializeGraphics; null until it runs, so CreateExplosion would throw
        /// before then.
        /// </summary>
        private int[] textures;

        /// <summary>
        /// The half-width of the quad starts at 17, grows 65 units per second and stops at 50,
        /// which takes about 0.51 seconds.
        /// </summary>
        private float offsetMin = 17f;
        private float offsetIncrease = 65f;
        private float offsetMax = 50f;
        /// <summary>
        /// Opacity starts at 0 and rises 0.48 per second, so within the 1.5 second lifetime it
        /// peaks near 0.72 and never reaches the clamp at 1.
        /// </summary>
        private float opacityMin = 0f;
        private float opacityIncrease = 0.48f;

        private float lifetimeMax = 1.5f;
        private List<ExplosionData> explosions = new List<ExplosionData>();
        /// <summary>
        /// Expired entries are collected here and removed after the loop, since removing from
        /// explosions inside its foreach would throw.
        /// </summary>
        private List<ExplosionData> explosionsToRemove = new List<ExplosionData>();

        public void CreateExplosion(float x, float y)
        {
            ExplosionData data = new ExplosionData();
            data.x = x;
            data.y = y;
            data.offset = offsetMin;
            data.opacity = opacityMin;
            // The seed is the product of the truncated coordinates, so explosions at the same
            // whole-number position get the same texture, and any x or y between -1 and 1 gives
            // seed 0.
            Random rnd = new Random((int)x * (int)y);
            data.texture = textures[rnd.Next(textures.Length)];
            explosions.Add(data);
        }

        public void Update(float dif)
        {
            foreach (ExplosionData data in explosions)
            {
                // lifetime starts at the default 0; an entry is queued for removal on the first
                // Update that takes it past 1.5 and is not grown that frame.
                data.lifetime += dif;
                if (data.lifetime > lifetimeMax)
                {
                    explosionsToRemove.Add(data);
                    continue;
                }

                if (data.opacity < 1f)
                {
                    data.opacity += opacityIncrease * dif;
                    if (data.opacity > 1f) data.opacity = 1f;
                }
                if (data.offset < offsetMax)
                {
                    data.offset += offsetIncrease * dif;
                    if (data.offset > offsetMax) data.offset = offsetMax;
                }
            }
            if (explosionsToRemove.Count == 0) return;
            foreach (ExplosionData data in explosionsToRemove)
            {
                explosions.Remove(data);
            }
            explosionsToRemove.Clear();
        }

        public void Draw()
        {
            foreach (ExplosionData data in explosions)
            {
                Gl.glLoadIdentity();
                Gl.glColor4f(1f, 1f, 1f, data.opacity);
                Gl.glTranslatef(data.x, data.y, 0f);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, data.texture);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0f, 0f);
                // The quad spans -offset to +offset around the translated centre, so at offset 50
                // it is 100 units wide.
                Gl.glVertex2f(-data.offset, -data.offset);
                Gl.glTexCoord2f(1f, 0f);
                Gl.glVertex2f(data.offset, -data.offset);
                Gl.glTexCoord2f(1f, 1f);
                Gl.glVertex2f(data.offset, data.offset);
                Gl.glTexCoord2f(0f, 1f);
                Gl.glVertex2f(-data.offset, data.offset);
                Gl.glEnd();
            }
        }

        public void InitializeGraphics()
        {
            textures = new int[3];
            Bitmap bmp;
            bmp = Resources.explode1;
            textures[0] = Game.BitmapToTexture(bmp);
            bmp.Dispose();
            bmp = Resources.explode2;
            textures[1] = Game.BitmapToTexture(bmp);
            bmp.Dispose();
            bmp = Resources.explode3;
            textures[2] = Game.BitmapToTexture(bmp);
            bmp.Dispose();
        }

        public void Deinitialize()
        {
            Gl.glDeleteTextures(textures.Length, textures);
        }

        public void Reset()
        {
            explosions.Clear();
            explosionsToRemove.Clear();
        }

        private class ExplosionData
        {
            public float x;
            public float y;
            public float lifetime;
            public int texture;
            public float offset;
            public float opacity;
        }
    }
}
