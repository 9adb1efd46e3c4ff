using System;
using System.IO;
using System.Drawing;
using System.Collections;

namespace StarGame
{
	/// <summary>
	/// The rules of a feedback game, without drawing.  A game file names the type on its first
	/// line and picture files on the next lines; text after ';' is a comment.  Each step of a game
	/// wins a point and shows more of its picture; the game is over when the picture is complete.
	/// </summary>
	public class Game
	{
		public const int Grid = 3;		// REVEAL: the picture is under Grid x Grid tiles
		public const int Zaps = 10;		// ZAP: zaps in a game
		public const int Strips = 10;	// DOT_TO_DOT: strips of the finished drawing

		public string Type;
		public ArrayList Pictures = new ArrayList();
		/// <summary>Steps taken: pictures shown, tiles uncovered, zaps or strips.</summary>
		public int Progress = 0;
		/// <summary>REVEAL: the tiles in the order they are uncovered.</summary>
		public int[] Order;
		/// <summary>ZAP: where the picture is, as fractions of the free room across and down.</summary>
		public PointF Place = new PointF(0, 0);
		private bool randomize;
		private Random rand = new Random();

		public Game(string file, bool randomize)
		{
			this.randomize = randomize;
			StreamReader sr = new StreamReader(file);
			try
			{
				Type = Parse(sr.ReadLine());
				string line = Parse(sr.ReadLine());
				while (line.Length > 0)
				{
					Pictures.Add(Image.FromFile(line));
					line = Parse(sr.ReadLine());
				}
			}
			finally
			{
				sr.Close();
			}
			int need = Type == "DOT_TO_DOT" ? 2 : 1;
			if (Type != "DOT_TO_DOT" && Type != "ZAP" && Type != "REVEAL" && Type != "SLIDESHOW")
				throw new Exception("Unrecognized game type: " + Type);
			if (Pictures.Count < need)
				throw new Exception("Too few pictures in game " + file);

			Order = new int[Grid * Grid];
			for (int i = 0; i < Order.Length; i++)
				Order[i] = i;
			if (randomize)
			{
				Shuffle(Order);
				if (Type == "SLIDESHOW")
				{
					object[] pictures = Pictures.ToArray();
					Shuffle(pictures);
					Pictures = new ArrayList(pictures);
				}
			}
		}

		private static string Parse(string line)
		{
			if (line == null)
				return "";
			int i = line.IndexOf(';');
			return (i >= 0 ? line.Substring(0, i) : line).Trim();
		}

		private void Shuffle<T>(T[] items)
		{
			for (int i = items.Length - 1; i > 0; i--)
			{
				int j = rand.Next(i + 1);
				T t = items[i];
				items[i] = items[j];
				items[j] = t;
			}
		}

		/// <summary>
		/// The steps that make the picture complete.
		/// </summary>
		public int Length
		{
			get
			{
				switch (Type)
				{
					case "SLIDESHOW": return Pictures.Count;
					case "REVEAL": return Order.Length;
					case "ZAP": return Zaps;
					default: return Strips;
				}
			}
		}

		public bool Over
		{
			get { return Progress >= Length; }
		}

		/// <summary>
		/// One step of the game; false once the game is over.
		/// </summary>
		public bool Step()
		{
			if (Over)
				return false;
			if (Type == "ZAP")
			{
				if (randomize)
					Place = new PointF((float)rand.NextDouble(), (float)rand.NextDouble());
				else
					Place = new PointF(Progress % 4 / 3f, Progress / 4 % 3 / 2f);
			}
			Progress++;
			return true;
		}
	}
}
