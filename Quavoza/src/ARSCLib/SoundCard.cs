using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Quavoza.ARSCLib
{
	/// <summary>
	/// The sound card, reached through the ARSC library.  Streams hold Int32 samples laid out as
	/// Generator lays them: the left block, then the right block.  The ARSC buffers hold, segment
	/// by segment, each channel's size[s] samples in turn.
	/// </summary>
	public class SoundCard
	{
		public Generator generator;
		public string name = "";
		private int dev = -1;
		private bool bStop = false;

		public bool Open
		{
			get { return dev >= 0; }
		}

		public void OpenSoundCard()
		{
			int d = Check(ARSC.ar_find_dev(ARSC.ARSC_PREF_NONE));
			byte[] buf = new byte[ARSC.ARSC_NAMLEN];
			Check(ARSC.ar_dev_name(d, buf, buf.Length));
			name = Text(buf);
			Check(ARSC.ar_io_open(d, ARSC.SAMPLE_RATE, ARSC.INPUT_CHANNELS, ARSC.OUTPUT_CHANNELS));
			dev = d;
			generator = new Generator(ARSC.ar_get_rate(dev));
		}

		public void CloseSoundCard()
		{
			if (!Open)
				return;
			Stop();
			ARSC.ar_io_close(dev);
			dev = -1;
		}

		public void Stop()
		{
			bStop = true;
			if (Open)
				ARSC.ar_io_stop(dev);
		}

		public void StopRecord()
		{
			Stop();
		}

		/// <summary>
		/// Plays size[0..nseg-1] samples a channel from ms; past the end of ms the card plays silence.
		/// </summary>
		public void PlayMemoryStream(MemoryStream ms, int[] size, int nseg)
		{
			int total = 0;
			for (int s = 0; s < nseg; s++)
				total += size[s] * ARSC.OUTPUT_CHANNELS;
			int[] data = new int[total];
			Buffer.BlockCopy(ms.ToArray(), 0, data, 0, (int)Math.Min(ms.Length, total * 4L));
			Run(null, data, size, nseg);
		}

		/// <summary>
		/// Records both inputs for the given time, in segments of a tenth of a second, so that
		/// StopRecord leaves the streams with what was recorded so far.
		/// </summary>
		public void Record(out MemoryStream left, out MemoryStream right, int milliseconds)
		{
			int n = (int)(generator.GetSampleRate() * milliseconds / 1000);
			int seg = (int)(generator.GetSampleRate() / 10);
			int nseg = (n + seg - 1) / seg;
			int[] size = new int[nseg];
			for (int s = 0; s < nseg; s++)
				size[s] = Math.Min(seg, n - s * seg);
			int[] data = new int[n * ARSC.INPUT_CHANNELS];
			int done = Run(data, null, size, nseg);

			byte[] bytes = new byte[data.Length * 4];
			Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
			left = new MemoryStream();
			right = new MemoryStream();
			int pos = 0;
			for (int s = 0; s < done; s++)
			{
				left.Write(bytes, pos * 4, size[s] * 4);
				right.Write(bytes, (pos + size[s]) * 4, size[s] * 4);
				pos += size[s] * ARSC.INPUT_CHANNELS;
			}
			left.Seek(0, SeekOrigin.Begin);
			right.Seek(0, SeekOrigin.Begin);
		}

		/// <summary>
		/// Runs the card over the buffers, segment by segment, until the last one is done or Stop
		/// is called.  Returns the number of segments done.
		/// </summary>
		private int Run(int[] inData, int[] outData, int[] size, int nseg)
		{
			if (!Open)
				throw new ARSC.ARSCException("The sound card is not open", null);
			int d = dev;
			bStop = false;
			// The card fills and reads the buffers while it runs, so they must not move.
			GCHandle pinIn = GCHandle.Alloc(inData, GCHandleType.Pinned);
			GCHandle pinOut = GCHandle.Alloc(outData, GCHandleType.Pinned);
			try
			{
				Check(ARSC.ar_io_prepare_vb(d, inData, outData, size, nseg, 1));
				Check(ARSC.ar_io_start(d));
				// Keeps the window working meanwhile, so that STOP, Reset and Stop All can act.
				while (!bStop && ARSC.ar_io_wait_seg(d) < nseg)
					Application.DoEvents();
				ARSC.ar_io_stop(d);
				return Math.Max(0, Math.Min(nseg, ARSC.ar_io_cur_seg(d)));
			}
			finally
			{
				pinIn.Free();
				pinOut.Free();
			}
		}

		/// <summary>
		/// Adds the noise to the stimulus, channel by channel.  The noise starts offset milliseconds
		/// before the stimulus and repeats when it is shorter.
		/// </summary>
		public MemoryStream MixMemoryStreams(MemoryStream stim, MemoryStream noise, int offset)
		{
			int[] s = Ints(stim), n = Ints(noise);
			int sLen = s.Length / 2, nLen = n.Length / 2;
			int lead = (int)(generator.GetSampleRate() * offset / 1000);
			int len = lead + sLen;
			int[] mix = new int[2 * len];
			for (int c = 0; c < 2; c++)
			{
				for (int i = 0; i < len; i++)
				{
					long v = (nLen > 0 ? n[c * nLen + i % nLen] : 0) + (i >= lead ? (long)s[c * sLen + i - lead] : 0);
					mix[c * len + i] = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, v));
				}
			}
			byte[] bytes = new byte[mix.Length * 4];
			Buffer.BlockCopy(mix, 0, bytes, 0, bytes.Length);
			return new MemoryStream(bytes);
		}

		/// <summary>
		/// Appends the line, with the time, to the debug log in the program's folder.
		/// </summary>
		public void WriteDebug(string line)
		{
			using (StreamWriter sw = File.AppendText(Path.Combine(Application.StartupPath, "debug.txt")))
				sw.WriteLine(DateTime.Now.ToString() + "\t" + line);
		}

		private static int[] Ints(MemoryStream ms)
		{
			int[] data = new int[ms.Length / 4];
			Buffer.BlockCopy(ms.ToArray(), 0, data, 0, data.Length * 4);
			return data;
		}

		private static string Text(byte[] buf)
		{
			return Encoding.ASCII.GetString(buf).Split('\0')[0];
		}

		/// <summary>
		/// A negative ARSC code becomes an ARSCException with the library's text.
		/// </summary>
		private int Check(int code)
		{
			if (code < 0)
			{
				byte[] msg = new byte[256];
				ARSC.ar_err_msg(code, msg, msg.Length);
				throw new ARSC.ARSCException(Text(msg), null);
			}
			return code;
		}
	}
}
