/*
 * Steps a game of each type, read from g.txt, to its end. It checks the picture count, that Order
 * holds each of the nine tiles once even when shuffled, that Progress rises by one at each step,
 * and that Step fails once the game is Over.
 */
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
		[Theory]
		[InlineData("SLIDESHOW", 3, 3)]
		[InlineData("REVEAL", 1, 9)]
		[InlineData("ZAP", 1, 10)]
		[InlineData("DOT_TO_DOT", 2, 10)]
		public void EachGameStepsToItsEnd(string type, int pictures, int steps)
		{
			string dir = Ui.TempDir();
			Ui.GameFile(dir, "g", type, pictures);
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
