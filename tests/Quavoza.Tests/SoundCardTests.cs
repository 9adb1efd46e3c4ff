/*
 * Exercises the sound card directly, with streams laid out as every left-channel 32-bit sample
 * followed by every right one. Timed playback of a buffer should block for roughly its length. A
 * later `Record` returns it, followed by silence. `StopRecord` from a timer ends a long recording
 * early, and `MixMemoryStreams` loops noise that starts ahead of the stimulus.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quavoza.ARSCLib;
using Xunit;

namespace Quavoza.Tests
{
	public class SoundCardTests
	{
		/// <summary>
		/// Writes all left samples, then all right samples, as 4-byte little-endian integers.
		/// </summary>
		static MemoryStream Stream(int[] left, int[] right)
		{
			return new MemoryStream(left.Concat(right).SelectMany(BitConverter.GetBytes).ToArray());
		}

		[Fact]
		public void WhatIsPlayedInRealTimeIsRecordedBack()
		{
			SoundCard sc = new SoundCard();
			sc.OpenSoundCard();
			int[] left = Enumerable.Range(1, 4410).ToArray(), right = left.Select(v => -v).ToArray();
			Stopwatch watch = Stopwatch.StartNew();
			// 4410 samples at 44100 Hz take 100 ms, so the call should return after about that
			// long.
			sc.PlayMemoryStream(Stream(left, right), new[] { 4410, 0 }, 1);
			Assert.InRange(watch.ElapsedMilliseconds, 95, 500);
			MemoryStream l, r;
			sc.Record(out l, out r, 200);
			sc.CloseSoundCard();
			// The 200 ms recording returns the 4410 played samples, then 4410 zeros.
			Assert.Equal(left.Concat(new int[4410]), Ui.Samples(l));
			Assert.Equal(right.Concat(new int[4410]), Ui.Samples(r));
		}

		[Fact]
		public void StopRecordKeepsWhatWasRecordedSoFar()
		{
			SoundCard sc = new SoundCard();
			sc.OpenSoundCard();
			Timer stop = new Timer();
			stop.Interval = 250;
			stop.Tick += delegate { stop.Stop(); sc.StopRecord(); };
			Stopwatch watch = Stopwatch.StartNew();
			stop.Start();
			MemoryStream l, r;
			sc.Record(out l, out r, 3000);
			sc.CloseSoundCard();
			Assert.InRange(watch.ElapsedMilliseconds, 100, 1000);
			// About 250 ms was recorded before the stop, so between 100 and 500 ms per channel is
			// expected, at 4 bytes a sample.
			Assert.InRange(l.Length / 4, 4410, 4410 * 5);
			Assert.Equal(l.Length, r.Length);
		}

		[Fact]
		public void NoiseStartsOffsetBeforeTheStimulusAndRepeats()
		{
			SoundCard sc = new SoundCard();
			sc.OpenSoundCard();
			sc.CloseSoundCard();
			int[] noiseL = Enumerable.Range(1, 10).ToArray(), noiseR = noiseL.Select(v => v * 100).ToArray();
			int[] stimL = Enumerable.Repeat(1000000, 50).ToArray(), stimR = Enumerable.Repeat(-7, 50).ToArray();
			// The 1 ms offset gives 44 samples (44100 × 1 / 1000, truncated) of noise alone. The
			// 10-sample noise keeps cycling under the 50 stimulus samples.
			int[] mix = Ui.Samples(sc.MixMemoryStreams(Stream(stimL, stimR), Stream(noiseL, noiseR), 1));
			// 1 ms at 44100 Hz is 44 samples of noise alone.
			Assert.Equal(2 * (44 + 50), mix.Length);
			for (int i = 0; i < 94; i++)
			{
				Assert.Equal(noiseL[i % 10] + (i < 44 ? 0 : 1000000), mix[i]);
				Assert.Equal(noiseR[i % 10] + (i < 44 ? 0 : -7), mix[94 + i]);
			}
		}
	}
}
