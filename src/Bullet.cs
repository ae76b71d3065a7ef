using System;
using System.Collections.Generic;

namespace ico_zonga
{
	/// <summary>
	/// All bullets on scene
	/// </summary>
	public class Bullet
	{
		/// <summary>
		/// Whether bullets wrap to the opposite edge or are removed when they leave the screen.
		/// </summary>
		public bool crossScreenEdge = true;

		private float maxBulletLifetime = 2.5f;
		/// <summary>
		/// Pixels per second; with the 2.5 second lifetime a bullet travels at most 862.5 pixels.
		/// </summary>
		private float bulletSpeed = 345;
		private float bulletOffset = 8;

		private int texture;

		/// <summary>
		/// Bullet data
		/// </summary>
		private class BulletData
		{
			public float x, y;
			public float rotation;
			public float moveX, moveY;
			public float lifetime;
		}

		private List<BulletData> bullets = new List<BulletData>();
		/// <summary>
		/// Removal is deferred to this list because a List cannot be changed while it is
		/// enumerated.
		/// </summary>
		private List<BulletData> bulletsToRemove = new List<BulletData>();

		/// <summary>
		/// Check each bullet for collision with icons
		/// </summary>
		/// <param name="icons">list of icons</param>
		/// <returns>list of hit icons</returns>
		public List<IconData> DetectCollisions(List<IconData> icons)
		{
			List<IconData> result = new List<IconData>();

			float difx = 0, dify = 0;
			float dist = 0;
			foreach (BulletData bullet in bullets)
			{
				foreach (IconData icon in icons)
				{
					// get distance to see if we hit icon
					difx = bullet.x - icon.x;
					difx *= difx;

					dify = bullet.y - icon.y;
					dify *= dify;

					// The test uses the icon's circumscribed radius, so a hit can register
					// slightly outside the drawn square's corners.
					dist = icon.radius * icon.radius;

					// we hit icon
					if (difx + dify < dist)
					{
						// One bullet can hit several overlapping icons in the same frame; the
						// bullet is then queued more than once, and the extra Remove calls simply
						// find nothing.
						result.Add(icon);
						bulletsToRemove.Add(bullet);
					}
				}
			}

			// remove invalid bullets
			if (bulletsToRemove.Count != 0)
			{
				foreach (BulletData bullet in bulletsToRemove)
				{
					bullets.Remove(bullet);
				}
				bulletsToRemove.Clear();
			}

			return result;
		}

		/// <summary>
		/// Create new bullet
		/// </summary>
		/// <param name="x">X-position</param>
		/// <param name="y">Y-position</param>
		/// <param name="rot">rotation</param>
		public void CreateBullet(float x, float y, float rot)
		{
			BulletData bullet = new BulletData();

			bullet.x = x;
			bullet.y = y;
			// The texture is drawn 90 degrees turned from the travel direction, so the sprite
			// faces the way it moves.
			bullet.rotation = rot + 90f;
			// Degrees to radians; rot 0 moves along +x, rot 90 along +y.
			bullet.moveX = bulletSpeed * (float)Math.Cos(rot * 2 * Math.PI / 360.0f);
			bullet.moveY = bulletSpeed * (float)Math.Sin(rot * 2 * Math.PI / 360.0f);

			bullets.Add(bullet);
		}

		/// <summary>
		/// Initialize bullet textures
		/// </summary>
		public void InitializeGraphics()
		{
			// texture
			System.Drawing.Bitmap bitmap = Properties.Resources.bullet1;
			texture = Game.BitmapToTexture(bitmap);
			bitmap.Dispose();
		}

		/// <summary>
		/// Deinitialize this bullet screen
		/// </summary>
		public void Deinitialize()
		{
			Tao.OpenGl.Gl.glDeleteTextures(1, new int[] { texture });
		}

		/// <summary>
		/// update all bullets
		/// </summary>
		/// <param name="dif"></param>
		public void Update(float dif)
		{
			foreach (BulletData bullet in bullets)
			{
				bullet.lifetime += dif;
				if (bullet.lifetime > maxBulletLifetime)
				{
					bulletsToRemove.Add(bullet);
					continue;
				}

				bullet.x += bullet.moveX * dif;
				bullet.y += bullet.moveY * dif;

				if (crossScreenEdge)
				{
					// Wrapping subtracts a single width, which suffices because one frame moves a
					// bullet far less than the screen size.
					if (bullet.x > Game.width)
						bullet.x -= Game.width;
					else if (bullet.x < 0)
						bullet.x += Game.width;

					if (bullet.y > Game.height)
						bullet.y -= Game.height;
					else if (bullet.y < 0)
						bullet.y += Game.height;
				}
				else
				{
					// remove bullets outside the screen area
					if (bullet.x > Game.width ||
						bullet.x < 0 ||
						bullet.y > Game.height ||
						bullet.y < 0)
					{
						bulletsToRemove.Add(bullet);
						continue;
					}
				}
			}

			// remove invalid bullets
			if (bulletsToRemove.Count != 0)
			{
				foreach (BulletData bullet in bulletsToRemove)
				{
					bullets.Remove(bullet);
				}
				bulletsToRemove.Clear();
			}
		}

		/// <summary>
		/// Draw bullets
		/// </summary>
		public void Draw()
		{
			Tao.OpenGl.Gl.glColor4f(1f, 1f, 1f, 1f);
			foreach (BulletData bullet in bullets)
			{
				Tao.OpenGl.Gl.glLoadIdentity();
				Tao.OpenGl.Gl.glTranslatef(bullet.x, bullet.y, 0f);
				Tao.OpenGl.Gl.glRotatef(bullet.rotation, 0f, 0f, 1f);
				Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, texture);
				Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
				Tao.OpenGl.Gl.glTexCoord2f(0f, 0f);
				Tao.OpenGl.Gl.glVertex2f(-bulletOffset, -bulletOffset);
				Tao.OpenGl.Gl.glTexCoord2f(1f, 0f);
				Tao.OpenGl.Gl.glVertex2f(bulletOffset, -bulletOffset);
				Tao.OpenGl.Gl.glTexCoord2f(1f, 1f);
				Tao.OpenGl.Gl.glVertex2f(bulletOffset, bulletOffset);
				Tao.OpenGl.Gl.glTexCoord2f(0f, 1f);
				Tao.OpenGl.Gl.glVertex2f(-bulletOffset, bulletOffset);
				Tao.OpenGl.Gl.glEnd();
			}
		}

		/// <summary>
		/// Remove all bullets
		/// </summary>
		public void Reset()
		{
			bullets.Clear();
			bulletsToRemove.Clear();
		}
	}
}
