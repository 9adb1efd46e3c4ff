/*
 * Test helpers that reach into the program through reflection, answer its modal dialogs, and build
 * input files. Wave files of mono 16-bit tones at 44100 Hz are built for stimuli, along with game
 * files with their pictures and a calibration value in the current user's registry. Files are read
 * back with the library's `Generator`, as 32-bit samples laid out left then right.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Quavoza.ARSCLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavoza.Tests
{
	/// <summary>
	/// Answers the program's modal dialogs as a person would, and keeps what they said.
	/// </summary>
	public class Dialogs : IDisposable
	{
		public List<string> Said = new List<string>();
		/// <summary>
		/// The default answers every dialog with OK. Returning `DialogResult.None` leaves the form
		/// open.
		/// </summary>
		public Func<Form, DialogResult> Answer = f => DialogResult.OK;
		private Timer timer = new Timer();
		/// <summary>
		/// Holds each form already handled, so a dialog that stays open across ticks is answered
		/// and recorded once.
		/// </summary>
		private HashSet<Form> seen = new HashSet<Form>();

		public Dialogs()
		{
			timer.Interval = 50;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (!f.Modal || !f.Visible || !seen.Add(f))
						continue;
					// Only forms with a `msgbox_text` field add their text to `Said`. Other
					// dialogs are still answered.
					FieldInfo text = f.GetType().GetField("msgbox_text", Ui.All);
					if (text != null)
						Said.Add((string)text.GetValue(f));
					DialogResult r = Answer(f);
					if (r != DialogResult.None)
						f.DialogResult = r;
				}
			};
			timer.Start();
		}

		public void Dispose()
		{
			timer.Dispose();
		}
	}

	public static class Ui
	{
		/// <summary>
		/// Instance members only, whether public or not. Static fields and methods are not found by
		/// these helpers.
		/// </summary>
		public const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		public static T Get<T>(object o, string field)
		{
			return (T)o.GetType().GetField(field, All).GetValue(o);
		}

		public static void Set(object o, string field, object value)
		{
			o.GetType().GetField(field, All).SetValue(o, value);
		}

		public static object Call(object o, string method, params object[] args)
		{
			return o.GetType().GetMethod(method, All).Invoke(o, args);
		}

		/// <summary>Clicks an enabled button, as a person would.</summary>
		public static void Click(object form, string button)
		{
			Button b = Get<Button>(form, button);
			Assert.True(b.Enabled, button + " is enabled");
			// Calls the protected `OnClick`, so the button's Click handlers run even though the
			// button is never shown.
			typeof(Control).GetMethod("OnClick", All).Invoke(b, new object[] { EventArgs.Empty });
		}

		public static void Pump(int ms)
		{
			DateTime end = DateTime.Now.AddMilliseconds(ms);
			while (DateTime.Now < end)
			{
				// Lets queued messages, including timer ticks, run while waiting for the given
				// time.
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>Writes a game file with pictures of its own, as ValidateGames reads them.</summary>
		public static void GameFile(string dir, string name, string type, int pictures)
		{
			// Each line after the first holds a picture path. The text after `;` on each line is
			// written as a comment.
			string text = type + "  ; the game\n";
			for (int i = 0; i < pictures; i++)
			{
				string picture = Path.Combine(dir, name + i + ".png");
				using (Bitmap b = new Bitmap(8, 8))
					b.Save(picture);
				text += picture + " ; picture " + i + "\n";
			}
			File.WriteAllText(Path.Combine(dir, name + ".txt"), text);
		}

		public static void Calibration(string db)
		{
			Registry.CurrentUser.CreateSubKey("HAL").CreateSubKey("ProductionCal").SetValue("CalDb", db);
		}

		public static string TempDir()
		{
			string d = Path.Combine(Path.GetTempPath(), "quavoza-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(d);
			return d;
		}

		public static string Repo(string path)
		{
			// Goes five folders up from the test binaries before joining the given path.
			return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../..", path));
		}

		/// <summary>A wave file written byte by byte: RIFF, a LIST chunk, fmt (16 or 18 bytes), data.</summary>
		public static void Wave(string path, int tag, int channels, int bits, int align, int fmtSize, byte[] data)
		{
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				w.Write("RIFF".ToCharArray());
				// The RIFF size covers `WAVE` (4), the LIST chunk header and its `INFO` body (8 +
				// 4), the fmt chunk (8 + fmtSize) and the data chunk (8 + data).
				w.Write(4 + 8 + 4 + 8 + fmtSize + 8 + data.Length);
				w.Write("WAVELIST".ToCharArray());
				w.Write(4);
				w.Write("INFO".ToCharArray());
				w.Write("fmt ".ToCharArray());
				w.Write(fmtSize);
				w.Write((short)tag);
				w.Write((short)channels);
				w.Write(44100);
				// The byte rate is the sample rate times the block align, e.g. 88200 for 16-bit
				// mono.
				w.Write(44100 * align);
				w.Write((short)align);
				w.Write((short)bits);
				if (fmtSize == 18)
					w.Write((short)0);
				w.Write("data".ToCharArray());
				w.Write(data.Length);
				w.Write(data);
			}
		}

		/// <summary>A 16-bit mono stimulus: a 1 kHz tone of the given amplitude and length.</summary>
		public static void Tone(string path, short amplitude, int ms)
		{
			// For example, 100 ms gives 4410 samples, or 8820 bytes.
			int n = 44100 * ms / 1000;
			byte[] data = new byte[n * 2];
			for (int i = 0; i < n; i++)
				BitConverter.GetBytes((short)(amplitude * Math.Sin(2 * Math.PI * 1000 * i / 44100.0))).CopyTo(data, 2 * i);
			Wave(path, 1, 1, 16, 2, 16, data);
		}

		/// <summary>The samples of a stream as Generator lays them out.</summary>
		public static int[] Samples(MemoryStream ms)
		{
			// Any trailing bytes that do not make a whole 4-byte sample are dropped.
			int[] s = new int[ms.Length / 4];
			Buffer.BlockCopy(ms.ToArray(), 0, s, 0, s.Length * 4);
			return s;
		}

		public static int[] Load(string path)
		{
			MemoryStream ms;
			Assert.True(new Generator().WaveFile(path, out ms), "loads " + path);
			return Samples(ms);
		}

		public static double Rms(IEnumerable<int> samples)
		{
			// Zero samples are left out, so silent padding does not lower the level. An all-zero
			// input gives 0/0, which is NaN.
			double[] v = samples.Where(x => x != 0).Select(x => (double)x).ToArray();
			return Math.Sqrt(v.Sum(x => x * x) / v.Length);
		}
	}
}
