/*
 * Checks GGraph's plotting by drawing lines on a shown panel and then looking for a line's colour
 * at expected pixels of the off-screen surface that GGraph kept. Each plot builds a form with a W
 * x H panel, gives GGraph the panel and its size, adds one line per colour with the same points,
 * draws, and copies the surface.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GenericGraph;
using Xunit;

namespace Quavoza.Tests
{
	public class GraphTests
	{
		const int W = 400, H = 200;

		static Bitmap Plot(GGraph.Modes mode, Color color, params double[] points)
		{
			return Plot(mode, new[] { color }, points);
		}

		/// <summary>Draws a line of the points in each colour on a shown panel and returns GGraph's off-screen surface.</summary>
		static Bitmap Plot(GGraph.Modes mode, Color[] colors, double[] points)
		{
			using (Form form = new Form())
			{
				Panel panel = new Panel();
				panel.Size = new Size(W, H);
				form.Controls.Add(panel);
				form.Show();
				GGraph g = new GGraph();
				g.SetPanel(panel);
				g.SetSize(panel.Size);
				g.Mode = mode;
				g.ClearPtList();
				for (int l = 0; l < colors.Length; l++)
				{
					g.AddLine(colors[l]);
					foreach (double p in points)
						g.AddPoint(l, p);
				}
				g.Draw(form.PointToScreen(panel.Location));
				g.DisplayOffscreen(form.PointToScreen(panel.Location));
				// The copy lets the returned bitmap be used apart from GGraph's own surface.
				return (Bitmap)Ui.Get<Bitmap>(Ui.Get<object>(g, "offscreen"), "bitmap").Clone();
			}
		}

		/// <summary>
		/// Looks through a 9 by 5 pixel box around (x, y) for an exact ARGB match, so a one-pixel
		/// line a little off still counts; GetPixel throws unless x is at least 4 and y at least 2
		/// inside the bitmap.
		/// </summary>
		static bool Near(Bitmap b, int x, int y, Color c)
		{
			for (int dx = -4; dx <= 4; dx++)
				for (int dy = -2; dy <= 2; dy++)
					if (b.GetPixel(x + dx, y + dy).ToArgb() == c.ToArgb())
						return true;
			return false;
		}

		[Fact]
		public void XModeDrawsTheLineAroundAZeroInTheMiddle()
		{
			double[] wave = new double[100];
			for (int i = 0; i < wave.Length; i++)
				wave[i] = i % 2 == 0 ? 5 : -5;
			Bitmap b = Plot(GGraph.Modes.X, Color.Blue, wave);
			// 5 reaches 10 pixels from the top; -5 as far below the middle, (H - 20) / 2.
			Assert.True(Near(b, 20 + (W - 32) / 2, 10, Color.Blue));
			Assert.True(Near(b, 20 + (W - 32) / 2, H - 30, Color.Blue));
		}

		[Fact]
		public void ZerosDrawAFlatLineAndTwoLinesOneGridLine()
		{
			Assert.True(Near(Plot(GGraph.Modes.X, Color.Blue, new double[50]), W / 2, H - 20, Color.Blue));
			Assert.True(Near(Plot(GGraph.Modes.XY, Color.Blue, 0, 0, 10, 0), W / 2, H - 20, Color.Blue));
			// 800 points in all: one grid line past the 625th, and no more.
			Bitmap b = Plot(GGraph.Modes.X, new[] { Color.Blue, Color.Green }, new double[400]);
			// Counts exact green pixels along row 100 in columns 21 to 380.
			Assert.Equal(1, Enumerable.Range(21, W - 40).Count(x => b.GetPixel(x, H / 2).ToArgb() == Color.Green.ToArgb()));
		}

		[Fact]
		public void XYModeDrawsTheShape()
		{
			// A diamond through (-10, 0), (0, 10), (10, 0) and (0, -10): zero in the middle both ways.
			Bitmap b = Plot(GGraph.Modes.XY, Color.Red, -10, 0, 0, 10, 10, 0, 0, -10, -10, 0);
			int x0 = 20 + (W - 32) / 2, y0 = (H - 20) / 2;
			Assert.True(Near(b, x0, 10, Color.Red));
			Assert.True(Near(b, 20, y0, Color.Red));
			Assert.True(Near(b, W - 12, y0, Color.Red));
			Assert.True(Near(b, (20 + x0) / 2, (10 + y0) / 2, Color.Red));
			// The diamond's centre must stay empty, so only the outline is drawn.
			Assert.False(Near(b, x0, y0, Color.Red));
		}
	}
}
