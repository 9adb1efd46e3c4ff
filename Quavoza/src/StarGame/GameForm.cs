/*
 * Shows a Game in a black, double-buffered window above a progress bar docked at the bottom.
 * SetupGame loads a game file and Step advances it, and both repaint through Invalidate. OnPaint
 * draws the game in the room above the bar and writes the points over it. Closing only hides the
 * window, so the game and the points are kept.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace StarGame
{
	/// <summary>
	/// The window of the feedback games: it paints the running Game, the points won so far and
	/// a progress bar of the trials.
	/// </summary>
	public class GameForm : System.Windows.Forms.Form
	{
		public bool ShowPoints = true;
		private Game game;
		/// <summary>
		/// Counts the successful steps of every game since the window was made; SetupGame does not
		/// reset it.
		/// </summary>
		private int points = 0;
		private ProgressBar progress = new ProgressBar();

		/// <summary>
		/// fullScreen: the window fills the screen; otherwise it is an ordinary window.
		/// </summary>
		public GameForm(bool fullScreen)
		{
			this.Text = "Game";
			this.ClientSize = new Size(480, 400);
			this.DoubleBuffered = true;
			this.BackColor = Color.Black;
			if (fullScreen)
			{
				this.FormBorderStyle = FormBorderStyle.None;
				this.WindowState = FormWindowState.Maximized;
			}
			progress.Dock = DockStyle.Bottom;
			this.Controls.Add(progress);
		}

		public void SetupGame(string directory, string name, bool randomize)
		{
			// The name is appended without a separator, so directory must end with a path
			// separator.
			game = new Game(directory + name + ".txt", randomize);
			Invalidate();
		}

		public bool Step()
		{
			bool stepped = game.Step();
			if (stepped)
				points++;
			Invalidate();
			return stepped;
		}

		public void SetTotalGames(int total)
		{
			progress.Maximum = total;
		}

		public void SetProgressBar(int value)
		{
			// Clamped so that a value past the total set by SetTotalGames does not throw.
			progress.Value = Math.Min(value, progress.Maximum);
		}

		/// <summary>
		/// Closing the window only hides it; Toggle Game shows it again.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle room = new Rectangle(0, 0, ClientSize.Width, ClientSize.Height - progress.Height);
			if (game != null)
				PaintGame(g, room);
			if (ShowPoints)
				g.DrawString("Points: " + points, Font, Brushes.Yellow, 4, 4);
		}

		private void PaintGame(Graphics g, Rectangle room)
		{
			Image picture = (Image)game.Pictures[0];
			switch (game.Type)
			{
				case "SLIDESHOW":
					if (game.Progress > 0)
						g.DrawImage((Image)game.Pictures[game.Progress - 1], room);
					break;
				case "REVEAL":
					g.DrawImage(picture, room);
					int w = room.Width / Game.Grid, h = room.Height / Game.Grid;
					for (int i = game.Progress; i < game.Order.Length; i++)
						g.FillRectangle(Brushes.Gray, game.Order[i] % Game.Grid * w, game.Order[i] / Game.Grid * h, w, h);
					break;
				case "ZAP":
					// The picture is a quarter of the room and its corner stays within three
					// quarters of it, so it never leaves the room: with X = 1 in a 480-pixel-wide
					// room it starts at 360 and ends at 480.
					Rectangle at = new Rectangle((int)(game.Place.X * room.Width * 3 / 4),
						(int)(game.Place.Y * room.Height * 3 / 4), room.Width / 4, room.Height / 4);
					g.DrawImage(picture, at);
					if (game.Progress > 0)
						g.DrawString("ZAP!", Font, Brushes.Red, at.Location);
					break;
				case "DOT_TO_DOT":
					g.DrawImage(picture, room);
					// The second picture shows through a clip that widens by a tenth at each step:
					// at Progress 3 in a 480-pixel room it is 144 pixels wide.
					g.SetClip(new Rectangle(0, 0, room.Width * game.Progress / Game.Strips, room.Height));
					g.DrawImage((Image)game.Pictures[1], room);
					g.ResetClip();
					break;
			}
		}
	}
}
