// Stand-in for Managed DirectX's DirectDraw (a renderer that cannot run here), with only the
// members GGraph uses. An off-screen surface is a Bitmap that the draw calls paint; drawing on
// the primary surface copies the source into the clipper's window.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectDraw
{
	public enum CooperativeLevelFlags { Normal }
	public enum DrawFlags { Wait }

	public class SurfaceLostException : Exception { }

	public class Device
	{
		public void SetCooperativeLevel(Control window, CooperativeLevelFlags flags) { }
	}

	public class SurfaceCaps
	{
		public bool PrimarySurface;
		public bool OffScreenPlain;
	}

	public class SurfaceDescription
	{
		public SurfaceCaps SurfaceCaps = new SurfaceCaps();
		public int Width;
		public int Height;
	}

	public class Clipper
	{
		private Control window;
		private Bitmap shown;
		private Rectangle shownAt;

		public Clipper(Device device) { }

		public Control Window
		{
			get { return window; }
			set
			{
				window = value;
				// What was drawn on the screen stays there when the window paints itself again.
				window.Paint += delegate(object sender, PaintEventArgs e) { Show(e.Graphics); };
			}
		}

		internal void Draw(Rectangle screen, Bitmap source)
		{
			if (shown != null)
				shown.Dispose();
			shown = (Bitmap)source.Clone();
			shownAt = window.RectangleToClient(screen);
			using (Graphics g = window.CreateGraphics())
				Show(g);
		}

		private void Show(Graphics g)
		{
			if (shown != null)
				g.DrawImage(shown, shownAt);
		}
	}

	public class Surface : IDisposable
	{
		private Bitmap bitmap;
		private Font font = SystemFonts.DefaultFont;
		public Clipper Clipper;
		public Color ForeColor = Color.Black;

		public Surface(SurfaceDescription description, Device device)
		{
			if (description.SurfaceCaps.OffScreenPlain)
				bitmap = new Bitmap(Math.Max(description.Width, 1), Math.Max(description.Height, 1));
		}

		public IntPtr FontHandle
		{
			set
			{
				try { font = Font.FromHfont(value); }
				catch (Exception) { font = SystemFonts.DefaultFont; }
			}
		}

		public void ColorFill(Color color)
		{
			using (Graphics g = Graphics.FromImage(bitmap))
				g.Clear(color);
		}

		public void DrawText(int x, int y, string text, bool inverted)
		{
			if (x < 0 || y < 0 || x >= bitmap.Width || y >= bitmap.Height)
				return;
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Brush b = new SolidBrush(ForeColor))
				g.DrawString(text, font, b, x, y);
		}

		public void DrawLine(int x1, int y1, int x2, int y2)
		{
			// Liang-Barsky clipping to the surface: what lies off it is dropped, never thrown.
			double t0 = 0, t1 = 1, dx = (double)x2 - x1, dy = (double)y2 - y1;
			double[] p = { -dx, dx, -dy, dy };
			double[] q = { x1, bitmap.Width - 1 - (double)x1, y1, bitmap.Height - 1 - (double)y1 };
			for (int i = 0; i < 4; i++)
			{
				if (p[i] == 0) { if (q[i] < 0) return; continue; }
				double t = q[i] / p[i];
				if (p[i] < 0) t0 = Math.Max(t0, t); else t1 = Math.Min(t1, t);
			}
			if (t0 > t1)
				return;
			using (Graphics g = Graphics.FromImage(bitmap))
			using (Pen pen = new Pen(ForeColor))
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				g.DrawLine(pen, (float)(x1 + t0 * dx), (float)(y1 + t0 * dy),
					(float)(x1 + t1 * dx), (float)(y1 + t1 * dy));
			}
		}

		public void Draw(Rectangle destination, Surface source, DrawFlags flags)
		{
			if (Clipper != null && Clipper.Window != null)
				Clipper.Draw(destination, source.bitmap);
		}

		public void Dispose()
		{
			if (bitmap != null)
				bitmap.Dispose();
		}
	}
}
