using System;
using System.IO;
using System.Text;

namespace Quavoza.ARSCLib
{
	/// <summary>
	/// The wave file format that Generator reads and writes.
	/// </summary>
	public class Wave
	{
		public const int WAVE_FORMAT_IEEE_FLOAT = 3;

		/// <summary>
		/// The "fmt " chunk of a wave file, and the size of its "data" chunk.
		/// </summary>
		public class WAVEFORMATEX
		{
			public ushort wFormatTag;
			public ushort nChannels;
			public uint nSamplesPerSec;
			public uint nAvgBytesPerSec;
			public ushort nBlockAlign;
			public ushort wBitsPerSample;
			public uint dataLength;

			/// <summary>
			/// Goes to the start of the RIFF header.
			/// </summary>
			public void SeekTo(FileStream fs)
			{
				fs.Seek(0, SeekOrigin.Begin);
			}

			/// <summary>
			/// Walks the RIFF chunks, reads "fmt " and stops at the first sample of "data".
			/// </summary>
			public void Read(BinaryReader rdr)
			{
				if (Id(rdr) != "RIFF")
					throw new IOException("Not a RIFF file");
				rdr.ReadUInt32();
				if (Id(rdr) != "WAVE")
					throw new IOException("Not a wave file");
				while (true)
				{
					string id = Id(rdr);
					uint size = rdr.ReadUInt32();
					if (id == "data")
					{
						dataLength = size;
						return;
					}
					// Chunks are padded to an even size.
					long next = rdr.BaseStream.Position + size + (size & 1);
					if (id == "fmt ")
					{
						wFormatTag = rdr.ReadUInt16();
						nChannels = rdr.ReadUInt16();
						nSamplesPerSec = rdr.ReadUInt32();
						nAvgBytesPerSec = rdr.ReadUInt32();
						nBlockAlign = rdr.ReadUInt16();
						wBitsPerSample = rdr.ReadUInt16();
					}
					rdr.BaseStream.Position = next;
				}
			}

			private static string Id(BinaryReader rdr)
			{
				byte[] id = rdr.ReadBytes(4);
				if (id.Length < 4)
					throw new EndOfStreamException("No data chunk");
				return Encoding.ASCII.GetString(id);
			}
		}
	}
}
