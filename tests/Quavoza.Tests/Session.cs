using System;
using System.IO;
using System.Windows.Forms;
using MainMenu = Quavoza.Production.MainMenu;
using SubjectData = Quavoza.Production.SubjectData;

namespace Quavoza.Tests
{
	/// <summary>
	/// A session as a tester runs one: a stimulus folder, a .prd file, the subject and Start.
	/// </summary>
	public class Session : IDisposable
	{
		public string Dir = Ui.TempDir();
		public string Source, Dest, Prd;
		public MainMenu Main;
		public Dialogs Dialogs = new Dialogs();

		public Session()
		{
			Source = Path.Combine(Dir, "stim");
			Dest = Path.Combine(Dir, "out");
			Directory.CreateDirectory(Source);
			Directory.CreateDirectory(Dest);
			Prd = Path.Combine(Dir, "test.prd");
			Main = new MainMenu();
		}

		/// <summary>Writes the .prd (folders, then the lines given) and selects it, as DefSelect does.</summary>
		public void Define(params string[] lines)
		{
			File.WriteAllText(Prd, "% test session\nSourceFolder: " + Source + "\nDestinationFolder: " + Dest + "\n"
				+ string.Join("\n", lines) + "\n");
			Ui.Set(Main, "DefFile", new FileInfo(Prd));
			Ui.Call(Main, "ParseDefFile");
		}

		/// <summary>Fills the Subject Data dialog from the menu.</summary>
		public void Subject(string name)
		{
			Func<Form, DialogResult> answer = Dialogs.Answer;
			Dialogs.Answer = f =>
			{
				SubjectData sd = (SubjectData)f;
				sd.txtName.Text = name;
				sd.txtGroup.Text = "group1";
				sd.txtID.Text = "id7";
				return DialogResult.OK;
			};
			Ui.Call(Main, "menuSubjectData_Click", null, EventArgs.Empty);
			Dialogs.Answer = answer;
		}

		public void Toolbar(string button)
		{
			Ui.Call(Main, "toolBar1_ButtonClick", Ui.Get<ToolBar>(Main, "toolBar1"),
				new ToolBarButtonClickEventArgs(Ui.Get<ToolBarButton>(Main, button)));
		}

		public string Responses(string subject)
		{
			return Path.Combine(Dest, subject);
		}

		public string Log(string subject)
		{
			using (FileStream fs = new FileStream(Path.Combine(Dest, subject, subject + ".txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				return new StreamReader(fs).ReadToEnd();
		}

		public void Dispose()
		{
			Dialogs.Dispose();
			if (Main != null)
			{
				Main.Close();
				Main.Dispose();
			}
			Directory.Delete(Dir, true);
		}
	}
}
