/*
 * Runs the calibration dialog. Play opens the sound card if it is closed, makes a tone at
 * main.MaxLevel and plays it. PlayMemoryStream keeps pumping window events until the tone ends or
 * Stop sets the card's stop flag, so Stop, Cancel and OK can still be clicked while the tone
 * plays. OK parses the typed level into CalDb after stopping the card. Set CalDb before calling
 * Init so that Init shows it, and set main before Play is clicked.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Quavoza.ARSCLib;

namespace Quavoza.Production
{
	/// <summary>
	/// The calibration dialog.  It plays a full-scale 1 kHz tone; the level that the sound-level
	/// meter reads is typed in and becomes CalDb, the level in dB of a full-scale signal.
	/// </summary>
	public class Calibrate : System.Windows.Forms.Form
	{
		public double CalDb;
		public MainMenu main;
		private SoundCard sc;
		private System.Windows.Forms.TextBox txtLevel;
		private System.Windows.Forms.Button btnPlay;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public Calibrate(SoundCard sc)
		{
			this.sc = sc;
			this.Text = "Calibration";
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ClientSize = new Size(300, 120);

			Label label = new Label();
			label.Text = "Level read on the meter (dB):";
			label.Location = new Point(8, 51);
			label.Size = new Size(170, 20);
			txtLevel = new TextBox();
			txtLevel.Location = new Point(184, 48);
			txtLevel.Size = new Size(100, 20);
			btnPlay = AddButton("Play", 8, 8, new EventHandler(btnPlay_Click));
			btnStop = AddButton("Stop", 96, 8, new EventHandler(btnStop_Click));
			btnOK = AddButton("OK", 128, 84, new EventHandler(btnOK_Click));
			// Cancel uses the Stop handler, so a playing tone ends before the dialog closes with
			// DialogResult.Cancel.
			btnCancel = AddButton("Cancel", 212, 84, new EventHandler(btnStop_Click));
			btnCancel.DialogResult = DialogResult.Cancel;
			this.CancelButton = btnCancel;
			this.Controls.Add(label);
			this.Controls.Add(txtLevel);
		}

		private Button AddButton(string text, int x, int y, EventHandler click)
		{
			Button b = new Button();
			b.Text = text;
			b.Location = new Point(x, y);
			b.Size = new Size(76, 26);
			b.Click += click;
			this.Controls.Add(b);
			return b;
		}

		public void Init()
		{
			txtLevel.Text = CalDb.ToString();
		}

		private void btnPlay_Click(object sender, EventArgs e)
		{
			try
			{
				if (!sc.Open)
					sc.OpenSoundCard();
				MemoryStream ms;
				if (sc.generator.PureTone(main.MaxLevel, 1000, 10000, 50, 50, out ms))
				{
					// Play stays disabled through the whole playback, because PlayMemoryStream
					// returns only when the tone ends or is stopped; the statement after the catch
					// enables it again even when an error was shown.
					btnPlay.Enabled = false;
					sc.PlayMemoryStream(ms, new int[] { (int)ms.Length / 4 }, 1);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			btnPlay.Enabled = true;
		}

		private void btnStop_Click(object sender, EventArgs e)
		{
			sc.Stop();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			double db;
			// If the entry does not parse, the dialog stays open and CalDb keeps its old value.
			if (!double.TryParse(txtLevel.Text, out db))
			{
				MessageBox.Show("Please enter the level read on the meter, in dB.", "Calibration",
					MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			sc.Stop();
			CalDb = db;
			this.DialogResult = DialogResult.OK;
		}
	}
}
