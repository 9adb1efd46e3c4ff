using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quavoza.ARSCLib;
using Quavoza.Production;
using Xunit;
using MainMenu = Quavoza.Production.MainMenu;

namespace Quavoza.Tests
{
	public class SessionTests
	{
		static string[] Lines(string log)
		{
			return log.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
		}

		[Fact]
		public void ADefinitionFileIsReadKeyByKey()
		{
			using (Session s = new Session())
			{
				string games = Path.Combine(s.Dir, "games") + "/";
				Directory.CreateDirectory(games);
				GameTests.Write(games, "stars", "ZAP", 1);
				s.Define("AmplificationType: PEAK", "PresentationLevel: 65", "NumOfPresentations: 2", "ShowGames: 1",
					"FeedbackDirectory: " + games, "FeedbackFile: stars", "FeedbackFile: missing", "MFile: Halve",
					"TimeToRecord: 3000", "WriteBits: 16", "RandomizeStim: 1", "RandomizeFeedback: 1",
					"AddStimToResponse: 1", "NoiseFile: " + s.Dir + "/Noise.wav", "NoiseLevel: 50", "NoiseOffset: 500",
					"PrefixNumToResponseFile: 1", "PlayLRPair: 1", "Colour: blue");
				Definitions d = Ui.Get<Definitions>(s.Main, "def");
				Assert.Equal(s.Source, d.source.FullName);
				Assert.Equal(s.Dest, d.dest.FullName);
				Assert.Equal(games, d.games.FullName);
				Assert.Equal(new object[] { "stars", "missing" }, d.listGames.ToArray());
				Assert.Equal(new object[] { "peak", "halve", s.Dir + "/noise.wav" }, new object[] { d.AmpType, d.mfile, d.noiseFile });
				Assert.Equal(new[] { 65, 2, 3000, 32, 50, 500 }, new[] { d.Level, d.Reps, d.milliseconds, d.WriteBits, d.noiseLevel, d.noiseOffset });
				Assert.True(d.bGames && d.bRandomizeStim && d.bRandomizeFeedback && d.bAppendToOriginal && d.bPrefixNumToResponseFile && d.bPlayLRPair);
				Assert.Equal("MFile: halve", Ui.Get<StatusBarPanel>(s.Main, "statusBarMFile").Text);
				Assert.Equal(new[] { "Unable to find Parameter colour!", "Feedback file " + games + "missing.txt does not exist!" }, s.Dialogs.Said);
			}
		}

		[Fact]
		public void TheStimulusListFollowsRepsOrderAndPairs()
		{
			using (Session s = new Session())
			{
				foreach (string name in new[] { "a-L.wav", "a-R.wav", "b-L.wav", "b-R.wav" })
					File.WriteAllText(Path.Combine(s.Source, name), "");
				Func<string[]> list = () =>
				{
					Ui.Call(s.Main, "PrepareStimList");
					return Ui.Get<ArrayList>(s.Main, "listStims").Cast<FileInfo>().Select(f => f.Name).ToArray();
				};
				s.Define("NumOfPresentations: 2");
				string[] twice = list();
				Assert.Equal(new[] { "a-L.wav", "a-R.wav", "b-L.wav", "b-R.wav" }, twice.Take(4).OrderBy(n => n));
				Assert.Equal(twice.Take(4), twice.Skip(4));
				s.Define("NumOfPresentations: 3", "RandomizeStim: 1", "PlayLRPair: 1");
				string[] random = list();
				Assert.Equal(new[] { "a-L.wav", "a-L.wav", "a-L.wav", "b-L.wav", "b-L.wav", "b-L.wav" }, random.OrderBy(n => n));
			}
		}

		[Fact]
		public void StartChecksTheSubjectAndTheFolders()
		{
			using (Session s = new Session())
			{
				s.Define("NumOfPresentations: 1");
				s.Toolbar("toolBarStart");
				s.Subject("ab");
				Directory.Delete(s.Source);
				s.Toolbar("toolBarStart");
				Assert.Equal(new[] { "Please enter the subjects name or initials!", "No source folder, or folder not found!" }, s.Dialogs.Said);
			}
		}
	}
}
