/*
 * Drives the main window the way a tester would and checks what the program leaves behind: the
 * parsed definition, the stimulus list, the dialog texts, the response wave files and the
 * subject's log. Each test builds a `Session`, writes a definition with `Define`, enters a
 * subject, then starts with the toolbar and steps through trials by clicking buttons. Private
 * fields and handlers are reached by name through `Ui`, and the modal dialogs the program opens
 * are answered and recorded by `Dialogs`. Tones are written with `Ui.Tone` and read back with
 * `Ui.Load`, and levels are judged by RMS and peak ratios.
 */
using System;
using System.Collections;
using System.Drawing;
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
		/// <summary>
		/// Splits the log on the platform newline, so the text after the last line break becomes a
		/// trailing empty entry.
		/// </summary>
		static string[] Lines(string log)
		{
			return log.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
		}

		[Fact]
		public void ADefinitionFileIsReadKeyByKey()
		{
			using (Session s = new Session())
			{
				// The trailing slash stays in the expected value because `d.games.FullName` is
				// compared with it as written.
				string games = Path.Combine(s.Dir, "games") + "/";
				Directory.CreateDirectory(games);
				Ui.GameFile(games, "stars", "ZAP", 1);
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
				// Text values come back lower-cased, including the noise file path, so `Noise.wav`
				// is expected as `noise.wav`.
				Assert.Equal(new object[] { "peak", "halve", s.Dir + "/noise.wav" }, new object[] { d.AmpType, d.mfile, d.noiseFile });
				Assert.Equal(new[] { 65, 2, 3000, 32, 50, 500 }, new[] { d.Level, d.Reps, d.milliseconds, d.WriteBits, d.noiseLevel, d.noiseOffset });
				// A feedback file is missing, so games are off.
				Assert.True(!d.bGames && d.bRandomizeStim && d.bRandomizeFeedback && d.bAppendToOriginal && d.bPrefixNumToResponseFile && d.bPlayLRPair);
				Assert.Equal("MFile: halve", Ui.Get<StatusBarPanel>(s.Main, "statusBarMFile").Text);
				// The unknown `Colour` key and the missing feedback file each raise one dialog, in
				// the order their lines appear.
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
				// Rebuilds `listStims` from the current definition on each call, so it can be run
				// again after `Define` replaces the settings.
				Func<string[]> list = () =>
				{
					Ui.Call(s.Main, "PrepareStimList");
					return Ui.Get<ArrayList>(s.Main, "listStims").Cast<FileInfo>().Select(f => f.Name).ToArray();
				};
				s.Define("NumOfPresentations: 2");
				string[] twice = list();
				// The first pass holds all four files in some order, and the second pass repeats
				// that order exactly.
				Assert.Equal(new[] { "a-L.wav", "a-R.wav", "b-L.wav", "b-R.wav" }, twice.Take(4).OrderBy(n => n));
				Assert.Equal(twice.Take(4), twice.Skip(4));
				s.Define("NumOfPresentations: 3", "RandomizeStim: 1", "PlayLRPair: 1");
				string[] random = list();
				// With `PlayLRPair` on, only the `-L` files are listed and each one stands for its
				// pair. With 3 presentations this gives 6 entries. Randomizing only changes their
				// order, so the entries are sorted before comparing.
				Assert.Equal(new[] { "a-L.wav", "a-L.wav", "a-L.wav", "b-L.wav", "b-L.wav", "b-L.wav" }, random.OrderBy(n => n));
			}
		}

		[Fact]
		public void StartChecksTheSubjectAndTheFolders()
		{
			using (Session s = new Session())
			{
				s.Define("NumOfPresentations: 1");
				// The first Start has no subject yet. The second has a subject but the source
				// folder has been deleted. Each fails with its own message.
				s.Toolbar("toolBarStart");
				s.Subject("ab");
				Directory.Delete(s.Source);
				s.Toolbar("toolBarStart");
				Assert.Equal(new[] { "Please enter the subjects name or initials!", "No source folder, or folder not found!" }, s.Dialogs.Said);
			}
		}

		[Fact]
		public void EachStartWritesIntoTheSubjectFolderOfTheDefinition()
		{
			using (Session s = new Session())
			{
				Ui.Tone(Path.Combine(s.Source, "word1.wav"), 8000, 100);
				s.Define("AmplificationType: rms", "PresentationLevel: 60", "NumOfPresentations: 1", "TimeToRecord: 300");
				s.Subject("ab");
				s.Toolbar("toolBarStart");
				// The second Start asks to confirm a new session and warns that the subject folder
				// exists. It then writes a second response, so the one-trial session yields files
				// numbered 1 and 2.
				s.Toolbar("toolBarStart");
				Assert.Equal(new[] { "Ready when you are...", "Starting new session. Are you sure?",
					"Destination folder already exists.\r\nData could be overwritten.  Continue?", "Ready when you are..." }, s.Dialogs.Said);
				Assert.Equal(new[] { "word1_ab1.wav", "word1_ab2.wav" }, Directory.GetFiles(s.Responses("ab"), "*.wav").Select(Path.GetFileName).OrderBy(n => n));
				// Each Start writes the subject's name as a line of the same log, so it appears
				// twice.
				Assert.Equal(2, Lines(s.Log("ab")).Count(l => l == "ab"));
				// All responses go into one folder named after the subject, and no other folder is
				// made under the destination.
				Assert.Equal(new[] { s.Responses("ab") }, Directory.GetDirectories(s.Dest, "*", SearchOption.AllDirectories));
			}
		}

		[Fact]
		public void NoiseLeadsThePeakLevelStimulusAndTheResponseFollowsIt()
		{
			// Sets the calibration to 93 dB. Noise at 63 is then 30 dB below full scale, and the
			// stimulus at 73 peaks 20 dB below, which is 0.1 of full scale.
			Ui.Calibration("93");
			using (Session s = new Session())
			{
				Ui.Tone(Path.Combine(s.Source, "word1.wav"), 8000, 200);
				Ui.Tone(Path.Combine(s.Dir, "noise.wav"), 3000, 300);
				s.Define("AmplificationType: peak", "PresentationLevel: 73", "NumOfPresentations: 1", "TimeToRecord: 500",
					"NoiseFile: " + s.Dir + "/noise.wav", "NoiseLevel: 63", "NoiseOffset: 100", "AddStimToResponse: 1",
					"PrefixNumToResponseFile: 1");
				s.Subject("ab");
				s.Toolbar("toolBarStart");
				int[] r = Ui.Load(Path.Combine(s.Responses("ab"), "000_word1_ab1.wav"));
				// 100 ms of noise, then 200 ms of stimulus and noise; the recording of it follows.
				int played = 13230;
				// Left then right channel, each holding what was played followed by the 500 ms
				// (22050-sample) recording, less one sample.
				Assert.Equal(2 * (played + 22050 - 1), r.Length);
				// The noise-only lead-in should have an RMS within 2% of 30 dB below the 32-bit
				// full scale.
				Assert.InRange(Ui.Rms(r.Take(4410)) / (int.MaxValue * Math.Pow(10, -30 / 20.0)), 0.98, 1.02);
				// The stimulus peak is about 0.1 of full scale, and the noise added on top can
				// lift it up to 45% higher.
				Assert.InRange(r.Skip(4410).Take(played - 4410).Max(Math.Abs) / (int.MaxValue * 0.1), 1, 1.45);
				// The recording is the played signal coming back, so each recorded sample must
				// match the sample `played` positions earlier within ±512.
				for (int i = 0; i < played - 1; i++)
					Assert.InRange(r[played + i] - r[i], -512, 512);
			}
		}

		/// <summary>Clicks the button once the status has shown for the given time.</summary>
		static void When(MainMenu main, string status, int ms, string button)
		{
			// A Windows Forms timer ticks on the test thread, and only while messages are pumped.
			// The click therefore lands during the program's own playback or recording.
			Timer t = new Timer();
			// `DateTime.MaxValue` marks that the status has not been seen yet. The wait is timed
			// from the first tick that shows it.
			DateTime since = DateTime.MaxValue;
			t.Interval = 20;
			t.Tick += delegate
			{
				if (Ui.Get<Label>(main, "lblStatus").Text != status)
					return;
				if (since == DateTime.MaxValue)
					since = DateTime.Now;
				if ((DateTime.Now - since).TotalMilliseconds < ms)
					return;
				// The timer is disposed before clicking, so each `When` fires exactly once.
				t.Dispose();
				Ui.Click(main, button);
			};
			t.Start();
		}

		[Fact]
		public void ScoringAndMovingThroughAreLogged()
		{
			using (Session s = new Session())
			{
				foreach (string name in new[] { "a", "b", "c", "d" })
					Ui.Tone(Path.Combine(s.Source, name + ".wav"), 8000, 100);
				s.Define("AmplificationType: rms", "PresentationLevel: 60", "NumOfPresentations: 1", "TimeToRecord: 200");
				s.Subject("ab");
				s.Toolbar("toolBarStart");
				string[] stims = Ui.Get<ArrayList>(s.Main, "listStims").Cast<FileInfo>().Select(f => f.Name).ToArray();
				TextBox response = Ui.Get<TextBox>(s.Main, "txtResponse");
				Action<string> enter = text =>
				{
					response.Text = text;
					Ui.Call(s.Main, "txtResponse_KeyUp", response, new KeyEventArgs(Keys.Return));
				};

				// Trial 0 is scored correct without a typed response, and its log line ends in `
				// 1`.
				Ui.Click(s.Main, "btnCorrect");
				Ui.Click(s.Main, "btnContinue");
				// An empty entry is rejected and the box turns orange-red. A later entry of `cat`
				// is then confirmed.
				enter("");
				Assert.Equal(Color.OrangeRed, response.BackColor);
				enter("cat");
				Ui.Click(s.Main, "btnConfirm");
				Ui.Click(s.Main, "btnContinue");
				Ui.Click(s.Main, "btnIncorrect");
				// Repeat after Incorrect logs stims[2] with ` 0` and plays it again. The repeat
				// records a second response, `_ab2`.
				Ui.Click(s.Main, "btnRepeat");
				response.Text = "dog";
				Ui.Click(s.Main, "btnNotSure");
				// With responses disabled, stims[3] is logged by name alone. The last Continue
				// ends the session, turning the button to Complete and disabling Repeat.
				Ui.Get<CheckBox>(s.Main, "chkEnableResponse").Checked = false;
				Ui.Click(s.Main, "btnContinue");
				Ui.Click(s.Main, "btnContinue");
				Assert.Equal("Complete", Ui.Get<Button>(s.Main, "btnContinue").Text);
				Assert.False(Ui.Get<Button>(s.Main, "btnRepeat").Enabled);

				// The first seven lines are the log's header. The final empty entry comes from the
				// trailing newline.
				Assert.Equal(new[] { stims[0] + "\t\t 1", stims[1] + "\t\tcat\t\t Confirm \t\t0", stims[2] + "\t\t 0",
					stims[2] + "\t\tdog\t\t Not Sure \t\t1", stims[3], "" }, Lines(s.Log("ab")).Skip(7));
				Assert.Equal(stims.Select(n => n.Replace(".wav", "_ab1.wav")).Concat(new[] { stims[2].Replace(".wav", "_ab2.wav") }).OrderBy(n => n),
					Directory.GetFiles(s.Responses("ab"), "*.wav").Select(Path.GetFileName).OrderBy(n => n));
			}
		}

		[Fact]
		public void StopResetAndStopAllEndWhatIsPlaying()
		{
			using (Session s = new Session())
			{
				foreach (string name in new[] { "a", "b", "c" })
					Ui.Tone(Path.Combine(s.Source, name + ".wav"), 8000, 1000);
				s.Define("AmplificationType: rms", "PresentationLevel: 60", "NumOfPresentations: 1", "TimeToRecord: 1000");
				s.Subject("ab");
				Ui.Get<CheckBox>(s.Main, "chkEnableResponse").Checked = false;
				// Recording is stopped 300 ms in, so the first response is expected to hold
				// between 100 and 600 ms per channel (4410 to 26460 samples).
				When(s.Main, "Recording", 300, "btnStop");
				s.Toolbar("toolBarStart");
				string[] stims = Ui.Get<ArrayList>(s.Main, "listStims").Cast<FileInfo>().Select(f => f.Name).ToArray();
				Func<int, int[]> response = trial => Ui.Load(Path.Combine(s.Responses("ab"), stims[trial].Replace(".wav", "_ab1.wav")));
				// Samples hold both channels, so halving gives samples per channel.
				Assert.InRange(response(0).Length / 2, 4410, 4410 * 6);

				When(s.Main, "Playing", 300, "btnReset");
				Ui.Click(s.Main, "btnContinue");
				// Reset 300 ms into playback still leaves a response with at least 200 ms of
				// non-zero samples.
				Assert.InRange(response(1).Count(v => v != 0) / 2, 4410 * 2, 4410 * 6);

				When(s.Main, "Playing", 200, "btnSOS");
				Ui.Click(s.Main, "btnContinue");
				// Stop All while playing saves no response for stims[2] and appends it to the end
				// of the list to be played again.
				Assert.False(File.Exists(Path.Combine(s.Responses("ab"), stims[2].Replace(".wav", "_ab1.wav"))));
				Assert.Equal(stims.Concat(new[] { stims[2] }), Ui.Get<ArrayList>(s.Main, "listStims").Cast<FileInfo>().Select(f => f.Name));
				Ui.Click(s.Main, "btnRepeat");
				// Repeat plays stims[2] in full, so its 1000 ms gives about 44100 non-zero samples
				// per channel.
				Assert.InRange(response(2).Count(v => v != 0) / 2, 43900, 44100);
				Ui.Click(s.Main, "btnContinue");
				Assert.True(File.Exists(Path.Combine(s.Responses("ab"), stims[2].Replace(".wav", "_ab2.wav"))));
				// Stop All between trials: the next trial is still recorded.
				Ui.Click(s.Main, "btnSOS");
				Ui.Click(s.Main, "btnContinue");
				Assert.True(File.Exists(Path.Combine(s.Responses("ab"), stims[2].Replace(".wav", "_ab3.wav"))));
			}
		}

		[Fact]
		public void FeedbackGamesStepWithTheTrials()
		{
			using (Session s = new Session())
			{
				string games = Path.Combine(s.Dir, "games") + "/";
				Directory.CreateDirectory(games);
				Ui.GameFile(games, "one", "SLIDESHOW", 1);
				Ui.GameFile(games, "two", "REVEAL", 1);
				foreach (string name in new[] { "a", "b", "c" })
					Ui.Tone(Path.Combine(s.Source, name + ".wav"), 8000, 100);
				s.Define("AmplificationType: rms", "PresentationLevel: 60", "NumOfPresentations: 1", "TimeToRecord: 100",
					"ShowGames: 1", "FeedbackDirectory: " + games, "FeedbackFile: one", "FeedbackFile: two");
				s.Subject("ab");
				Ui.Get<CheckBox>(s.Main, "chkEnableResponse").Checked = false;
				s.Toolbar("toolBarStart");
				// Two Continues after Start reach the third trial, where the second game file,
				// REVEAL, is shown. Its bar stands at 2 of 3, one step per trial.
				Ui.Click(s.Main, "btnContinue");
				Ui.Click(s.Main, "btnContinue");
				StarGame.GameForm gf = Ui.Get<StarGame.GameForm>(s.Main, "gf");
				StarGame.Game game = Ui.Get<StarGame.Game>(gf, "game");
				Assert.Equal(new object[] { "REVEAL", 1, 2, 3 }, new object[] { game.Type, game.Progress,
					Ui.Get<ProgressBar>(gf, "progress").Value, Ui.Get<ProgressBar>(gf, "progress").Maximum });
				Assert.True(gf.Visible);
				// The Game toolbar button toggles the game window off and on again.
				s.Toolbar("toolBarGame");
				Assert.False(gf.Visible);
				s.Toolbar("toolBarGame");
				Assert.True(gf.Visible);
			}
		}

		[Fact]
		public void AnMFileShapesEachStimulus()
		{
			using (Session s = new Session())
			{
				Ui.Tone(Path.Combine(s.Source, "word1.wav"), 8000, 200);
				// `MFile` names are looked up in the `data` folder next to the test binaries, set
				// here as the current directory.
				Directory.SetCurrentDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
				s.Subject("ab");
				s.Define("NumOfPresentations: 1", "TimeToRecord: 300", "MFile: nosuch");
				s.Toolbar("toolBarStart");
				// An MFile that cannot be found fails the shaping step, and the failure is
				// reported in a dialog.
				Assert.Contains("Error on Frequency Shaping", s.Dialogs.Said);
				s.Define("NumOfPresentations: 1", "TimeToRecord: 300", "MFile: halve");
				s.Toolbar("toolBarStart");
				int[] r = Ui.Load(Path.Combine(s.Responses("ab"), "word1_ab1.wav"));
				// The RMS of a 16-bit sine of amplitude 8000 scaled to 32 bits is 8000/32767 ×
				// int.MaxValue / √2. The `halve` file should bring the response to half of that.
				Assert.InRange(Ui.Rms(r) / (8000 / 32767.0 * int.MaxValue / Math.Sqrt(2)), 0.49, 0.51);
			}
		}

		[Fact]
		public void LeftAndRightFilesPlayAsThePair()
		{
			using (Session s = new Session())
			{
				Ui.Tone(Path.Combine(s.Source, "a-L.wav"), 8000, 200);
				Ui.Tone(Path.Combine(s.Source, "a-R.wav"), 4000, 200);
				Ui.Tone(Path.Combine(s.Source, "b-L.wav"), 8000, 200);
				Ui.Tone(Path.Combine(s.Source, "b-R.wav"), 4000, 400);
				s.Define("AmplificationType: rms", "PresentationLevel: 60", "NumOfPresentations: 1", "TimeToRecord: 100", "PlayLRPair: 1");
				s.Subject("ab");
				Ui.Get<CheckBox>(s.Main, "chkEnableResponse").Checked = false;
				SoundCard sc = Ui.Get<SoundCard>(s.Main, "sc");
				for (int trial = 0; trial < 2; trial++)
				{
					if (trial == 0)
						s.Toolbar("toolBarStart");
					else
						Ui.Click(s.Main, "btnContinue");
					// The card plays back what it last played: the pair as left and right.
					MemoryStream l, r;
					// Records 500 ms after each trial, so it captures the pair that was just
					// played back.
					sc.Record(out l, out r, 500);
					int[] left = Ui.Samples(l), right = Ui.Samples(r);
					bool longer = Ui.Get<Label>(s.Main, "lblCurrentStim").Text == "b-L.wav";
					// 200 ms is 8820 samples. The sine's exact zero crossings lower the non-zero
					// count slightly, hence the range from 8790.
					Assert.InRange(left.Count(v => v != 0), 8790, 8820);
					// `b-R.wav` is 400 ms, so the right channel has twice as many non-zero samples
					// when the pair is b.
					Assert.InRange(right.Count(v => v != 0), longer ? 17580 : 8790, longer ? 17640 : 8820);
					// The right files were written at amplitude 4000 against 8000 on the left, so
					// the level ratio is about 0.5.
					Assert.InRange(Ui.Rms(right) / Ui.Rms(left), 0.49, 0.51);
				}
				Ui.Click(s.Main, "btnContinue");
				// The log names only the left file of each pair. Sorting puts the trailing empty
				// entry first.
				Assert.Equal(new[] { "", "a-L.wav", "b-L.wav" }, Lines(s.Log("ab")).Skip(7).OrderBy(n => n));
			}
		}
	}
}
