using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectDraw;
// Be sure to add a reference to System.Drawing.dll

namespace GenericGraph
{
	/// <summary>
	/// Plots GLine series onto a panel through an offscreen DirectDraw surface that is then copied
	/// to the primary surface. Call SetPanel, SetSize and AddLine before Draw.
	/// </summary>
	public class GGraph
	{
		private Device draw=null;
		private SurfaceDescription description;
		private SurfaceDescription description2;
		private Surface primary=null;
		private Surface offscreen=null;
		private Clipper clip=null;
		private Panel panel;
		private Rectangle destination=new Rectangle();
		private Size size;	
		private Font font=null;
		private Font font2=null;
		private Font fontRot=null;
		// The GDI font last made by ToHfont
		private IntPtr hfont=IntPtr.Zero;
		public Color BackgroundColor;
		public Color ForeColor;
		public ArrayList listLines;
		public enum Modes {XY,X};
		public Modes Mode;
		private bool negative=false;
		public string xlabel=String.Empty;
		public string ylabel=String.Empty;
		public string title=String.Empty;
		// Is this an fft plot
		public bool bFFT=false;
		// Constructor
		public GGraph()
		{
			panel=null;
			BackgroundColor = Color.Black;
			ForeColor = Color.Red;
			listLines = new ArrayList();
			Mode = Modes.X;
		}
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);
		// On Windows Font.ToHfont makes a new GDI font each time, so the one it replaces is
		// deleted here.  Mono gives the font's own handle, which the font frees
		private IntPtr ToHfont(Font f)
		{
			if (hfont!=IntPtr.Zero && Environment.OSVersion.Platform==PlatformID.Win32NT)
				DeleteObject(hfont);
			hfont = f.ToHfont();
			return hfont;
		}
		// Sets a panel to draw that panel. panelDraw is the panel
		// to draw
		public void SetPanel(Panel panelDraw)
		{
			panel=panelDraw;
			draw = new Device();
			draw.SetCooperativeLevel(panel, 
				CooperativeLevelFlags.Normal);
			SetDescriptions();
			CreateSurfaces();

		}
		// Sets the size of the window to draw in panelDraw.  Anything greater
		// will be cut off.  Starts in point 0,0 and goes to the size given
		public void SetSize(Size s)
		{
			size = s;
		}
		// Sets descriptions for the surface
		private void SetDescriptions()
		{
			description = new SurfaceDescription();
			description.SurfaceCaps.PrimarySurface = true;
			description2 = new SurfaceDescription();
			description2.SurfaceCaps.OffScreenPlain = true;
			// The buffer takes the panel size at SetPanel time. Drawing uses the current panel
			// size, so call SetPanel again after a resize.
			description2.Height = panel.Height;
			description2.Width = panel.Width;
		}
		private void CreateSurfaces()
		{
			try
			{
				// Do this or else GDI draws won't show
				if (primary!=null)primary.Dispose();				
				// Primary Surface
				primary = new Surface(description, draw);
				// Clipping window - draw to primary.
				clip = new Clipper(draw);
				clip.Window = panel;
				primary.Clipper = clip;
				offscreen = new Surface(description2, draw);
			}
			catch(Exception)
			{
			}
		}
		// Call this first, then Draw
		// Draws the graph to the offscreen surface
		public void DisplayOffscreen(Point l)
		{
			// Copies the existing offscreen buffer to the panel without redrawing it. Draw must
			// have filled the buffer first.
			destination = new Rectangle(l,size);
			try
			{
				if (primary==null)return;
				else if (offscreen != null)
					primary.Draw(destination,offscreen,
						DrawFlags.Wait);
			}
			catch(Exception)
			{
				CreateSurfaces();
			}
		}
		// Draw the screen
		// This is the draw method to use to draw the screen
		public void Draw(Point l)
		{
			// Cleared on every draw because FindMaxY sets it again once any counted point is below
			// zero. This decides whether the zero line sits at the bottom or in the middle.
			negative=false;
			try
			{
				// If we don't have a primary surface, return
				if (null==primary)return;
				// Uses the size from SetSize. Without that call the rectangle is empty.
				destination = new Rectangle(l,size);
				if (font!=null)font.Dispose();
				if (font2!=null)font2.Dispose();
				if (fontRot!=null)fontRot.Dispose();
				// Create a new font
				font=new Font("Arial",panel.Height/32, FontStyle.Bold);
				font2=new Font("Arial",panel.Height/20, FontStyle.Bold);
				if (description!=null)
				{
					offscreen.FontHandle = ToHfont(font);
					offscreen.ColorFill(BackgroundColor);
					offscreen.FontHandle = ToHfont(font);
					offscreen.ForeColor = ForeColor;
					// Draw the title and xlabel
					offscreen.DrawText(panel.Width/2-10,10,
						title, false);
					offscreen.DrawText(panel.Width/2-10,panel.Height-15,
						xlabel, false);
					// Draw two lines, the axises
					offscreen.DrawLine(20,10,20,panel.Height-20);
					offscreen.DrawLine(20,panel.Height-20,
						panel.Width-12,panel.Height-20);
					// Only draw if there are lines
					if (listLines.Count>0)
					{
						// Draw to the surface depending on the mode we are in
						if (Mode == Modes.X)
							DrawXGraph();
						else
							DrawXYGraph();
					}
				}
				// Draw the offscreen surface to the primary, cleanly causing no flicker
				primary.Draw(destination,offscreen,
					DrawFlags.Wait);
			}
			catch(SurfaceLostException)
			{
				// Only lost surfaces are rebuilt here. Any other exception reaches the caller.
				CreateSurfaces();
			}
		}

		// Draws a graph where x is the mode and there are several
		// y-values for each
		private void DrawXGraph()
		{
			offscreen.FontHandle = ToHfont(font);
			int maxx = FindMaxX();
			double heightpp=0;
			// Scale the number of pixels to mulitply y-val by, in order to
			// fit points in screen
			double distpp = (panel.Width-32)/(double)maxx;
			double lastx=0;
			double maxy = FindMaxY();
			// With negative values the range is split in two so zero sits mid-panel. For example,
			// a height of 440 and maxy of 50 give 400/100 = 4 pixels per unit, against 8 when all
			// values are positive.  When every value is zero the height stays 0 and the line is flat.
			if (maxy==0)
				heightpp=0;
			else if (!negative)
				heightpp = (panel.Height-40)/maxy;
			else
				heightpp = (panel.Height-40)/(2*maxy);
			if (!negative)
			{
				// Draw the number on the left
				offscreen.DrawText(1,(int)(panel.Height-20-heightpp*maxy),
					maxy.ToString("#####.0"),false);
				// Draw a tick
				offscreen.DrawLine(12,(int)(panel.Height-20-heightpp*maxy),
					20,(int)(panel.Height-20-heightpp*maxy));
				offscreen.DrawText(1,panel.Height-20,"0",false);
				offscreen.DrawLine(12,panel.Height-20,20,panel.Height-20);
			}
			else
			{
				// Draw the number on the left
				offscreen.DrawText(1,(int)((panel.Height-20)/2-heightpp*maxy),
					maxy.ToString("#####.0"),false);
				// Draw a tick
				offscreen.DrawLine(12,(int)((panel.Height-20)/2-heightpp*maxy),
					20,(int)((panel.Height-20)/2-heightpp*maxy));
				offscreen.DrawText(1,panel.Height-20,"-"+maxy.ToString("####.0"),false);
				// Draw a tick
				offscreen.DrawLine(12,(int)(((panel.Height-20)/2)-heightpp*-1*maxy),
					20,(int)(((panel.Height-20)/2)-heightpp*-1*maxy));
				offscreen.DrawText(1,(panel.Height-20)/2,"0",false);
				offscreen.DrawLine(12,(panel.Height-20)/2,
					20,(panel.Height-20)/2);
			}
			// Starting points
			double prevX=20;
			double prevY=0;
			// Starting point for the ticks
			int nextb=1000;
			double pow2=1;
			int count=0;
			bool bDrawn=false;
			// Go through each point in each GLine
			// Each GLine has a list of points and a color
			foreach (GLine gline in listLines)
			{
				// Resetting to 0 makes the check before DrawLine skip the first point of each
				// line, so a line is never joined to the end of the previous one.
				prevX=0;
				prevY=0;
				nextb=1000;
				// Starting point at the bottom left
				lastx=0;
				// Set the foreground color for this set of points
				offscreen.ForeColor = gline.ForeColor;
				foreach (double point in gline.listPts)
				{
					// Not reset per line, so tick and label positions continue counting across all
					// lines.
					count++;
					// Do the points calculation here
					double y=0;

					double x = lastx+20;
					// Scale the y points by multiplying by the height per point
					double value = point;
					// Values smaller than 0.2 in magnitude are drawn flat on the zero line.
					if (Math.Abs(value)<.2)
						value=0;
					if (!negative)
						y = panel.Height-20-heightpp*value;
					else
						y = (panel.Height-20)/2-heightpp*value;					
					// Draw the line if the points aren't the same as the last time
					// Used in cases like when there are multiple lines and I switch colors,
					// and need the points to stop and start again, can cause noise

					// Draw the line; if prevX is not positive, no point
					if ((int)prevX!=(int)x || (int)prevY!=(int)y)
					{
						if (prevX>0)
							offscreen.DrawLine((int)prevX, (int)prevY, (int)x, (int)y);
					}
					// Count is the number on the axis
					int drawcount=count;
					if (bFFT)
					{
						drawcount = (int)(drawcount/(double)pow2*1000);
						drawcount=0;
					}
					// Draw a tick once the count passes that point
					if (drawcount*8>5000 && !bDrawn)
					{
						// The grid line is drawn only when more than one line is plotted.
						if (listLines.Count>1)
							offscreen.DrawLine((int)(x),panel.Height-18,
								(int)(x),0);
						bDrawn=true;
					}
					// Draw the count value when it reaches the next mark
					if (drawcount>=nextb)
					{
						offscreen.DrawLine((int)prevX,(int)prevY,(int)x,
							(int)prevY+20);
						if (!bFFT)
							offscreen.DrawText((int)lastx,panel.Height-15,drawcount.ToString(),false);
						else
						{
							offscreen.DrawText((int)lastx,panel.Height-15,drawcount.ToString(),false);
						}
						// Labels appear at counts 1000, 2000, 4000 and so on, doubling each time.
						nextb*=2;
					}
					// Next, set new starting points
					prevX=x;
					lastx = lastx+distpp;
					prevY=y;
				}
			}
		}
		// Draws a graph where an x and y coordinate is given for each point on
		// the graph.  Some modifications are necessary for text placement
		private void DrawXYGraph()
		{
			// Each GLine holds x and y in turn.  Both are scaled as DrawXGraph scales y:
			// from the axis, or from the middle when a value is negative
			double maxx=0, maxy=0;
			bool negx=false, negy=false;
			foreach (GLine gline in listLines)
			{
				for (int i=0;i+1<gline.listPts.Count;i+=2)
				{
					double x=(double)gline.listPts[i], y=(double)gline.listPts[i+1];
					maxx = Math.Max(maxx,Math.Abs(x));
					maxy = Math.Max(maxy,Math.Abs(y));
					if (x<0) negx=true;
					if (y<0) negy=true;
				}
			}
			double widthpp = maxx==0 ? 0 : (panel.Width-32)/(negx ? 2*maxx : maxx);
			double heightpp = maxy==0 ? 0 : (panel.Height-40)/(negy ? 2*maxy : maxy);
			double x0 = negx ? 20+(panel.Width-32)/2 : 20;
			double y0 = negy ? (panel.Height-20)/2 : panel.Height-20;
			// Draw the largest y on the left and the largest x under the axis
			offscreen.DrawText(1,(int)(y0-heightpp*maxy),maxy.ToString("#####.0"),false);
			offscreen.DrawText((int)(x0+widthpp*maxx)-20,panel.Height-15,maxx.ToString("#####.0"),false);
			foreach (GLine gline in listLines)
			{
				offscreen.ForeColor = gline.ForeColor;
				for (int i=2;i+1<gline.listPts.Count;i+=2)
				{
					offscreen.DrawLine((int)(x0+widthpp*(double)gline.listPts[i-2]),
						(int)(y0-heightpp*(double)gline.listPts[i-1]),
						(int)(x0+widthpp*(double)gline.listPts[i]),
						(int)(y0-heightpp*(double)gline.listPts[i+1]));
				}
			}
		}
		// Find the greatest value
		private double FindMaxY()
		{
			double max=0;
			int count=0;
			foreach (GLine gline in listLines)
			{
				foreach (double value in gline.listPts)
				{
					// The count runs across all lines, so only the first 200 points in total are
					// scanned, not 200 per line. Later points can go beyond the chosen scale.
					count++;
					// Only 200 points for now
					if (count<=200)
					{
						if (Math.Abs(value)>max)
							max = Math.Abs(value);
						if (value < 0)
							negative=true;
					}
				}
			}
			return max;
		}
		// Finds the most points held in all the listLines
		private int FindMaxX()
		{
			int i=0;
			foreach (GLine gline in listLines)
			{
				if (gline.listPts.Count>i)
					i=gline.listPts.Count;
			}
			return i;
		}

		// Add a point to this line
		public void AddPoint(int line, double x)
		{
			((GLine)listLines[line]).listPts.Add(x);
		}
		// Add a point to line 0.
		public void AddPoint(double x)
		{
			// Does nothing when no line exists. The indexed overload throws for a line index that
			// does not exist.
			if (listLines.Count>0)((GLine)listLines[0]).listPts.Add(x);
		}
		// Add a line to the list of lines and set the forecolor of that line
		public void AddLine(Color c)
		{
			GLine gl = new GLine();
			gl.ForeColor=c;
			listLines.Add(gl);
		}
		// Clears the data
		public void ClearPtList()
		{
			foreach (GLine gl in listLines)
			{
				gl.listPts.Clear();
			}
			// Removes the lines themselves as well, so AddLine must be called again before adding
			// points.
			listLines.Clear();
		}
	}
	public class GLine
	{
		public ArrayList listPts;
		public Color ForeColor;
		// Constructor
		public GLine()
		{
			listPts = new ArrayList();
			ForeColor = Color.White;
		}

	}
}
