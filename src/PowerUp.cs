/*
 * Keeps the pickups on screen, plus one flag and one timer for each power-up type, indexed by the
 * enum's int value. Initialize uploads one texture per type and so needs a current GL context
 * before Draw runs; Deinitialize deletes them. Each Update first advances the timers of active
 * types, then tests every pickup against the circle held in Game.mouse. A touched pickup turns its
 * type on and restarts its timer, and one left too long is dropped. Removals wait in a second list
 * because the first is being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Tao.OpenGl;
using ico_zonga.Properties;

namespace ico_zonga
{
    /// <summary>
    /// Pickups dropped by destroyed icons. Touching one with the ship sets active for its type;
    /// every type but the extra life switches off again after a fixed time.
    /// </summary>
    public class PowerUp
    {
        public enum PowerUpType
        {
            SlowMotion,
            Shield,
            SpreadShot,
            ExtraLife
        }

        /// <summary>
        /// ExtraLife is set true on pickup, but Update never clears it here; only Reset does.
        /// </summary>
        public bool[] active = new bool[4];

        /// <summary>
        /// Seconds a pickup stays on screen before it vanishes untaken.
        /// </summary>
        private float lifetimeMax = 8f;
        /// <summary>
        /// Seconds slow motion, shield and spread shot last once taken.
        /// </summary>
        private float durationMax = 10f;
        /// <summary>
        /// Half the drawn size, and the radius the ship must come within.
        /// </summary>
        private float offset = 16f;

        private int[] textures;
        /// <summary>
        /// Seconds each type has been active. A new pickup of the same type sets it back to zero,
        /// so the effect runs a full ten seconds from that moment.
        /// </summary>
        private float[] durations = new float[4];
        private List<PowerUpData> powerups = new List<PowerUpData>();
        private List<PowerUpData> powerupsToRemove = new List<PowerUpData>();

        public void Initialize()
        {
            // The four slots match the four enum values, so a new type needs a texture here and
            // larger active and durations arrays.
            textures = new int[4];
            Bitmap bmp;
            bmp = Resources.power_slow;
            textures[(int)PowerUpType.SlowMotion] = Game.BitmapToTexture(bmp);
            bmp.Dispose();
            bmp = Resources.power_shield;
            textures[(int)PowerUpType.Shield] = Game.BitmapToTexture(bmp);
            bmp.Dispose();
            bmp = Resources.power_star;
            textures[(int)PowerUpType.SpreadShot] = Game.BitmapToTexture(bmp);
            bmp.Dispose();
            bmp = Resources.power_life;
            textures[(int)PowerUpType.ExtraLife] = Game.BitmapToTexture(bmp);
            bmp.Dispose();
        }

        public void Deinitialize()
        {
            Gl.glDeleteTextures(textures.Length, textures);
        }

        public void CreatePowerUp(PowerUpType type, float x, float y)
        {
            PowerUpData data = new PowerUpData();
            data.type = type;
            data.x = x;
            data.y = y;
            powerups.Add(data);
        }

        public void Update(float dif)
        {
            // Example: with dif at 0.02 a type stays on for about 500 frames, until its total
            // passes 10; the > test keeps exactly 10 active.
            for (int i = 0; i < durations.Length; i++)
            {
                // ExtraLife is skipped, so it never times out. An inactive type keeps its last
                // total until the next pickup zeroes it.
                if (!active[i] || i == (int)PowerUpType.ExtraLife) continue;
                durations[i] += dif;
                if (durations[i] > durationMax) active[i] = false;
            }

            foreach (PowerUpData data in powerups)
            {
                data.lifetime += dif;
                float a = Game.mouse.x - data.x;
                float b = Game.mouse.y - data.y;
                float c = Game.mouse.radius + offset;
                // Circle overlap without a square root: squared distance against the squared sum
                // of both radii. Example: radius 8 plus offset 16 gives c = 24, so a pickup 20
                // right and 10 down (400 + 100 = 500 < 576) is taken.
                if (a * a + b * b < c * c)
                {
                    active[(int)data.type] = true;
                    durations[(int)data.type] = 0f;
                    powerupsToRemove.Add(data);
                }
                else if (data.lifetime > lifetimeMax)
                {
                    // Reached only when not touched, so a pickup touched in the frame it expires
                    // is still taken.
                    powerupsToRemove.Add(data);
                }
            }
            if (powerupsToRemove.Count == 0) return;
            foreach (PowerUpData data in powerupsToRemove)
            {
                // Removal runs after the foreach because changing a List while enumerating it
                // throws.
                powerups.Remove(data);
            }
            powerupsToRemove.Clear();
        }

        public void Draw()
        {
            // White leaves the texture colours as they are; it is set once because nothing in the
            // loop changes the colour.
            Gl.glColor4f(1f, 1f, 1f, 1f);
            foreach (PowerUpData data in powerups)
            {
                // Each quad starts from identity, so any transform set before Draw has no effect
                // on it.
                Gl.glLoadIdentity();
                Gl.glTranslatef(data.x, data.y, 0f);
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, textures[(int)data.type]);
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glTexCoord2f(0f, 0f);
                // A square of side 2 × offset centred on the pickup; offset is also the pickup's
                // radius in the collision test.
                Gl.glVertex2f(-offset, -offset);
                Gl.glTexCoord2f(1f, 0f);
                Gl.glVertex2f(offset, -offset);
                Gl.glTexCoord2f(1f, 1f);
                Gl.glVertex2f(offset, offset);
                Gl.glTexCoord2f(0f, 1f);
                Gl.glVertex2f(-offset, offset);
                Gl.glEnd();
            }
        }

        /// <summary>
        /// Empties both lists and clears every flag and timer, including ExtraLife.
        /// </summary>
        public void Reset()
        {
            powerups.Clear();
            powerupsToRemove.Clear();
            for (int i = 0; i < active.Length; i++)
            {
                active[i] = false;
                durations[i] = 0f;
            }
        }

        private class PowerUpData
        {
            public PowerUpType type;
            public float x;
            public float y;
            public float lifetime;
        }
    }
}
