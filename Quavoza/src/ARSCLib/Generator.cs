/*
 * Produces, loads, rescales and saves audio held in memory as streams of 32-bit integer samples
 * scaled to the full Int32 range. PureTone synthesizes a ramped sine tone into one stream.
 * WaveFile parses a WAV header and hands the sample data to Read16, Read24 or Read32, which widen
 * each sample to 32 bits and store all left samples followed by all right samples, writing mono
 * input into both blocks. SetRmsLevel and SetPeakLevel return rescaled copies, and the Write
 * methods turn one or two such streams back into 16-bit, 24-bit or float WAV files behind a
 * 44-byte header. The static SampleRate set by the most recent constructor call is shared by every
 * instance and sets both the tone timing and the rate written into headers.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Quavoza.ARSCLib
{
	public class Generator
	{
        /// <summary>
        /// Full-scale values for signed 32-, 24- and 16-bit samples; the Convert methods divide by
        /// one and multiply by another, so full scale at one width maps to full scale at another.
        /// Max24 (0x7FFFFF) also serves in Read24 as the mask for the low 23 bits.
        /// </summary>
        public const int Max32 = 2147483647;
        private const int Max24 = 8388607;
        private const int Max16 = 32767;

        /// <summary>
        /// Static, so each constructor call replaces the rate seen by every Generator; it sets the
        /// tone's time step, the sample repetition in Read16 and the rate written into every
        /// header.
        /// </summary>
        private static double SampleRate;
        private Ears oEar;

		public Generator()
		{
			SampleRate = 44100.0;
		}
		public Generator(double rate)
		{
			SampleRate = rate;
		}
        /// <summary>
        /// Fills ms with Level·sin(2π·Freq·t) as Int32 samples, shaped by raised-cosine ramps
        /// lasting Rise ms at the start and Fall ms at the end. The stream holds one channel and is
        /// rewound on success; on an exception a message box is shown and false is returned.
        /// </summary>
        public bool PureTone(int Level,int Freq, int MilliSeconds, int Rise, int Fall,out MemoryStream ms)
		{
			ms = new MemoryStream();
			try
			{
				double dt = 1.0 / SampleRate;
				double t = 0;
				double rise = Rise / 1000.0;
				double fall = Fall / 1000.0;
				double tTotal = MilliSeconds / 1000.0;
				double dur = tTotal;
				// A capacity of 176400 bytes per second is 44100 samples of 4 bytes; at other
				// rates the stream simply grows or keeps spare room. This replaces the stream
				// created above.
				ms = new MemoryStream((int)(176400.0*dur));
				double a, b;
				int y;
                BinaryWriter bw = new BinaryWriter(ms);
				// The bound is a double, so a fractional sample count rounds up: 44100 × 0.0101 s
				// = 445.41 gives 446 samples.
				for (int i = 0; i < SampleRate * tTotal; i++)
				{
					b = Math.Sin(2.0 * Math.PI * Freq * t);

					// The cosine angle runs from 180 to 360 degrees over the rise, so a climbs
					// from 0 to 1; with Rise 10 ms, at t = 5 ms the angle is 270 degrees and a =
					// 0.5. The fall branch mirrors this with dur − t, reaching 0 at the end. Rise
					// is tested first, so where the ramps overlap the rise wins.
					if (rise > 0 && t < rise)
						a = 0.5 * (1.0 + Math.Cos(0.017453292519943295 * (180.0 + (180.0 * (t / rise)))));
					else if (fall > 0 && t > dur - fall)
						a = 0.5 * (1.0 + Math.Cos(0.017453292519943295 * (180.0 + (180.0 * ((dur - t) / fall)))));
					else
						a = 1.0;
					// The cast truncates toward zero, so Level is the peak amplitude of the
					// written samples.
					y = (int)(Level * b * a);
					bw.Write(y);
					t += dt;
				}
				// Rewound so the caller reads from the first sample.
				ms.Seek(0, SeekOrigin.Begin);
			}
			catch (Exception er)
			{
				MessageBox.Show("Tone Generation Error: " + er.Message, "Generation Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}
		
        /// <summary>
        /// Loads a 16-, 24- or 32-bit WAV file into ms as 32-bit samples, left block followed by
        /// right block. Other bit depths return false without a message; I/O and format errors show
        /// a message box and return false. The file is opened with FileShare.None, so opening fails
        /// while another handle holds it.
        /// </summary>
        public bool WaveFile(string Path, out MemoryStream ms)
		{
			ms = new MemoryStream();
            FileStream fs = null;
            try
            {
                fs = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.None);
                BinaryReader rdr = new BinaryReader(fs);
                if (rdr == null)
                {
                    fs.Close();
                    return false;
                }
                // SeekTo and Read fill the format fields; the Read helpers then take samples from
                // the reader's current position, so the stream must sit at the first data byte
                // once Read returns.
                Wave.WAVEFORMATEX fmt = new Wave.WAVEFORMATEX();
                fmt.SeekTo(fs);
                fmt.Read(rdr);

                if (fmt.wBitsPerSample == 16)
                {
                    this.Read16(fmt, rdr, ms);
                }
                else if (fmt.wBitsPerSample == 24)
                {
                    this.Read24(fmt, rdr, ms);
                }
                else if (fmt.wBitsPerSample == 32)
                {
                    this.Read32(fmt, rdr, ms);
                }
                else
                {
                    fs.Close();
                    return false;
                }
                fs.Close();
            }
            catch (System.Exception er)
            {
                if (fs != null) fs.Close();
                MessageBox.Show("Unable to access wave file: " + Path + "  " + er.Message);
                return false;
            }
			return true;
		}
		/// <summary>
		/// Converts 16-bit PCM to 32-bit, writing left samples to ms and right samples to msTemp,
		/// then appends msTemp so ms holds the left block followed by the right block. Mono samples
		/// go to both blocks. Each sample is written as many times as the j loop runs, stretching
		/// the file's rate toward SampleRate.
		/// </summary>
		private void Read16(Wave.WAVEFORMATEX wfmt,BinaryReader rdr,MemoryStream ms)
		{
			// ChannelMode is fixed to Both here, so both channels keep their samples.
			Ears ChannelMode = Ears.Both;
			BinaryWriter bw = new BinaryWriter(ms);
			short samp16;
			int y;
			int output;
			MemoryStream msTemp = new MemoryStream();
			BinaryWriter bwTemp = new BinaryWriter(msTemp);

			if(wfmt.nChannels == 1)
			{
				// i counts bytes of sample data, two per mono sample.
				for(int i=0;i<wfmt.dataLength;i+=2)
				{
					samp16 = rdr.ReadInt16();
					output = Convert16To32(samp16);
					// j runs while j < SampleRate/nSamplesPerSec, which is the ratio rounded up:
					// 44100/11025 = 4 writes four copies, 44100/32000 ≈ 1.38 writes two, and a
					// file rate above SampleRate still writes one.
					for(int j=0;j<SampleRate/wfmt.nSamplesPerSec;j++)
					{
						bw.Write(output);
						bwTemp.Write(output);
					}
				}
			}
			else if(wfmt.nChannels == 2)
			{
				// Stereo data is interleaved left then right, 4 bytes per frame; y takes left and
				// output takes right.
				for(int i=0;i<wfmt.dataLength;i+=4)
				{
					samp16 = rdr.ReadInt16();
					y = Convert16To32(samp16);
					samp16 = rdr.ReadInt16();
					output = Convert16To32(samp16);
					for(int j=0;j<SampleRate/wfmt.nSamplesPerSec;j++)
					{
						if(ChannelMode == Ears.Left || ChannelMode == Ears.Both)
						{
							bw.Write(y);
						}
						else
							bw.Write(0);

						if(ChannelMode == Ears.Right || ChannelMode == Ears.Both)
							bwTemp.Write(output);
						else
							bwTemp.Write(0);
					}
				}
			}
			// Seeking to the end before appending keeps the left block intact whatever the current
			// position; the right block follows it.
			ms.Seek(0, SeekOrigin.End);
			ms.Write(msTemp.ToArray(), 0, (int)msTemp.Length);
		}

		/// <summary>
		/// Samples are copied at the file's own rate, with no repetition as in Read16. Exceptions
		/// are passed on, so WaveFile reports the failure and returns false.
		/// </summary>
		private void Read24(Wave.WAVEFORMATEX wfmt,BinaryReader rdr,MemoryStream ms)
		{
            int i = 0;
            Ears ChannelMode = Ears.Both;
            try
            {
                BinaryWriter bw = new BinaryWriter(ms);
                int y = 0;
                int output = 0;
                int k = 0;
                MemoryStream msTemp = new MemoryStream();
                BinaryWriter bwTemp = new BinaryWriter(msTemp);
                if (wfmt.nChannels == 1)
                {
                    // i starts at 3, so one block fewer is read than the data holds: with 3-byte
                    // blocks and 9 data bytes the loop runs for i = 3 and 6 and reads two samples,
                    // and each 4-byte read ends inside the data.
                    for (i = 3; i < wfmt.dataLength; i += wfmt.nBlockAlign)
                    {
                        // A 4-byte block is read whole with no sign handling; a 3-byte block is
                        // read as four bytes and the stream backed up one, so the next read starts
                        // at the next sample.
                        if (wfmt.nBlockAlign == 4)
                            y = rdr.ReadInt32();
                        else if (wfmt.nBlockAlign == 3)
                        {
                            y = rdr.ReadInt32();
                            rdr.BaseStream.Position -= 1;
                            // Rebuilds the signed value: bit 23 is the sign, the mask keeps the
                            // low 23 bits and drops the fourth byte, which belongs to the next
                            // sample, and a negative value becomes −(8388608 − low bits). Bytes FF
                            // FF FF give low bits 8388607 and so −1; 00 00 80 give 0 and so
                            // −8388608.
                            if ((y & 0x800000) == 0x800000)
                                k = -1;
                            else
                                k = 1;
                            y = y & Max24;
                            if (k == -1)
                            {
                                y = k*(8388608 - y);
                            }
                        }
                        // Scales 24-bit full scale (Max24) up to 32-bit full scale (Max32).
                        y = Convert24To32(y);
                        bw.Write(y);
                        bwTemp.Write(y);
                    }
                }
                else if (wfmt.nChannels == 2)
                {
                    // i starts at 6, so one frame fewer is read than the data holds, as in the
                    // mono case; left and right each take a 4-byte read, backed up one byte when
                    // frames are 6 bytes wide.
                    int ba = wfmt.nBlockAlign;
                    for (i = 6; i < (long)wfmt.dataLength; i += ba)
                    {
                        y = rdr.ReadInt32();

                        if (wfmt.nBlockAlign == 6)
                        {
                            rdr.BaseStream.Position -= 1;
                            if ((y & 0x800000) == 0x800000)
                                k = -1;
                            else
                                k = 1;

                            y = y & Max24;

                            if (k == -1)
                            {
                                y = k * (8388608 - y);
                            }
                        }

                        y = Convert24To32(y);
                        if (ChannelMode == Ears.Both || ChannelMode == Ears.Left)
                            bw.Write(y);
                        else
                            bw.Write(0);

                        output = rdr.ReadInt32();
                        if (wfmt.nBlockAlign == 6)
                        {
                            rdr.BaseStream.Position -= 1;
                            if ((output & 0x800000) == 0x800000)
                                k = -1;
                            else
                                k = 1;

                            output = output & Max24;

                            if (k == -1)
                            {
                                output = k * (8388608 - output);
                            }
                        }
                        output = Convert24To32(output);

                        if (ChannelMode == Ears.Both || ChannelMode == Ears.Right)
                            bwTemp.Write(output);
                        else
                            bwTemp.Write(0);
                    }
                }
                // As in Read16, the right block is appended after the left block.
                ms.Seek(0, SeekOrigin.End);
                ms.Write(msTemp.ToArray(), 0, (int)msTemp.Length);
            }
            catch (Exception)
            {
                throw;
            }
		}

		/// <summary>
		/// Float data (WAVE_FORMAT_IEEE_FLOAT) is scaled from the range -1..1 to Max32. Integer
		/// data is copied unchanged. No rate conversion is done. Exceptions are passed on, as in
		/// Read24.
		/// </summary>
		private void Read32(Wave.WAVEFORMATEX wfmt,BinaryReader rdr,MemoryStream ms)
		{
			Ears ChannelMode = Ears.Both;
            try
            {
               
                BinaryWriter bw = new BinaryWriter(ms);
                float sngval, sngval2;
                int y, output;
                MemoryStream msTemp = new MemoryStream();
                BinaryWriter bwTemp = new BinaryWriter(msTemp);
                if (wfmt.nChannels == 1)
                {
                    // One 4-byte value per block; float data is scaled by Max32 and truncated, so
                    // 0.5 becomes 1073741823.
                    for (int i = 0; i < wfmt.dataLength; i += wfmt.nBlockAlign)
                    {
                        if (wfmt.wFormatTag == Wave.WAVE_FORMAT_IEEE_FLOAT)
                        {
                            sngval = rdr.ReadSingle();
                            y = (int)((double)Max32 * sngval);
                        }
                        else
                            y = rdr.ReadInt32();
                        bw.Write(y);
                        bwTemp.Write(y);
                    }
                }
                else if (wfmt.nChannels == 2)
                {
                    // i advances by nBlockAlign per frame while two 4-byte values, left then
                    // right, are read.
                    for (int i = 0; i < wfmt.dataLength; i += wfmt.nBlockAlign)
                    {
                        if (wfmt.wFormatTag == Wave.WAVE_FORMAT_IEEE_FLOAT)
                        {
                            sngval = rdr.ReadSingle();
                            y = (int)((double)Max32 * sngval);
                        }
                        else
                            y = rdr.ReadInt32();

                        if (ChannelMode == Ears.Both || ChannelMode == Ears.Left)
                            bw.Write(y);
                        else
                            bw.Write(0);

                        if (wfmt.wFormatTag == Wave.WAVE_FORMAT_IEEE_FLOAT)
                        {
                            sngval2 = rdr.ReadSingle();
                            output = (int)((double)Max32 * sngval2);
                        }
                        else
                            output = rdr.ReadInt32();

                        if (ChannelMode == Ears.Both || ChannelMode == Ears.Right)
                            bwTemp.Write(output);
                        else
                            bwTemp.Write(0);
                    }
                }
                ms.Seek(0, SeekOrigin.End);
                ms.Write(msTemp.ToArray(), 0, (int)msTemp.Length);
            }
            catch (Exception)
            {
                throw;
            }
		}

		/// <summary>
		/// Writes two separate streams of 32-bit samples as an interleaved stereo WAV. Bits 16 and
		/// 24 select integer PCM; any other value writes float samples. The sample count comes from
		/// msLeft, so a shorter msRight ends the write with an exception, which shows a message box
		/// and returns false.
		/// </summary>
		public bool WriteWaveFile(FileInfo f,MemoryStream msLeft,MemoryStream msRight, int Bits)
		{
			try
			{
				if(Bits == 16)
					Write16BitWave(f,msLeft,msRight);
				else if(Bits == 24)
					Write24BitWave(f,msLeft,msRight);
				else
					Write32BitWave(f,msLeft,msRight);
			}
			catch(Exception er)
			{
				MessageBox.Show(er.Message);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes a 44-byte header, then each left/right pair as two floats in about −1..1.
		/// BinaryWriter's default UTF-8 encoding writes each ASCII char as one byte, which forms
		/// the four-letter chunk tags.
		/// </summary>
		private void Write32BitWave(FileInfo f,MemoryStream msLeft,MemoryStream msRight)
		{
			msLeft.Seek(0,SeekOrigin.Begin);
			msRight.Seek(0,SeekOrigin.Begin);
			BinaryReader readL = new BinaryReader(msLeft);
			BinaryReader readR = new BinaryReader(msRight);
			FileStream fs = new FileStream(f.FullName,FileMode.Create);
			BinaryWriter wrtr = new BinaryWriter(fs);
			double dLen = msLeft.Length + msRight.Length;
			wrtr.Write('R');
			wrtr.Write('I');
			wrtr.Write('F');
			wrtr.Write('F');
			// 36 covers the bytes after this size field up to the samples: "WAVE" (4), the fmt
			// chunk header (8) and body (16), and the data chunk header (8). With 44100 samples
			// per channel dLen is 352800 and the size is 352836.
			int y = 36 + (int)dLen;
			wrtr.Write(y);
			wrtr.Write('W');
			wrtr.Write('A');
			wrtr.Write('V');
			wrtr.Write('E');
			wrtr.Write('f');
			wrtr.Write('m');
			wrtr.Write('t');
			wrtr.Write(' ');
			// Length of the fmt chunk body: format tag, channel count, rate, byte rate, block
			// align and bits per sample.
			wrtr.Write(16);
			Wave.WAVEFORMATEX fmt = new Wave.WAVEFORMATEX();
			fmt.nSamplesPerSec = (uint)SampleRate;
			fmt.wBitsPerSample = 32;
			fmt.nChannels = 2;
			// Two channels of 4 bytes make an 8-byte frame; at 44100 Hz the byte rate is 352800.
			fmt.nBlockAlign = (ushort)(2 * fmt.wBitsPerSample / 8);
			fmt.nAvgBytesPerSec = fmt.nBlockAlign * fmt.nSamplesPerSec;
			// The IEEE float format tag, matching the Single values written below.
			fmt.wFormatTag = Wave.WAVE_FORMAT_IEEE_FLOAT;
			wrtr.Write(fmt.wFormatTag);
			wrtr.Write(fmt.nChannels);
			wrtr.Write(fmt.nSamplesPerSec);
			wrtr.Write(fmt.nAvgBytesPerSec);
			wrtr.Write(fmt.nBlockAlign);
			wrtr.Write(fmt.wBitsPerSample);
			wrtr.Write('d');
			wrtr.Write('a');
			wrtr.Write('t');
			wrtr.Write('a');
			wrtr.Write((int)dLen);
			int output;
			// Pair count comes from the left stream; a float is also 4 bytes, so dLen above equals
			// the bytes written by this loop.
			int Len = (int)(msLeft.Length / 4);
			float f32,f32_2;
			for(int i=0;i<Len;i++)
			{
				y = readL.ReadInt32();
				output = readR.ReadInt32();
				f32 = Convert32IntTo32IEEE(y);
				f32_2 = Convert32IntTo32IEEE(output);
				wrtr.Write(f32);
				wrtr.Write(f32_2);
			}
			fs.Flush();
			fs.Close();
			// Both inputs are rewound so the caller can read them again.
			msLeft.Seek(0,SeekOrigin.Begin);
			msRight.Seek(0,SeekOrigin.Begin);
		}
		/// <summary>
		/// Same header layout as Write32BitWave with 24-bit integer PCM. dLen is three quarters of
		/// the input bytes because each 4-byte sample is stored in 3 bytes: 2 × 44100 samples give
		/// 264600 data bytes.
		/// </summary>
		private void Write24BitWave(FileInfo f,MemoryStream msLeft,MemoryStream msRight)
		{
			msLeft.Seek(0,SeekOrigin.Begin);
			msRight.Seek(0,SeekOrigin.Begin);
			BinaryReader readL = new BinaryReader(msLeft);
			BinaryReader readR = new BinaryReader(msRight);
			FileStream fs = new FileStream(f.FullName,FileMode.Create);
			BinaryWriter wrtr = new BinaryWriter(fs);
			double dLen = msLeft.Length*0.75  + msRight.Length*0.75;

			wrtr.Write('R');
			wrtr.Write('I');
			wrtr.Write('F');
			wrtr.Write('F');
			int riffSize = 36 + (int)dLen;
			wrtr.Write(riffSize);
			wrtr.Write('W');
			wrtr.Write('A');
			wrtr.Write('V');
			wrtr.Write('E');
			wrtr.Write('f');
			wrtr.Write('m');
			wrtr.Write('t');
			wrtr.Write(' ');
			wrtr.Write(16);
			Wave.WAVEFORMATEX fmt = new Wave.WAVEFORMATEX();
			fmt.nSamplesPerSec = (uint)SampleRate;
			fmt.wBitsPerSample = 24;
			fmt.nChannels = 2;
			// 2 × 24 / 8 = 6 bytes per frame.
			fmt.nBlockAlign = (ushort)(2 * fmt.wBitsPerSample / 8);
			fmt.nAvgBytesPerSec = fmt.nBlockAlign * fmt.nSamplesPerSec;
			fmt.wFormatTag = 1;
			wrtr.Write(fmt.wFormatTag);
			wrtr.Write(fmt.nChannels);
			wrtr.Write(fmt.nSamplesPerSec);
			wrtr.Write(fmt.nAvgBytesPerSec);
			wrtr.Write(fmt.nBlockAlign);
			wrtr.Write(fmt.wBitsPerSample);
			wrtr.Write('d');
			wrtr.Write('a');
			wrtr.Write('t');
			wrtr.Write('a');
			wrtr.Write((int)dLen);
			int output,output2;
			int Len = (int)(msLeft.Length / 4);
			for(int i=0;i<Len;i++)
			{
				// Each converted sample is written as four little-endian bytes and the position
				// backed up one, so the next write overwrites the high byte. A converted value
				// lies within ±Max24, so that high byte is only sign extension: −100 is 9C FF FF
				// FF and keeps 9C FF FF.
				output = readL.ReadInt32();
				output2 = readR.ReadInt32();
				output = Convert32To24(output);
				output2 = Convert32To24(output2);
				wrtr.Write(output);
				fs.Position -= 1;
				wrtr.Write(output2);
				fs.Position -= 1;
			}
			// After the last back-up, the position sits on the leftover high byte, which is cut off.
			fs.SetLength(fs.Position);
			fs.Flush();
			fs.Close();
			msLeft.Seek(0,SeekOrigin.Begin);
			msRight.Seek(0,SeekOrigin.Begin);
		}

		/// <summary>
		/// Same layout at 16 bits: the data size is half the input bytes, and each sample is
		/// narrowed by Convert32To16 and written as a 2-byte short, left then right.
		/// </summary>
		private void Write16BitWave(FileInfo f,MemoryStream msLeft,MemoryStream msRight)
		{
			msLeft.Seek(0,SeekOrigin.Begin);
			msRight.Seek(0,SeekOrigin.Begin);
			BinaryReader readL = new BinaryReader(msLeft);
			BinaryReader readR = new BinaryReader(msRight);
			FileStream fs = new FileStream(f.FullName,FileMode.Create);
			BinaryWriter wrtr = new BinaryWriter(fs);
			double dLen = msLeft.Length*0.5  + msRight.Length*0.5;

			wrtr.Write('R');
			wrtr.Write('I');
			wrtr.Write('F');
			wrtr.Write('F');
			int y = 36 + (int)dLen;
			wrtr.Write(y);
			wrtr.Write('W');
			wrtr.Write('A');
			wrtr.Write('V');
			wrtr.Write('E');
			wrtr.Write('f');
			wrtr.Write('m');
			wrtr.Write('t');
			wrtr.Write(' ');
			wrtr.Write(16);
			Wave.WAVEFORMATEX fmt = new Wave.WAVEFORMATEX();
			fmt.nSamplesPerSec = (uint)SampleRate;
			fmt.wBitsPerSample = 16;
			fmt.nChannels = 2;
			fmt.nBlockAlign = (ushort)(2 * fmt.wBitsPerSample / 8);
			fmt.nAvgBytesPerSec = fmt.nBlockAlign * fmt.nSamplesPerSec;
			fmt.wFormatTag = 1;
			wrtr.Write(fmt.wFormatTag);
			wrtr.Write(fmt.nChannels);
			wrtr.Write(fmt.nSamplesPerSec);
			wrtr.Write(fmt.nAvgBytesPerSec);
			wrtr.Write(fmt.nBlockAlign);
			wrtr.Write(fmt.wBitsPerSample);
			wrtr.Write('d');
			wrtr.Write('a');
			wrtr.Write('t');
			wrtr.Write('a');
			wrtr.Write((int)dLen);
			int output;
			int Len = (int)(msLeft.Length / 4);
			for(int i=0;i<Len;i++)
			{
				y = readL.ReadInt32();
				output = readR.ReadInt32();
				wrtr.Write(Convert32To16(y));
				wrtr.Write(Convert32To16(output));
			}
			fs.Flush();
			fs.Close();
			msLeft.Seek(0,SeekOrigin.Begin);
			msRight.Seek(0,SeekOrigin.Begin);
		}
		
		/// <summary>
		/// Writes one stream as a mono 24-bit file, packing samples into msTemp with the same
		/// write-then-back-up step as Write24BitWave. Exceptions reach the caller; on success the
		/// input is rewound.
		/// </summary>
		public void WriteMono24BitWave(FileInfo f,MemoryStream ms)
		{
			ms.Seek(0,SeekOrigin.Begin);
			BinaryReader read = new BinaryReader(ms);
			FileStream fs = new FileStream(f.FullName,FileMode.Create);
			BinaryWriter wrtr = new BinaryWriter(fs);
			double dLen = ms.Length*0.75;

			wrtr.Write('R');
			wrtr.Write('I');
			wrtr.Write('F');
			wrtr.Write('F');
			int y = 36 + (int)dLen;
			wrtr.Write(y);
			wrtr.Write('W');
			wrtr.Write('A');
			wrtr.Write('V');
			wrtr.Write('E');
			wrtr.Write('f');
			wrtr.Write('m');
			wrtr.Write('t');
			wrtr.Write(' ');
			wrtr.Write(16);
			Wave.WAVEFORMATEX fmt = new Wave.WAVEFORMATEX();
			fmt.nSamplesPerSec = (uint)SampleRate;
			fmt.wBitsPerSample = 24;
			fmt.nChannels = 1;
			fmt.nBlockAlign = 3;
			fmt.nAvgBytesPerSec = fmt.nBlockAlign * fmt.nSamplesPerSec;
			fmt.wFormatTag = 1;
			wrtr.Write(fmt.wFormatTag);
			wrtr.Write(fmt.nChannels);
			wrtr.Write(fmt.nSamplesPerSec);
			wrtr.Write(fmt.nAvgBytesPerSec);
			wrtr.Write(fmt.nBlockAlign);
			wrtr.Write(fmt.wBitsPerSample);
			wrtr.Write('d');
			wrtr.Write('a');
			wrtr.Write('t');
			wrtr.Write('a');
			wrtr.Write((int)dLen);
			int Len = (int)(ms.Length / 4);
			// Len is a sample count used only as initial capacity; msTemp grows to 3 bytes per
			// sample as needed.
			MemoryStream msTemp = new MemoryStream(Len);
			BinaryWriter bwTemp = new BinaryWriter(msTemp);
			for(int i=0;i<Len;i++)
			{
				y = read.ReadInt32();
				y = Convert32To24(y);
				bwTemp.Write(y);
				msTemp.Position -= 1;
			}
			// GetBuffer can return more bytes than were written, so the count is bounded by
			// Position, which after the last back-up is 3 × Len and leaves out the final spare
			// high byte.
			wrtr.Write(msTemp.GetBuffer(),0,(int)msTemp.Position);
			msTemp.Flush();
			msTemp.Close();
			bwTemp.Close();

			fs.Flush();
			fs.Close();
			ms.Seek(0,SeekOrigin.Begin);
		}
		/// <summary>
		/// Mono 16-bit counterpart: each 32-bit sample becomes a short in msTemp, and its 2 × Len
		/// written bytes are copied after the header.
		/// </summary>
		public void WriteMono16BitWave(FileInfo f,MemoryStream ms)
		{
			ms.Seek(0,SeekOrigin.Begin);
			BinaryReader read = new BinaryReader(ms);
			FileStream fs = new FileStream(f.FullName,FileMode.Create);
			BinaryWriter wrtr = new BinaryWriter(fs);
			double dLen = ms.Length*0.5;

			wrtr.Write('R');
			wrtr.Write('I');
			wrtr.Write('F');
			wrtr.Write('F');
			int y = 36 + (int)dLen;
			wrtr.Write(y);
			wrtr.Write('W');
			wrtr.Write('A');
			wrtr.Write('V');
			wrtr.Write('E');
			wrtr.Write('f');
			wrtr.Write('m');
			wrtr.Write('t');
			wrtr.Write(' ');
			wrtr.Write(16);
			Wave.WAVEFORMATEX fmt = new Wave.WAVEFORMATEX();
			fmt.nSamplesPerSec = (uint)SampleRate;
			fmt.wBitsPerSample = 16;
			fmt.nChannels = 1;
			fmt.nBlockAlign = 2;
			fmt.nAvgBytesPerSec = fmt.nBlockAlign * fmt.nSamplesPerSec;
			fmt.wFormatTag = 1;
			wrtr.Write(fmt.wFormatTag);
			wrtr.Write(fmt.nChannels);
			wrtr.Write(fmt.nSamplesPerSec);
			wrtr.Write(fmt.nAvgBytesPerSec);
			wrtr.Write(fmt.nBlockAlign);
			wrtr.Write(fmt.wBitsPerSample);
			wrtr.Write('d');
			wrtr.Write('a');
			wrtr.Write('t');
			wrtr.Write('a');
			wrtr.Write((int)dLen);
			int Len = (int)(ms.Length / 4);
			MemoryStream msTemp = new MemoryStream(Len);
			BinaryWriter bwTemp = new BinaryWriter(msTemp);
			for(int i=0;i<Len;i++)
			{
				y = read.ReadInt32();
				bwTemp.Write(Convert32To16(y));
			}
			wrtr.Write(msTemp.GetBuffer(),0,(int)msTemp.Position);
			msTemp.Flush();
			msTemp.Close();
			bwTemp.Close();

			fs.Flush();
			fs.Close();
			ms.Seek(0,SeekOrigin.Begin);
		}
		/// <summary>
		/// Rescales by the ratio of full-scale values and truncates toward zero: 32767 maps to
		/// 2147483647 and 0 stays 0.
		/// </summary>
		private int Convert16To32(short n)
		{
			double y = (double)n/Max16;
			int num = (int)(y * Max32);
			return num;
		}
		/// <summary>
		/// Inverse of Convert16To32; truncation means a round trip can land one step lower: 1
		/// becomes 65538 and comes back as 0.
		/// </summary>
		private short Convert32To16(int n)
		{
			double y = (double)n/Max32;
			short samp = (short)(y*Max16);
			return samp;
        }
        /// <summary>
        /// Same scaling for 24-bit values: 8388607 maps to 2147483647 and −1 to −256.
        /// </summary>
        private int Convert24To32(int n)
        {
            double y = (double)n / Max24;
            int samp = (int)(y * Max32);
            return samp;
        }
        /// <summary>
        /// Inverse scaling with truncation toward zero: −256 comes back as 0, since −0.99999988
        /// truncates to zero.
        /// </summary>
        private int Convert32To24(int n)
        {
            double y = (double)n / Max32;
            int samp = (int)(y * Max24);
            return samp;
        }
		/// <summary>
		/// Divides by Max32, so 32-bit full scale becomes 1.0f and results lie in about −1..1.
		/// </summary>
		private float Convert32IntTo32IEEE(int n)
		{
			float num = (float)((double)n/Max32);
			return num;
		}
		private int Convert16To24(short n)
		{
			double y = (double)n/Max16;
			int num = (int)((y * Max24)/2.0);
			return num;
		}

        /// <summary>
        /// Returns a new stream scaled so that the RMS of the nonzero samples equals Level; zeros
        /// are left out of both sum and count, so silence does not lower the measured RMS. Samples
        /// 0, 3, −4 give mean square 25/2 = 12.5 and RMS ≈ 3.536; Level 1000 then gives gain ≈
        /// 282.8 and output 0, 848, −1131.
        /// </summary>
        public MemoryStream SetRmsLevel(MemoryStream ms,int Level)
        {
            ms.Seek(0,SeekOrigin.Begin);
            BinaryReader rdr = new BinaryReader(ms);
            double n;
            double tempSum = 0.0;
            double meanSquare = 0.0;
            double dCounter = 0.0;
            double max = 0.0;
            double rms = 0.0;
            int i = 0;
            
            while(i<((ms.Length)/4))
            {
                n = rdr.ReadInt32();
                if(n == 0)
                {
                    // do nothing
                }
                else
                {
                    dCounter++;
                    // n is a double, so squaring a full-scale sample does not overflow.
                    tempSum += (n* n);
                    if(n!=0)
                        n = Math.Abs(n);
                    if(n > max)
                        max = n;
                }
                i++;
            }
            ms.Seek(0,SeekOrigin.Begin);
            // If every sample is zero, dCounter is 0 and this divides 0 by 0, so the gain below is 0.
            meanSquare = tempSum/dCounter;
            rms = Math.Sqrt(meanSquare);

            i=0;
            int n2=0;
            // The result goes to a new stream sized like the input; the input's bytes are not
            // changed.
            MemoryStream ms2 = new MemoryStream((int)ms.Length);
            BinaryWriter writer = new BinaryWriter(ms2);
            double gain = rms > 0 ? Level/rms : 0;
            for(i=0;i<((ms.Length)/4);i++)
            {
                n2 = rdr.ReadInt32();

                // The cast truncates each scaled sample toward zero.
                n2 = (int)(n2 * gain);
                writer.Write(n2);
            }
            ms2.Seek(0,SeekOrigin.Begin);
            return ms2;
        }
        /// <summary>
        /// Returns a new stream scaled so that the largest absolute sample equals Level, and leaves
        /// the input rewound. An all-zero input leaves max at 0 and stays silent.
        /// </summary>
        public MemoryStream SetPeakLevel(MemoryStream ms,int Level)
        {
            ms.Seek(0,SeekOrigin.Begin);
            BinaryReader rdr = new BinaryReader(ms);
            double n;
            double max = 0.0;
            int i=0;
            while(i<((ms.Length)/4))
            {
                n = rdr.ReadInt32();
                if(n == 0)
                {
                    // do nothing
                }
                else
                {
                    if(n!=0)
                        n = Math.Abs(n);
                    if(n > max)
                        max = n;
                }
                i++;
            }
            ms.Seek(0,SeekOrigin.Begin);
            i=0;
            int n2=0;
            MemoryStream ms2 = new MemoryStream((int)ms.Length);
            BinaryWriter writer = new BinaryWriter(ms2);
            // Peak 4 with Level 1000 gives gain 250, so −3 becomes −750 and 4 becomes 1000.
            double gain = max > 0 ? Level/max : 0;
            for(i=0;i<((ms.Length)/4);i++)
            {
                n2 = rdr.ReadInt32();
                n2 = (int)(n2 * gain);
                writer.Write(n2);
            }
            ms2.Seek(0,SeekOrigin.Begin);
            return ms2;
        }

        /// <summary>
        /// Reports the shared static rate, set by the most recent constructor call.
        /// </summary>
        public double GetSampleRate()
		{
            return SampleRate;
        }

		/// <summary>
		/// Both takes the next value, 3. Read16, Read24 and Read32 test it to choose which channels
		/// keep samples and which get zeros.
		/// </summary>
		public enum Ears{Left=1,Right=2,Both}
	}
}
