/*
 * Defines the screen contract and the playing screen that runs a round: Update reads keys, moves
 * the player, resolves hits and advances bullets, explosions, power-ups and icons, and Draw
 * renders them. Escape toggles a pause during which updating and drawing are handed to the menu
 * screen. Hit icons go through DestroyIcon, which may spawn child icons and power-ups and adds
 * score, and an empty icon list moves to the next level through SetLevel, which restores the icons
 * and resizes them and the player. Initialize must run before Reset or SetLevel, since they use
 * the objects it creates.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tao.OpenGl;
using System.Drawing;
using ico_zonga.Properties;

namespace ico_zonga
{
    public abstract class Screen
    {
        public abstract void Initialize();
        public abstract void Deinitialize();
        public abstract void Update(float dif);
        public abstract void Draw();
        public abstract void Activate();
    }

    public class GameScreen : Screen
    {
        public Bullet bullet;
        public Explosion explosion;
        public PowerUp powerup;
        public int iconCount;
        /// <summary>
        /// Time since the last shot; a shot fires only once this exceeds bulletRechargeTime of
        /// 0.35.
        /// </summary>
        public float bulletLastShot = 0f;
        public float bulletRechargeTime = 0.35f;
        public List<IconData> icons = new List<IconData>();
        public int level = 1;
        public int score = 0;
        public int lives = 3;

        /// <summary>
        /// While displayLevel is set, UpdateGame only moves the player and counts up to 2.5, and
        /// Draw shows the level number instead of bullets and explosions.
        /// </summary>
        private float levelDisplayTime = 2.5f;
        private float currentLevelDisplayTime;
        private bool displayLevel = true;
        private Random rnd;
        private bool pause = false;
        /// <summary>
        /// The player position is saved on pausing and written back to Game.mouse on resuming, so
        /// play continues from where it stopped.
        /// </summary>
        private float pauseMouseX;
        private float pauseMouseY;
        private int pauseTexture;

        public override void Initialize()
        {
            bullet = new Bullet();
            bullet.InitializeGraphics();
            explosion = new Explosion();
            explosion.InitializeGraphics();
            powerup = new PowerUp();
            powerup.Initialize();
            Bitmap bmp = Resources.pause;
            pauseTexture = Game.BitmapToTexture(bmp);
            bmp.Dispose();
            rnd = new Random((int)Game.time);
        }

        public override void Deinitialize()
        {
            explosion.Deinitialize();
            bullet.Deinitialize();
            powerup.Deinitialize();
            Gl.glDeleteTextures(1, new int[] { pauseTexture });
        }

        public override void Update(float dif)
        {
            // Escape is cleared here so that holding it toggles the pause once instead of every
            // frame.
            if (Game.keys[(int)Keys.Escape])
            {
                Game.keys[(int)Keys.Escape] = false;

                if (pause)
                {
                    Game.mouse.x = pauseMouseX;
                    Game.mouse.y = pauseMouseY;
                    Cursor.Hide();
                }
                else
                {
                    pauseMouseX = Game.mouse.x;
                    pauseMouseY = Game.mouse.y;
                    // Pausing activates the menu, and while pause is set this screen forwards
                    // Update and Draw to it.
                    Game.screenMenu.Activate();
                }
                pause = !pause;
            }
            if (pause)
            {
                Game.screenMenu.Update(dif);
                return;
            }
            UpdateGame(dif);
        }

        private void UpdateGame(float dif)
        {
            Game.mouse.Update(dif);
            if (displayLevel)
            {
                currentLevelDisplayTime += dif;
                if (currentLevelDisplayTime >= levelDisplayTime)
                {
                    currentLevelDisplayTime = 0f;
                    displayLevel = false;
                }
                return;
            }

            // ExtraLife acts as a one-shot flag: it is cleared here and adds a life only while
            // there are fewer than 5.
            if (powerup.active[(int)PowerUp.PowerUpType.ExtraLife])
            {
                if (lives < 5) lives++;
                powerup.active[(int)PowerUp.PowerUpType.ExtraLife] = false;
            }
            // Copied each frame so the player is drawn tinted exactly while the shield is active.
            Game.mouse.drawShielded = powerup.active[(int)PowerUp.PowerUpType.Shield];
            List<IconData> iconsHit = Game.mouse.DetectCollision(icons);
            foreach (IconData icon in iconsHit)
            {
                // Without a shield, an overlap costs one life, and the other hits of the frame
                // are dropped: SetLevel has restored the icons, or the game is over.
                if (powerup.active[(int)PowerUp.PowerUpType.Shield])
                    DestroyIcon(icon);
                else
                {
                    KillPlayer();
                    break;
                }
            }
            powerup.Update(dif);
            iconsHit = bullet.DetectCollisions(icons);
            foreach (IconData icon in iconsHit)
            {
                DestroyIcon(icon);
            }
            // Clearing every icon starts the next level; SetLevel also clears bullets and
            // explosions.
            if (icons.Count == 0) SetLevel(level + 1);

            bulletLastShot += dif;
            if (Game.keys[(int)Keys.Space])
            {
                if (bulletLastShot > bulletRechargeTime)
                {
                    FireWeapon();
                    bulletLastShot = 0f;
                }
                // Space is cleared whether or not a shot fired, so each key press yields at most
                // one shot.
                Game.keys[(int)Keys.Space] = false;
            }
            bullet.Update(dif);
            explosion.Update(dif);
            // SlowMotion divides only the icons' elapsed time by 10; the player, bullets,
            // explosions and power-ups were already updated at normal speed.
            if (powerup.active[(int)PowerUp.PowerUpType.SlowMotion]) dif /= 10f;
            foreach (IconData icon in icons)
                icon.Update(dif);
        }

        public override void Activate()
        {
            Game.mouse.x = Game.mouseLocation.X;
            Game.mouse.y = Game.mouseLocation.Y;
            Cursor.Hide();
        }

        private void DestroyIcon(IconData icon)
        {
            explosion.CreateExplosion(icon.x, icon.y);
            icons.Remove(icon);
            if (!icon.isChild)
            {
                int count, n;
                // A non-child icon splits into rnd.Next(level) children, 0 to level-1, so none
                // appear on level 1; icons with isChild set do not split.
                for (count = rnd.Next(level), n = 0; n < count; n++)
                {
                    icons.Add(icon.CreateChildIcon(n + (int)Game.time));
                }
            }
            // The roll range shrinks by 2 per level and stays at 50 from level 20; a roll below
            // min(level, 4) spawns the power-up with that enum value, so level 1 gives only type 0
            // with chance 1 in 88, and from level 4 on types 0 to 3 can appear.
            int r = rnd.Next(90-(level<20?level*2:40));
            if (r < (level>4?4:level))powerup.CreatePowerUp((PowerUp.PowerUpType)r, icon.x, icon.y);
            // Each destroyed icon scores the level plus iconCount, the number of icons restored at
            // the start of the level.
            score += level + iconCount;
        }

        private void KillPlayer()
        {
            lives--;
            // The game ends once lives fall below 0, so three lives allow four deaths; otherwise
            // the same level restarts with all icons restored.
            if (lives < 0)
            {
                Game.screenCurrent = Game.screenMenu;
                Game.screenMenu.Activate();
                if (Game.screenMenu.IsNewHighscore(score))
                {
                    Game.screenMenu.AddHighscore(Game.icons.Length, score);
                }
            }
            else SetLevel(level);
        }

        private void FireWeapon()
        {
            bullet.CreateBullet(Game.mouse.x, Game.mouse.y, Game.mouse.rotation);
            if (powerup.active[(int)PowerUp.PowerUpType.SpreadShot])
            {
                // SpreadShot adds 11 bullets at 30-degree steps, making 12 evenly spaced around
                // the heading.
                for (float i = 30; i < 360; i += 30)
                {
                    bullet.CreateBullet(Game.mouse.x, Game.mouse.y, Game.mouse.rotation + i);
                }
            }
        }

        public override void Draw()
        {
            if (pause)
            {
                Game.screenMenu.Draw();
                DrawPauseBanner();
                return;
            }
            else
            {
                DrawScore();
                DrawLives();
                foreach (IconData icon in icons)
                {
                    icon.Draw();
                }
                powerup.Draw();
                if (displayLevel)
                {
                    Game.textHelper.DrawLevelString((Game.width / 2f) - Game.textHelper.widthLevel - 10, Game.height / 2f);
                    Game.textHelper.DrawNumber(level, (Game.width / 2f), (Game.height / 2f) + 7, 1.3f);
                }
                else
                {
                    bullet.Draw();
                    explosion.Draw();
                }
            }
            Game.mouse.Draw();
        }

        private void DrawPauseBanner()
        {
            Gl.glLoadIdentity();
            Gl.glTranslatef(8, 8, 0);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, pauseTexture);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0f, 0f);
            Gl.glVertex2f(0, 0);
            Gl.glTexCoord2f(1f, 0f);
            Gl.glVertex2f(256, 0);
            Gl.glTexCoord2f(1f, 1f);
            Gl.glVertex2f(256, 32);
            Gl.glTexCoord2f(0f, 1f);
            Gl.glVertex2f(0, 32);
            Gl.glEnd();
        }

        /// <summary>
        /// Draws the play objects without score, lives, level banner or player.
        /// </summary>
        public void DrawAsBackground()
        {
            powerup.Draw();
            foreach (IconData icon in icons)
            {
                icon.Draw();
            }
            bullet.Draw();
            explosion.Draw();
        }

        /// <summary>
        /// Uses the shared Game.mouse to draw one ship per life at 40-unit spacing; drawRadius is
        /// set back to true afterwards rather than to its earlier value.
        /// </summary>
        public void DrawLives()
        {
            Game.mouse.drawRadius = false;
            bool shielded = Game.mouse.drawShielded;
            Game.mouse.drawShielded = false;
            for (int i = 0; i < lives; i++)
            {
                Game.mouse.Draw(Game.width - 18 - i * 40, Game.height - 45, -Game.mouse.defaultRotation);
            }
            Game.mouse.drawRadius = true;
            Game.mouse.drawShielded = shielded;
        }

        private void DrawScore()
        {
            Game.textHelper.DrawNumber(score, 8, Game.height - 40, 1f);
        }

        /// <summary>
        /// Sizes follow the level: icons get 32.8 - 0.8 * lvl, 32 at level 1 and 24.8 at level 10,
        /// and the player 45 + 3 * lvl, 48 at level 1, which Mouse.SetSize caps at 70 from level 9.
        /// </summary>
        public void SetLevel(int lvl)
        {
            level = lvl;
            displayLevel = true;
            bullet.Reset();
            explosion.Reset();
            RestoreIcons();
            foreach (IconData icon in icons)
            {
                icon.SetSize(32.8f - lvl * 0.8f);
            }
            Game.mouse.SetSize(45f + lvl * 3f);
        }

        /// <summary>
        /// The sizing here is overwritten by SetLevel(1), which sets the same values, 32 and 48.
        /// </summary>
        public void Reset()
        {
            bullet.Reset();
            explosion.Reset();
            powerup.Reset();
            RestoreIcons();
            foreach (IconData icon in icons)
            {
                icon.SetSize(32f);
            }
            Game.mouse.SetSize(48f);
            pause = false;
            score = 0;
            lives = 3;
            SetLevel(1);
        }

        /// <summary>
        /// Rebuilds the list from Game.icons after Game.RestoreIcons and records their count for
        /// scoring.
        /// </summary>
        public void RestoreIcons()
        {
            Game.RestoreIcons();
            icons.Clear();
            icons.AddRange(Game.icons);
            iconCount = icons.Count;
        }
    }
}
