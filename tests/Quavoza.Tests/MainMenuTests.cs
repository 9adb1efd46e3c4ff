/*
 * Drives the main window through its menus and toolbar: the start-up layout with the stored
 * calibration, one trial from definition to the written response and log, the calibration dialog's
 * play, stop and validation, and opening the definition file in an editor.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Quavoza.ARSCLib;
using Calibrate = Quavoza.Production.Calibrate;
using MainMenu = Quavoza.Production.MainMenu;
using SubjectData = Quavoza.Production.SubjectData;
using Xunit;

namespace Quavoza.Tests
{
	public class MainMenuTests
	{
		[Fact]
		public void StartShowsTheWindowWithTheStoredCalibration()
		{
			Ui.Calibration("91.5");
			using (MainMenu main = new MainMenu())
			{
				Ui.Pump(200);
				Assert.True(main.Visible);
				Assert.Equal(new[] { "Calibration", "Subject Data", "Definition File" },
					main.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
				Assert.Equal(7, Ui.Get<ToolBar>(main, "toolBar1").Buttons.Count);
				Assert.Equal(6, Ui.Get<ImageList>(main, "ToolBarImages").Images.Count);
				Assert.Equal("Calibration: 91.5dB", Ui.Get<StatusBarPanel>(main, "statusBarCalibration").Text);
				Assert.Equal("Left Channel", Ui.Get<GenericGraph.GGraph>(main, "graphL").title);
			}
		}

		[Fact]
		public void ATrialPlaysTheStimulusAtTheLevelAndWritesTheResponse()
		{
			Ui.Calibration("93.5");
			using (Session s = new Session())
			{
				Ui.Tone(Path.Combine(s.Source, "word1.wav"), 8000, 300);
				s.Define("AmplificationType: rms", "PresentationLevel: 73", "NumOfPresentations: 1", "TimeToRecord: 500");
				s.Subject("ab");
				s.Toolbar("toolBarStart");
				Assert.Equal(new[] { "Ready when you are..." }, s.Dialogs.Said);
				Assert.Equal("SoundCard: ARSC stand-in (loopback)", Ui.Get<StatusBarPanel>(s.Main, "sbpSoundcard").Text);
				int[] response = Ui.Load(Path.Combine(s.Responses("ab"), "word1_ab1.wav"));
				// 500 ms at 44100 Hz is 22050 samples per channel; the file must hold one fewer in
				// each of its two blocks, 2 × 22049 = 44098.
				Assert.Equal(2 * (44100 / 2 - 1), response.Length);
				// A level 20 dB below calibration scales by 10^(-20/20) = 0.1, so the RMS must be
				// within 1% of a tenth of int.MaxValue.
				Assert.InRange(Ui.Rms(response) / (int.MaxValue * Math.Pow(10, (73 - 93) / 20.0)), 0.99, 1.01);
				string[] log = s.Log("ab").Split(new[] { Environment.NewLine }, StringSplitOptions.None);
				// The log opens with a blank line, then the subject's name, group and ID, and ends
				// with the stimulus file that was played.
				Assert.Equal(new[] { "", "ab", "group1", "id7" }, log.Take(4));
				Assert.Equal("word1.wav", log.Last());
			}
		}
	
		[Fact]
		public void CalibrationPlaysAToneAndKeepsTheTypedLevel()
		{
			Ui.Calibration("80");
			using (Session s = new Session())
			{
				string shown = null;
				bool stayed = false;
				s.Dialogs.Answer = f =>
				{
					Calibrate c = f as Calibrate;
					if (c == null)
						return DialogResult.OK;
					TextBox level = Ui.Get<TextBox>(c, "txtLevel");
					shown = level.Text;
					// Queued so that the clicks run once the modal dialog is up. The Play click
					// returns only after the timer clicks Stop at 300 ms; "loud" must then fail to
					// parse and leave the dialog open before 93.5 is accepted.
					c.BeginInvoke((MethodInvoker)delegate
					{
						Timer stop = new Timer();
						stop.Interval = 300;
						stop.Tick += delegate { stop.Stop(); Ui.Click(c, "btnStop"); };
						stop.Start();
						Ui.Click(c, "btnPlay");
						level.Text = "loud";
						Ui.Click(c, "btnOK");
						stayed = c.Visible;
						level.Text = "93.5";
						Ui.Click(c, "btnOK");
					});
					return DialogResult.None;
				};
				Ui.Call(s.Main, "menuCalibration_Click", null, EventArgs.Empty);
				Assert.Equal("80", shown);
				Assert.True(stayed);
				Assert.Equal(new[] { "Please enter the level read on the meter, in dB." }, s.Dialogs.Said);
				Assert.Equal("Calibration: 93.5dB", Ui.Get<StatusBarPanel>(s.Main, "statusBarCalibration").Text);

				// The card plays back what it last played: a full-scale 1 kHz tone.
				SoundCard sc = Ui.Get<SoundCard>(s.Main, "sc");
				MemoryStream l, r;
				sc.Record(out l, out r, 200);
				// Skips the first 50 ms (2205 samples) and takes the next 100 ms, where a 1 kHz
				// tone gives about 200 sign changes.
				int[] tone = Ui.Samples(l).Skip(2205).Take(4410).ToArray();
				Assert.InRange(tone.Max(), int.MaxValue - 100000, int.MaxValue);
				Assert.InRange(tone.Zip(tone.Skip(1), (a, b) => a < 0 != b < 0).Count(x => x), 198, 202);
			}
			// A new window still shows 93.5, so the accepted level outlives the session.
			using (MainMenu again = new MainMenu())
				Assert.Equal("Calibration: 93.5dB", Ui.Get<StatusBarPanel>(again, "statusBarCalibration").Text);
		}

		[Fact]
		public void EditOpensTheDefinitionFileInTheEditor()
		{
			using (Session s = new Session())
			{
				string copy = Path.Combine(s.Dir, "edited.prd"), editor = Path.Combine(s.Dir, "editor");
				// The editor script copies the file it is given to edited.prd, so the copy shows
				// which file was opened.
				File.WriteAllText(editor, "#!/bin/sh\ncp \"$1\" " + copy + "\n");
				Process.Start("chmod", "+x " + editor).WaitForExit();
				Environment.SetEnvironmentVariable("VISUAL", editor);
				Environment.SetEnvironmentVariable("PATH", Ui.Repo("stubs/notepad") + ":" + Environment.GetEnvironmentVariable("PATH"));
				s.Define("NumOfPresentations: 1");
				Ui.Call(s.Main, "DefEdit_Click", null, EventArgs.Empty);
				// Waits up to 100 × 50 ms, which is 5 seconds, for the editor to write the copy.
				for (int i = 0; i < 100 && !File.Exists(copy); i++)
					Ui.Pump(50);
				Assert.Equal(File.ReadAllText(s.Prd), File.ReadAllText(copy));
			}
		}
	}
}
