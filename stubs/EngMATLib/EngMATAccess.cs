// Stand-in for EngMATLib, the wrapper of the MATLAB engine (outside code that no registry
// serves): each command is handed on to GNU Octave's octave-cli, run in the program's working
// folder so that m-files there are found.
using System;
using System.Diagnostics;

namespace EngMATLib
{
	public class EngMATAccess
	{
		private int bufferSize;
		private string output = "";

		public EngMATAccess(int bufferSize)
		{
			this.bufferSize = bufferSize;
		}

		/// <summary>
		/// Runs the command; true when Octave succeeded.  Its output is kept up to bufferSize
		/// characters.
		/// </summary>
		public bool Evaluate(string command)
		{
			ProcessStartInfo psi = new ProcessStartInfo("octave-cli");
			psi.Arguments = "--no-gui --quiet --eval \"" + command.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			psi.WorkingDirectory = Environment.CurrentDirectory;
			psi.UseShellExecute = false;
			psi.RedirectStandardOutput = true;
			using (Process p = Process.Start(psi))
			{
				output = p.StandardOutput.ReadToEnd();
				if (output.Length > bufferSize)
					output = output.Substring(0, bufferSize);
				p.WaitForExit();
				return p.ExitCode == 0;
			}
		}

		public void Close()
		{
		}
	}
}
