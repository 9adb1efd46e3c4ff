using System;
using System.Drawing;
using System.IO;
using System.Linq;
using StarGame;
using Xunit;

namespace Quavoza.Tests
{
	public class GameTests
	{
		/// <summary>Writes a game file with pictures of its own, as ValidateGames reads them.</summary>
		public static void Write(string dir, string name, string type, int pictures)
		{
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

		[Theory]
		[InlineData("SLIDESHOW", 3, 3)]
		[InlineData("REVEAL", 1, 9)]
		[InlineData("ZAP", 1, 10)]
		[InlineData("DOT_TO_DOT", 2, 10)]
		public void EachGameStepsToItsEnd(string type, int pictures, int steps)
		{
			string dir = Ui.TempDir();
			Write(dir, "g", type, pictures);
			Game game = new Game(Path.Combine(dir, "g.txt"), true);
			Assert.Equal(pictures, game.Pictures.Count);
			Assert.Equal(Enumerable.Range(0, 9), game.Order.OrderBy(t => t));
			for (int i = 1; i <= steps; i++)
			{
				Assert.False(game.Over);
				Assert.True(game.Step());
				Assert.Equal(i, game.Progress);
			}
			Assert.True(game.Over);
			Assert.False(game.Step());
			Directory.Delete(dir, true);
		}
	}
}
