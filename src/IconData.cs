using System;

namespace ico_zonga
{
	/// <summary>
	/// One drifting icon on a screen that wraps at the edges; children are smaller copies made when
	/// an icon splits.
	/// </summary>
	public class IconData
	{
		public int defX, defY;
		public float x, y;

		private float _moveX, _moveY;
		private float _size, _offset;
		/// <summary>
		/// Lower bound for SetSize, so repeated splitting stops shrinking an icon at 20 pixels.
		/// </summary>
		private float _sizeMin = 20;
		public float radius = 256f;

		public int texture;
		public string label;
		public bool isChild;

		public IconData()
		{
			SetSize(32f);
		}

		/// <summary>
		/// Update icon
		/// </summary>
		/// <param name="dif">time since last frame</param>
		public void Update(float dif)
		{
			x += _moveX * dif;
			y += _moveY * dif;

			// keep inside
			if (x > Game.width)
				x -= Game.width;
			else if (x < 0)
				x += Game.width;

			if (y > Game.height)
				y -= Game.height;
			else if (y < 0)
				y += Game.height;
		}

		/// <summary>
		/// Draw icon
		/// </summary>
		public void Draw()
		{
			// current location
			Draw(x, y);

			// across the edge, but draw it on both side
			// x crossing
			if (Game.width - x < _size)
			{
				Draw(x - Game.width, y);
			}
			else if (x < _size)
			{
				Draw(Game.width + x, y);
			}

			// y crossing
			if (Game.height - y < _size)
			{
				Draw(x, y - Game.height);
			}
			else if (y < _size)
			{
				Draw(x, Game.height + y);
			}
		}

		/// <summary>
		/// Draw icon at custom location
		/// </summary>
		/// <param name="dx">X-location</param>
		/// <param name="dy">Y-location</param>
		public void Draw(float dx, float dy)
		{
			Tao.OpenGl.Gl.glLoadIdentity();
			Tao.OpenGl.Gl.glTranslatef(dx, dy, 0f);

			if (texture == 0)
			{
				Tao.OpenGl.Gl.glColor4f(1f, 0f, 0f, 1f);
				Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
			}
			else
			{
				Tao.OpenGl.Gl.glColor4f(1f, 1f, 1f, 1f);
				Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, texture);
			}
			
			Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
			Tao.OpenGl.Gl.glTexCoord2f(0f, 0f);
			Tao.OpenGl.Gl.glVertex2f(-_offset, -_offset);
			Tao.OpenGl.Gl.glTexCoord2f(1f, 0f);
			Tao.OpenGl.Gl.glVertex2f(_offset, -_offset);
			Tao.OpenGl.Gl.glTexCoord2f(1f, 1f);
			Tao.OpenGl.Gl.glVertex2f(_offset, _offset);
			Tao.OpenGl.Gl.glTexCoord2f(0f, 1f);
			Tao.OpenGl.Gl.glVertex2f(-_offset, _offset);
			Tao.OpenGl.Gl.glEnd();
		}

		/// <summary>
		/// Restore this icon to default values
		/// </summary>
		public void Restore(int seed)
		{
			x = defX + _offset;
			y = defY + _offset;

			//random speed that is always the same
			Random rnd = new Random(defX * defY + seed);
			_moveX = (float)rnd.NextDouble() + rnd.Next(-70, 70);
			_moveY = (float)rnd.NextDouble() + rnd.Next(-70, 70);
		}

		/// <summary>
		/// Create icon child
		/// </summary>
		public IconData CreateChildIcon(int seed)
		{
			IconData child = new IconData();

			child.defX = (int)x;
			child.defY = (int)y;
			child.texture = texture;
			child.isChild = true;

			// Each child is 9 pixels smaller: 32, 23, then clamped to 20.
			child.SetSize(_size - 9f);
			// Restore reads _offset, so SetSize must come first.
			child.Restore(seed);

			return child;
		}

		/// <summary>
		/// Set icon size
		/// </summary>
		/// <param name="size">new size</param>
		public void SetSize(float size)
		{
			if (size < _sizeMin)
				size = _sizeMin;

			_size = size;
			_offset = size / 2;
			// Half the diagonal of the square, so the collision circle covers its corners; for
			// size 32, radius is about 22.6.
			radius = (float)Math.Sqrt(2) * _offset;
		}
	}
}
