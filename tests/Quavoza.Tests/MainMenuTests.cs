using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using MainMenu = Quavoza.Production.MainMenu;
using SubjectData = Quavoza.Production.SubjectData;
using Xunit;

namespace Quavoza.Tests
{
	public class MainMenuTests
	{
		static void Calibration(string db)
		{
			Registry.CurrentUser.CreateSubKey("HAL").CreateSubKey("ProductionCal").SetValue("CalDb", db);
		}

		[Fact]
		public void StartShowsTheWindowWithTheStoredCalibration()
		{
			Calibration("91.5");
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
			Calibration("93.5");
			using (Session s = new Session())
			{
				Ui.Tone(Path.Combine(s.Source, "word1.wav"), 8000, 300);
				s.Define("AmplificationType: rms", "PresentationLevel: 73", "NumOfPresentations: 1", "TimeToRecord: 500");
				s.Subject("ab");
				s.Toolbar("toolBarStart");
				Assert.Equal(new[] { "Ready when you are..." }, s.Dialogs.Said);
				Assert.Equal("SoundCard: ARSC stand-in (loopback)", Ui.Get<StatusBarPanel>(s.Main, "sbpSoundcard").Text);
				int[] response = Ui.Load(Path.Combine(s.Responses("ab"), "word1_ab1.wav"));
				Assert.Equal(2 * (44100 / 2 - 1), response.Length);
				Assert.InRange(Ui.Rms(response) / (int.MaxValue * Math.Pow(10, (73 - 93) / 20.0)), 0.99, 1.01);
				string[] log = s.Log("ab").Split(new[] { Environment.NewLine }, StringSplitOptions.None);
				Assert.Equal(new[] { "", "ab", "group1", "id7" }, log.Take(4));
				Assert.Equal("word1.wav", log.Last());
			}
		}
	}
}
