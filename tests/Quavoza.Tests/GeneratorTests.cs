/*
 * Checks Generator: stimulus files in several formats must load to 32-bit samples, 8-bit or
 * cut-short files must fail, written files must load back close to their samples, and the tone and
 * level methods must meet their numbers.
 */
using System;
using System.IO;
using System.Linq;
using Quavoza.ARSCLib;
using Xunit;

namespace Quavoza.Tests
{
	public class GeneratorTests
	{
		/// <summary>
		/// Left starts at 32767, so the 16-bit and float rows check that full scale maps to
		/// int.MaxValue.
		/// </summary>
		static readonly int[] Left = { 32767, -2000, 3000, -4000, 5000 };
		static readonly int[] Right = { -700, 800, -900, 1000, -1100 };

		[Theory]
		[InlineData(1, 1, 16, 2, 16)]
		[InlineData(1, 2, 16, 4, 18)]
		[InlineData(1, 1, 24, 3, 16)]
		[InlineData(1, 1, 24, 4, 16)]
		[InlineData(1, 2, 24, 6, 16)]
		[InlineData(1, 1, 32, 4, 16)]
		[InlineData(3, 1, 32, 4, 16)]
		[InlineData(3, 2, 32, 8, 18)]
		public void StimulusFormatsLoadTo32BitSamples(int tag, int channels, int bits, int align, int fmtSize)
		{
			// Bytes per sample: align 6 over 2 channels gives 3, so only the low three bytes of
			// each little-endian int are written.
			int width = align / channels;
			MemoryStream data = new MemoryStream();
			for (int i = 0; i < Left.Length; i++)
			{
				foreach (int v in channels == 1 ? new[] { Left[i] } : new[] { Left[i], Right[i] })
				{
					byte[] b = tag == 3 ? BitConverter.GetBytes(v / 32767f) : BitConverter.GetBytes(v);
					data.Write(b, 0, width);
				}
			}
			string path = Path.GetTempFileName();
			Ui.Wave(path, tag, channels, bits, align, fmtSize, data.ToArray());
			int[] s = Ui.Load(path);
			File.Delete(path);

			// A float sample of 1.0 is full scale.
			Func<int, int> to32 = v => tag == 3 ? (int)(2147483647.0 * (v / 32767f))
				: bits == 16 ? (int)(v / 32767.0 * 2147483647) : bits == 24 ? (int)(v / 8388607.0 * 2147483647) : v;
			int n = s.Length / 2;
			// One sample per channel may be dropped, so 4 or 5 frames pass. For 16 bits, 32767
			// maps to 2147483647 and -2000 to about -131 million.
			Assert.InRange(n, Left.Length - 1, Left.Length);
			Assert.Equal(Left.Take(n).Select(to32), s.Take(n));
			Assert.Equal((channels == 1 ? Left : Right).Take(n).Select(to32), s.Skip(n));
		}

		[Theory]
		[InlineData(1, 8, 1, 0)]
		[InlineData(1, 24, 6, 10)]
		[InlineData(1, 32, 8, 12)]
		[InlineData(3, 32, 8, 12)]
		public void AnEightBitOrCutShortFileDoesNotLoad(int tag, int bits, int align, int cut)
		{
			string path = Path.GetTempFileName();
			// align*8/bits is the channel count: 1 in the 8-bit row and 2 in the 24-bit row. Each
			// file holds five zero frames before cut bytes come off its end.
			Ui.Wave(path, tag, align * 8 / bits, bits, align, 16, new byte[align * 5]);
			using (FileStream fs = File.OpenWrite(path))
				fs.SetLength(fs.Length - cut);
			MemoryStream ms;
			using (Dialogs d = new Dialogs())
			{
				Assert.False(new Generator().WaveFile(path, out ms));
				// A cut file is expected to raise one message, and an 8-bit file none.
				Assert.Equal(cut > 0 ? 1 : 0, d.Said.Count);
			}
			File.Delete(path);
		}

		[Theory]
		[InlineData(16, false)]
		[InlineData(24, false)]
		[InlineData(32, false)]
		[InlineData(16, true)]
		[InlineData(24, true)]
		public void WrittenFilesLoadBackToTheirSamples(int bits, bool mono)
		{
			Generator g = new Generator();
			MemoryStream tone;
			Assert.True(g.PureTone(1 << 30, 500, 20, 0, 0, out tone));
			// Right is minus half of left, so the two channels differ and a swap would fail the
			// test.
			int[] left = Ui.Samples(tone), right = left.Select(v => -v / 2).ToArray();
			MemoryStream r = new MemoryStream();
			new BinaryWriter(r).Write(right.SelectMany(BitConverter.GetBytes).ToArray());
			FileInfo f = new FileInfo(Path.GetTempFileName());
			if (!mono)
				Assert.True(g.WriteWaveFile(f, tone, r, bits));
			else if (bits == 24)
				g.WriteMono24BitWave(f, tone);
			else
				g.WriteMono16BitWave(f, tone);
			int[] s = Ui.Load(f.FullName);
			byte[] file = File.ReadAllBytes(f.FullName);
			f.Delete();
			// The RIFF and data sizes are those of the file.
			Assert.Equal(file.Length - 8, BitConverter.ToInt32(file, 4));
			Assert.Equal(file.Length - 44, BitConverter.ToInt32(file, 40));

			int n = s.Length / 2;
			Assert.InRange(n, left.Length - 1, left.Length);
			// Float samples keep 24 bits.
			double step = Math.Pow(2, 32 - Math.Min(bits, 24));
			// One step is the lowest kept bit in 32-bit terms: 65536 for 16 bits and 256 for 24 or
			// 32 bits. Two steps of error are allowed.
			for (int i = 0; i < n; i++)
			{
				Assert.InRange(s[i] - left[i], -2 * step, 2 * step);
				Assert.InRange(s[n + i] - (mono ? left : right)[i], -2 * step, 2 * step);
			}
		}

		[Fact]
		public void ToneAndLevelsFollowTheirRules()
		{
			Generator g = new Generator();
			MemoryStream tone;
			Assert.True(g.PureTone(1000000, 1000, 100, 10, 10, out tone));
			int[] s = Ui.Samples(tone);
			// 100 ms at 44100 Hz is 4410 samples, and 100 cycles of 1 kHz give about 200 sign
			// changes; both ends of the tone must be near zero.
			Assert.Equal(4410, s.Length);
			Assert.InRange(s.Max(), 999000, 1000000);
			Assert.InRange(Math.Abs(s[0]) + Math.Abs(s[s.Length - 1]), 0, 2000);
			Assert.InRange(s.Zip(s.Skip(1), (a, b) => a < 0 != b < 0).Count(x => x), 195, 205);

			Assert.InRange(Ui.Rms(Ui.Samples(g.SetRmsLevel(tone, 5000000))), 4999000, 5001000);
			Assert.InRange(Ui.Samples(g.SetPeakLevel(tone, 5000000)).Max(Math.Abs), 4999990, 5000000);
		}
	}
}
