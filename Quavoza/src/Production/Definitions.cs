/*
 * Holds the settings of a definition file in plain fields with no behaviour: until a reader fills
 * them in, they stay null, empty, zero or false, and listGames starts as an empty list, not null.
 */
using System;
using System.IO;
using System.Collections;

namespace Quavoza.Production
{
	/// <summary>
	/// The settings of a .prd definition file, as MainMenu.SetInitialValue reads them.
	/// </summary>
	public class Definitions
	{
		public DirectoryInfo source = null;
		public DirectoryInfo dest = null;
		public DirectoryInfo destFolder = null;
		public DirectoryInfo games = null;
		public string AmpType = "";
		public string mfile = "";
		public string noiseFile = "";
		public int Level;
		public int Reps;
		public int milliseconds;
		public int WriteBits;
		public int noiseLevel;
		public int noiseOffset;
		public bool bGames;
		public bool bRandomizeStim;
		public bool bRandomizeFeedback;
		public bool bAppendToOriginal;
		public bool bPrefixNumToResponseFile;
		public bool bPlayLRPair;
		public ArrayList listGames = new ArrayList();
	}
}
