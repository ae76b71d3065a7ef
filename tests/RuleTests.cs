/*
 * Tests single game objects, namely bullets, icons, the ship, explosions, menu buttons, power-ups
 * and the highscore table, by building each directly and stepping it with Update and a chosen
 * time. Most run inside GameThread.Run because the objects read static Game state such as width,
 * keys and mouse. Count reads a private collection by field name, and JobTests uses it too. IconAt
 * and Hits build a bare icon at a point and ask one bullet which icons it hits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ico_zonga;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules and branches that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// How many items a private list of the game holds.
        /// </summary>
        public static int Count(object owner, string list)
        {
            // The field is looked up as a non-public instance field by exact name and cast to
            // ICollection, so any list type gives its Count; a wrong name makes GetField return
            // null, and the call then throws.
            return ((ICollection)owner.GetType().GetField(list, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner)).Count;
        }

        static IconData IconAt(float x, float y)
        {
            IconData icon = new IconData();
            icon.x = x;
            icon.y = y;
            return icon;
        }

        static List<IconData> Hits(Bullet bullet, float x, float y)
        {
            return bullet.DetectCollisions(new List<IconData> { IconAt(x, y) });
        }

        [Fact]
        public void BulletsWrapOrLeaveAtTheEdgeAndExpire()
        {
            GameThread.Run(() =>
            {
                Bullet bullet = new Bullet();
                // A bullet moves 345 px per second (see below), so 0.1 s takes it 34.5 px, to
                // width + 29.5; with wrapping it reappears at 29.5 and hits the icon there.
                bullet.CreateBullet(Game.width - 5f, 100f, 0f);
                bullet.Update(0.1f);
                Assert.Single(Hits(bullet, 29.5f, 100f));

                // With crossScreenEdge off, the same shot hits neither 29.5 nor width + 29.5, so
                // it has left the screen.
                bullet.crossScreenEdge = false;
                bullet.CreateBullet(Game.width - 5f, 100f, 0f);
                bullet.Update(0.1f);
                Assert.Empty(Hits(bullet, 29.5f, 100f));
                Assert.Empty(Hits(bullet, Game.width + 29.5f, 100f));

                // After one second at rotation 0 the bullet hits 345 px along, which fixes the
                // speed used above.
                bullet.CreateBullet(100f, 300f, 0f);
                bullet.Update(1f);
                Assert.Single(Hits(bullet, 100f + 345f, 300f));
                bullet.CreateBullet(100f, 300f, 0f);
                bullet.Update(1.2f);
                bullet.Update(1.2f);
                bullet.Update(0.2f);
                // The three steps total 2.6 s; the icon sits where the bullet would now be, yet
                // nothing is hit, so the bullet has expired.
                Assert.Empty(Hits(bullet, 100f + 2.6f * 345f, 300f));
            });
        }

        [Fact]
        public void IconChildrenAreSmallerCopiesDownToTheSizeFloor()
        {
            IconData parent = IconAt(100f, 200f);
            parent.texture = 7;
            // The child copies the texture and isChild is set, and its defX, defY are taken from
            // the parent's x, y.
            IconData child = parent.CreateChildIcon(3);
            Assert.True(child.isChild);
            Assert.Equal(7, child.texture);
            Assert.Equal(100, child.defX);
            Assert.Equal(200, child.defY);
            // With argument 3 the radius is sqrt(2) * 23 / 2, about 16.26; with argument 4 it is
            // sqrt(2) * 20 / 2, about 14.14.
            Assert.Equal(Math.Sqrt(2) * 23 / 2, child.radius, 3);
            Assert.Equal(Math.Sqrt(2) * 20 / 2, child.CreateChildIcon(4).radius, 3);
        }

        [Fact]
        public void TheShipTurnsThrustsUpToItsSpeedCapAndCollidesAsACircle()
        {
            GameThread.Run(() =>
            {
                Mouse ship = new Mouse();
                ship.x = 100f;
                ship.y = 100f;
                ship.rotation = 0f;
                Game.keys[(int)Keys.Up] = true;
                // Ten 0.1 s frames with Up held come first; the eleventh moves the ship 10.2 px,
                // or 102 px per second, taken as the capped speed.
                for (int i = 0; i < 10; i++) ship.Update(0.1f);
                float x = ship.x;
                ship.Update(0.1f);
                Game.keys[(int)Keys.Up] = false;
                Assert.Equal(10.2f, ship.x - x, 2);

                // One frame with Right held turns the rotation positive; after release, the
                // rotation holds still between two later frames.
                Game.keys[(int)Keys.Right] = true;
                ship.Update(0.1f);
                Game.keys[(int)Keys.Right] = false;
                Assert.True(ship.rotation > 0f);
                ship.Update(0.1f);
                float rotation = ship.rotation;
                ship.Update(0.1f);
                Assert.Equal(rotation, ship.rotation);

                // Collision compares the distance with the sum of the two radii: an icon 1 px
                // inside that reach is hit, and one 1 px outside is not.
                float reach = ship.radius + new IconData().radius;
                Assert.Single(ship.DetectCollision(new List<IconData> { IconAt(ship.x + reach - 1f, ship.y) }));
                Assert.Empty(ship.DetectCollision(new List<IconData> { IconAt(ship.x + reach + 1f, ship.y) }));
            });
        }

        [Fact]
        public void ExplosionsExpireAfterTheirLifetime()
        {
            GameThread.Run(() =>
            {
                Explosion explosion = Game.screenGame.explosion;
                // The explosion is still in the list after 1 s and gone after 1.6 s in all.
                explosion.CreateExplosion(50f, 50f);
                explosion.Update(1f);
                Assert.Equal(1, Count(explosion, "explosions"));
                explosion.Update(0.6f);
                Assert.Equal(0, Count(explosion, "explosions"));
            });
        }

        [Fact]
        public void MenuButtonsGrowUnderThePointerShrinkAwayAndActivateOnClickOrEnter()
        {
            GameThread.Run(() =>
            {
                MenuScreen.MenuButton button = new MenuScreen.MenuButton();
                button.x = 300f;
                button.y = 300f;
                // In mouse mode with the pointer on the button's centre, 0.1 s grows the radius to
                // 90 and one more second reaches radiusMax.
                MenuProbe.MouseMode = true;
                Game.mouseLocation = new Point(300, 300);
                button.Update(0.1f);
                Assert.Equal(90f, button.radius, 3);
                button.Update(1f);
                Assert.Equal(MenuScreen.MenuButton.radiusMax, button.radius);
                // A mouse press activates the button and clears Game.mouseDown, so the same press
                // is not used twice.
                Game.mouseDown = true;
                button.Update(0.01f);
                Assert.True(button.activated);
                Assert.False(Game.mouseDown);

                // With the pointer away, 0.1 s shrinks the radius back to 90, activated turns
                // false, and one more second reaches radiusMin.
                Game.mouseLocation = new Point(0, 0);
                button.Update(0.1f);
                Assert.Equal(90f, button.radius, 3);
                Assert.False(button.activated);
                button.Update(1f);
                Assert.Equal(MenuScreen.MenuButton.radiusMin, button.radius);

                // In keyboard mode a selected button takes Enter, clears it from Game.keys and
                // grows above radiusMin.
                MenuProbe.MouseMode = false;
                button.selected = true;
                Game.keys[(int)Keys.Enter] = true;
                button.Update(0.01f);
                Assert.True(button.activated);
                Assert.False(Game.keys[(int)Keys.Enter]);
                Assert.True(button.radius > MenuScreen.MenuButton.radiusMin);
                MenuProbe.MouseMode = true;
            });
        }

        [Fact]
        public void PowerUpsAreTakenByTheShipRunOutAndReset()
        {
            GameThread.Run(() =>
            {
                PowerUp powerup = new PowerUp();
                Game.mouse.x = 300f;
                Game.mouse.y = 300f;
                // The ship is at (300, 300); the shield 10 px away is taken on the first frame,
                // and the extra life far away is not.
                powerup.CreatePowerUp(PowerUp.PowerUpType.Shield, 310f, 300f);
                powerup.CreatePowerUp(PowerUp.PowerUpType.ExtraLife, 800f, 700f);
                powerup.Update(0.1f);
                Assert.Equal(new[] { false, true, false, false }, powerup.active);

                // The shield is still active at 9.1 s in all and gone by 10.2 s.
                powerup.Update(9f);
                Assert.True(powerup.active[1]);
                powerup.Update(1.1f);
                Assert.False(powerup.active[1]);

                // The untaken pickup is past its lifetime and gone.
                Game.mouse.x = 800f;
                Game.mouse.y = 700f;
                powerup.Update(0.1f);
                // Slot 3 is the one checked for the extra life, and it stays false.
                Assert.False(powerup.active[3]);

                powerup.CreatePowerUp(PowerUp.PowerUpType.SpreadShot, 800f, 700f);
                powerup.Update(0.1f);
                Assert.True(powerup.active[2]);
                powerup.CreatePowerUp(PowerUp.PowerUpType.SlowMotion, 100f, 100f);
                // Reset clears the active slots and the pending slow motion pickup, so moving the
                // ship onto its spot takes nothing.
                powerup.Reset();
                Game.mouse.x = 100f;
                Game.mouse.y = 100f;
                powerup.Update(0.1f);
                Assert.Equal(new[] { false, false, false, false }, powerup.active);
            });
        }

        [Fact]
        public void ADamagedHighscoreFileLoadsAsAnEmptyTable()
        {
            GameThread.Run(() =>
            {
                // Truncated XML must not make Initialize throw; the table loads empty, so even 0
                // counts as a new highscore.
                File.WriteAllText(GameThread.HighscoreFile, "<ArrayOfHighscoreEntry><HighscoreEntry>");
                MenuScreen.HighscoreScreen table = new MenuScreen.HighscoreScreen();
                table.Initialize(0, 0);
                // The file is deleted straight after loading, so other tests start without it.
                File.Delete(GameThread.HighscoreFile);
                Assert.True(table.IsNewHighscore(0));
            });
        }
    }
}
