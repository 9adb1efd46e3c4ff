/*
 * Runs a listening session from a Windows form. The user picks a definition file, which is parsed
 * into a Definitions object. Start then builds a list of wave files from the definition's source
 * folder and plays each one through the sound card. After each stimulus it can record a response,
 * save it as a wave file in a per-subject folder, and log the operator's judgment in a text file.
 * Control flows StartRun → CheckEverything → PrepareStimList → Run; the form then waits for a
 * Correct/Incorrect or typed answer, and Continue calls DoContinue, which advances nStim and calls
 * Run again until the list is used up. Run and the button handlers share nStim, listStims, nCount,
 * nRepeatCount, sw, bSOS and bReset, so Run needs StartRun to have opened sw and built listStims
 * first.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using GenericGraph;
using Quavoza.ARSCLib;

namespace Quavoza.Production
{
	/// <summary>
	/// The form holds all session state; the trial loop in Run is entered only from the toolbar
	/// Start path, Repeat and Continue handlers.
	/// </summary>
	public class MainMenu : System.Windows.Forms.Form
	{
		/// <summary>
		/// Joined with VDATE to form the window title in the constructor.
		/// </summary>
		public const string VERSION = "Quavoza MIVERO Production V1.2";
		public const string VDATE = "02/24/2011";

		#region GUI Code

		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.ToolBar toolBar1;
		private System.Windows.Forms.StatusBar statusBar1;
		private System.Windows.Forms.ToolBarButton toolBarCalibrate;
		private System.Windows.Forms.ImageList ToolBarImages;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton toolBarStart;
		private System.Windows.Forms.ToolBarButton toolBarDefFile;
		private System.Windows.Forms.StatusBarPanel statusBarCalibration;
		private System.Windows.Forms.StatusBarPanel statusBarSubject;
		private System.Windows.Forms.StatusBarPanel statusBarDef;
		private System.Windows.Forms.MenuItem menuCalibration;
		private System.Windows.Forms.MenuItem menuSubjectData;
		private System.Windows.Forms.MenuItem menuDef;
		private System.Windows.Forms.MenuItem DefSelect;
		private System.Windows.Forms.MenuItem DefEdit;
		private System.Windows.Forms.ToolBarButton toolBarSubject;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.Label lblCurrentStim;
		private System.Windows.Forms.Label lblCurrentTrial;
		private System.Windows.Forms.Label lblTotalTrials;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Panel panel1;

		/// <summary>
		/// The label containing the RMS value.
		/// </summary>
		private System.Windows.Forms.Label lblLRms;

		/// <summary>
		/// The label containing the Peak value.
		/// </summary>
		private System.Windows.Forms.Label lblLPk;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Graph of the left recording channel drawn inside panel1; Display clears it and adds a
		/// fresh line before each plot.
		/// </summary>
		private GGraph graphL;
		/// <summary>
		/// Subtracted, after truncation to int, from the presentation and noise levels in StartRun;
		/// loaded by ReadRegistry and replaced by the calibration dialog, and 0 until then.
		/// </summary>
		public double calibrationDb = 0;
		public int MaxLevel;

		/// <summary>
		/// Subject dialog kept for the form's lifetime; its name box is used for the status bar,
		/// the subject folder, the log file name and each response file name.
		/// </summary>
		private SubjectData sd;
		/// <summary>
		/// Created in ParseDefFile whenever the definition names an mfile, and closed when the form
		/// closes or a new definition replaces it.
		/// </summary>
		private EngMATLib.EngMATAccess mat;

		public StarGame.Game game;
		private System.Windows.Forms.StatusBarPanel statusBarMFile;
		/// <summary>
		/// Null until a file is picked; CheckEverything refuses to start while it is null.
		/// </summary>
		private FileInfo DefFile = null;
		/// <summary>
		/// Replaced by a new Definitions on each parse, so a setting missing from the newly chosen
		/// file falls back to whatever Definitions' constructor sets.
		/// </summary>
		private Definitions def;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Button btnReset;
		private System.Windows.Forms.Button btnRepeat;
		private System.Windows.Forms.Button btnContinue;
		/// <summary>
		/// One FileInfo per trial, in play order, built by PrepareStimList; Stop All appends the
		/// current file again at the end.
		/// </summary>
		private System.Collections.ArrayList listStims;
		/// <summary>
		/// Zero-based index of the current trial in listStims; the screen shows nStim+1.
		/// </summary>
		private int nStim;
		/// <summary>
		/// Mirrors the Enable Response check box; when false, Continue is enabled as soon as a
		/// trial ends instead of waiting for an answer.
		/// </summary>
		private bool bEnableResponse = true;
		/// <summary>
		/// Target amplitude for the stimulus in Int32 full-scale units, computed in StartRun from
		/// the definition level and the calibration.
		/// </summary>
		private int BigInt;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton toolBarGame;
		/// <summary>
		/// Game window; null until the first SetupGame, and replaced rather than reused each time
		/// SetupGame runs.
		/// </summary>
		private StarGame.GameForm gf;
		/// <summary>
		/// The single sound card object for the form; StartRun opens it, and Repeat and Continue
		/// reopen it if Stop All or completion closed it.
		/// </summary>
		private Quavoza.ARSCLib.SoundCard sc = new Quavoza.ARSCLib.SoundCard();
		private System.Windows.Forms.Button btnSOS;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.CheckBox chkEnableResponse;
		private System.Windows.Forms.StatusBarPanel sbpSoundcard;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Button btnIncorrect;
		private System.Windows.Forms.Button btnCorrect;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.Button btnNotSure;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtResponse;
		private System.Windows.Forms.Button btnConfirm;

		/// <summary>
		/// Number appended to a response file name; Run increments it until the name is unused, and
		/// it is reset to 1 by Continue and after a Reset.
		/// </summary>
		int nCount = 1;
		/// <summary>
		/// Times Repeat was pressed for the current stimulus; written to the log by Not Sure and
		/// Confirm, and cleared by Continue.
		/// </summary>
		int nRepeatCount = 0;
		/// <summary>
		/// Index into def.listGames of the game now shown; StepGame wraps it to 0 after the last
		/// game.
		/// </summary>
		int nCurrentGame = 0;
		/// <summary>
		/// True from a confirmed Start until the list is finished or Stop All is pressed; while
		/// true, Start asks before beginning a new session.
		/// </summary>
		bool bRunning = false;
		/// <summary>
		/// Per-subject log opened in append mode by StartRun; each trial adds a line that the
		/// response handlers extend with tab-separated fields.
		/// </summary>
		StreamWriter sw = null;
		/// <summary>
		/// Set by Reset during a trial and consumed at the end of that trial in Run, which restarts
		/// nCount at 1.
		/// </summary>
		bool bReset = false;
		bool bSOS = false;
		/// <summary>
		/// Noise loaded and scaled once per session in StartRun, then mixed into every stimulus by
		/// Run.
		/// </summary>
		MemoryStream msNoise = null;

		public MainMenu()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// InitializeComponent runs first because ReadRegistry and Init write to status bar
			// panels it creates.
			WindowState = FormWindowState.Normal;

			this.Text = VERSION + " " + VDATE;

			this.ReadRegistry();

			Closing += new CancelEventHandler(MainMenu_Closing);

			//This sets the priority of the Production class to the highest
			//because there is speed-critical code here.
			System.Threading.Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
			
			// Set before any calibration or session code runs.
			MaxLevel = int.MaxValue;

			//--------------
			// Graphics:
			//--------------
			graphL = new GGraph();
			// Gives the graph its one blue line; Display later clears and re-adds it before each
			// plot.
			graphL.AddLine(Color.Blue);

			sd = new SubjectData();

			// The form has to be visible before InitGraphs, which reads the form size and maps the
			// panel to screen coordinates.
			this.Show();

			//We must initialize the graphs after showing the form.
			InitGraphs();
			Init();

			// Passing one empty stream as both channels draws the graph with no points before any
			// recording exists.
			MemoryStream ms = new MemoryStream();
			Display(ms, ms);
		
			panel1.Refresh();
			panel1.Show();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainMenu));
			this.mainMenu1 = new System.Windows.Forms.MainMenu(this.components);
			this.menuCalibration = new System.Windows.Forms.MenuItem();
			this.menuSubjectData = new System.Windows.Forms.MenuItem();
			this.menuDef = new System.Windows.Forms.MenuItem();
			this.DefSelect = new System.Windows.Forms.MenuItem();
			this.DefEdit = new System.Windows.Forms.MenuItem();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.toolBarCalibrate = new System.Windows.Forms.ToolBarButton();
			this.toolBarSubject = new System.Windows.Forms.ToolBarButton();
			this.toolBarDefFile = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.toolBarStart = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarGame = new System.Windows.Forms.ToolBarButton();
			this.ToolBarImages = new System.Windows.Forms.ImageList(this.components);
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarCalibration = new System.Windows.Forms.StatusBarPanel();
			this.statusBarSubject = new System.Windows.Forms.StatusBarPanel();
			this.statusBarDef = new System.Windows.Forms.StatusBarPanel();
			this.statusBarMFile = new System.Windows.Forms.StatusBarPanel();
			this.sbpSoundcard = new System.Windows.Forms.StatusBarPanel();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.lblStatus = new System.Windows.Forms.Label();
			this.lblCurrentStim = new System.Windows.Forms.Label();
			this.lblCurrentTrial = new System.Windows.Forms.Label();
			this.lblTotalTrials = new System.Windows.Forms.Label();
			this.lblLRms = new System.Windows.Forms.Label();
			this.lblLPk = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.panel1 = new System.Windows.Forms.Panel();
			this.btnStop = new System.Windows.Forms.Button();
			this.btnReset = new System.Windows.Forms.Button();
			this.btnRepeat = new System.Windows.Forms.Button();
			this.btnContinue = new System.Windows.Forms.Button();
			this.btnSOS = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.btnIncorrect = new System.Windows.Forms.Button();
			this.btnCorrect = new System.Windows.Forms.Button();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.btnConfirm = new System.Windows.Forms.Button();
			this.btnNotSure = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.txtResponse = new System.Windows.Forms.TextBox();
			this.chkEnableResponse = new System.Windows.Forms.CheckBox();

			((System.ComponentModel.ISupportInitialize)(this.statusBarCalibration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarSubject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDef)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarMFile)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSoundcard)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.menuCalibration,
																					  this.menuSubjectData,
																					  this.menuDef});
			// 
			// menuCalibration
			// 
			this.menuCalibration.Index = 0;
			this.menuCalibration.Text = "Calibration";
			this.menuCalibration.Click += new System.EventHandler(this.menuCalibration_Click);
			// 
			// menuSubjectData
			// 
			this.menuSubjectData.Index = 1;
			this.menuSubjectData.Text = "Subject Data";
			this.menuSubjectData.Click += new System.EventHandler(this.menuSubjectData_Click);
			// 
			// menuDef
			// 
			this.menuDef.Index = 2;
			this.menuDef.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					this.DefSelect,
																					this.DefEdit});
			this.menuDef.Text = "Definition File";
			// 
			// DefSelect
			// 
			this.DefSelect.Index = 0;
			this.DefSelect.Text = "Select .prd file";
			this.DefSelect.Click += new System.EventHandler(this.DefSelect_Click);
			// 
			// DefEdit
			// 
			this.DefEdit.Index = 1;
			this.DefEdit.Text = "Edit .prd file";
			this.DefEdit.Click += new System.EventHandler(this.DefEdit_Click);
			// 
			// toolBar1
			// 
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarCalibrate,
																						this.toolBarSubject,
																						this.toolBarDefFile,
																						this.toolBarButton3,
																						this.toolBarStart,
																						this.toolBarButton1,
																						this.toolBarGame});
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.ToolBarImages;
			this.toolBar1.Location = new System.Drawing.Point(0, 0);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(892, 28);
			this.toolBar1.TabIndex = 0;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// toolBarCalibrate
			// 
			this.toolBarCalibrate.ImageIndex = 0;
			this.toolBarCalibrate.Name = "toolBarCalibrate";
			this.toolBarCalibrate.ToolTipText = "Calibration";
			// 
			// toolBarSubject
			// 
			this.toolBarSubject.ImageIndex = 4;
			this.toolBarSubject.Name = "toolBarSubject";
			this.toolBarSubject.ToolTipText = "Subject Data";
			// 
			// toolBarDefFile
			// 
			this.toolBarDefFile.ImageIndex = 2;
			this.toolBarDefFile.Name = "toolBarDefFile";
			this.toolBarDefFile.ToolTipText = "Set Definition File";
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.Name = "toolBarButton3";
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarStart
			// 
			this.toolBarStart.ImageIndex = 3;
			this.toolBarStart.Name = "toolBarStart";
			this.toolBarStart.ToolTipText = "Start";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Name = "toolBarButton1";
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolBarGame
			// 
			this.toolBarGame.ImageIndex = 5;
			this.toolBarGame.Name = "toolBarGame";
			this.toolBarGame.ToolTipText = "Toggle Game";
			// 
			// ToolBarImages
			// 
			this.ToolBarImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ToolBarImages.ImageStream")));
			this.ToolBarImages.TransparentColor = System.Drawing.Color.Transparent;
			this.ToolBarImages.Images.SetKeyName(0, "");
			this.ToolBarImages.Images.SetKeyName(1, "");
			this.ToolBarImages.Images.SetKeyName(2, "");
			this.ToolBarImages.Images.SetKeyName(3, "");
			this.ToolBarImages.Images.SetKeyName(4, "");
			this.ToolBarImages.Images.SetKeyName(5, "");
			// 
			// statusBar1
			// 
			this.statusBar1.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.statusBar1.Location = new System.Drawing.Point(0, 523);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarCalibration,
																						  this.statusBarSubject,
																						  this.statusBarDef,
																						  this.statusBarMFile,
																						  this.sbpSoundcard});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(892, 22);
			this.statusBar1.TabIndex = 1;
			this.statusBar1.Text = "statusBar1";
			// 
			// statusBarCalibration
			// 
			this.statusBarCalibration.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarCalibration.Name = "statusBarCalibration";
			this.statusBarCalibration.Text = "Calibration:";
			this.statusBarCalibration.Width = 104;
			// 
			// statusBarSubject
			// 
			this.statusBarSubject.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarSubject.Name = "statusBarSubject";
			this.statusBarSubject.Text = "Subject:";
			this.statusBarSubject.Width = 74;
			// 
			// statusBarDef
			// 
			this.statusBarDef.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarDef.Name = "statusBarDef";
			this.statusBarDef.Text = ".def file:";
			this.statusBarDef.Width = 89;
			// 
			// statusBarMFile
			// 
			this.statusBarMFile.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
			this.statusBarMFile.Name = "statusBarMFile";
			this.statusBarMFile.Width = 10;
			// 
			// sbpSoundcard
			// 
			this.sbpSoundcard.Name = "sbpSoundcard";
			this.sbpSoundcard.Text = "SoundCard :";
			this.sbpSoundcard.Width = 350;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(4, 70);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "Total Trials:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(4, 102);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(72, 23);
			this.label4.TabIndex = 6;
			this.label4.Text = "Current Trial:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(4, 38);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(72, 23);
			this.label5.TabIndex = 7;
			this.label5.Text = "Current Stim:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(-2, 140);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 23);
			this.label6.TabIndex = 8;
			this.label6.Text = "Status:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblStatus
			// 
			this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblStatus.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblStatus.Location = new System.Drawing.Point(76, 140);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(128, 23);
			this.lblStatus.TabIndex = 12;
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblCurrentStim
			// 
			this.lblCurrentStim.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblCurrentStim.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCurrentStim.Location = new System.Drawing.Point(76, 31);
			this.lblCurrentStim.Name = "lblCurrentStim";
			this.lblCurrentStim.Size = new System.Drawing.Size(617, 30);
			this.lblCurrentStim.TabIndex = 11;
			this.lblCurrentStim.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblCurrentTrial
			// 
			this.lblCurrentTrial.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblCurrentTrial.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblCurrentTrial.Location = new System.Drawing.Point(76, 102);
			this.lblCurrentTrial.Name = "lblCurrentTrial";
			this.lblCurrentTrial.Size = new System.Drawing.Size(128, 23);
			this.lblCurrentTrial.TabIndex = 10;
			this.lblCurrentTrial.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblTotalTrials
			// 
			this.lblTotalTrials.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblTotalTrials.Font = new System.Drawing.Font("Courier New", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblTotalTrials.Location = new System.Drawing.Point(76, 70);
			this.lblTotalTrials.Name = "lblTotalTrials";
			this.lblTotalTrials.Size = new System.Drawing.Size(128, 23);
			this.lblTotalTrials.TabIndex = 9;
			this.lblTotalTrials.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblLRms
			// 
			this.lblLRms.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblLRms.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblLRms.Location = new System.Drawing.Point(41, 325);
			this.lblLRms.Name = "lblLRms";
			this.lblLRms.Size = new System.Drawing.Size(40, 23);
			this.lblLRms.TabIndex = 16;
			this.lblLRms.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblLPk
			// 
			this.lblLPk.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lblLPk.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lblLPk.Location = new System.Drawing.Point(41, 293);
			this.lblLPk.Name = "lblLPk";
			this.lblLPk.Size = new System.Drawing.Size(40, 23);
			this.lblLPk.TabIndex = 15;
			this.lblLPk.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(3, 324);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(32, 23);
			this.label9.TabIndex = 14;
			this.label9.Text = "RMS:";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(3, 292);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(32, 23);
			this.label10.TabIndex = 13;
			this.label10.Text = "PK:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.panel1.Location = new System.Drawing.Point(91, 293);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(704, 128);
			this.panel1.TabIndex = 21;
			// 
			// btnStop
			// 
			this.btnStop.Location = new System.Drawing.Point(252, 64);
			this.btnStop.Name = "btnStop";
			this.btnStop.Size = new System.Drawing.Size(96, 32);
			this.btnStop.TabIndex = 23;
			this.btnStop.Text = "STOP";
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnReset
			// 
			this.btnReset.Location = new System.Drawing.Point(252, 120);
			this.btnReset.Name = "btnReset";
			this.btnReset.Size = new System.Drawing.Size(96, 32);
			this.btnReset.TabIndex = 24;
			this.btnReset.Text = "Reset";
			this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
			// 
			// btnRepeat
			// 
			this.btnRepeat.Enabled = false;
			this.btnRepeat.Location = new System.Drawing.Point(482, 64);
			this.btnRepeat.Name = "btnRepeat";
			this.btnRepeat.Size = new System.Drawing.Size(96, 32);
			this.btnRepeat.TabIndex = 25;
			this.btnRepeat.Text = "Repeat";
			this.btnRepeat.Click += new System.EventHandler(this.btnRepeat_Click);
			// 
			// btnContinue
			// 
			this.btnContinue.Enabled = false;
			this.btnContinue.Location = new System.Drawing.Point(699, 131);
			this.btnContinue.Name = "btnContinue";
			this.btnContinue.Size = new System.Drawing.Size(96, 32);
			this.btnContinue.TabIndex = 26;
			this.btnContinue.Text = "Continue";
			this.btnContinue.Click += new System.EventHandler(this.btnContinue_Click);
			// 
			// btnSOS
			// 
			this.btnSOS.BackColor = System.Drawing.Color.Red;
			this.btnSOS.Location = new System.Drawing.Point(719, 33);
			this.btnSOS.Name = "btnSOS";
			this.btnSOS.Size = new System.Drawing.Size(55, 28);
			this.btnSOS.TabIndex = 27;
			this.btnSOS.Text = "Stop All";
			this.btnSOS.UseVisualStyleBackColor = false;
			this.btnSOS.Click += new System.EventHandler(this.btnSOS_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.tabControl1);
			this.groupBox1.Controls.Add(this.chkEnableResponse);
			this.groupBox1.Location = new System.Drawing.Point(354, 102);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(339, 163);
			this.groupBox1.TabIndex = 30;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "groupBox1";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Location = new System.Drawing.Point(6, 19);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(327, 138);
			this.tabControl1.TabIndex = 31;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.btnIncorrect);
			this.tabPage1.Controls.Add(this.btnCorrect);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage1.Size = new System.Drawing.Size(319, 112);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Y/N Box";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// btnIncorrect
			// 
			this.btnIncorrect.Enabled = false;
			this.btnIncorrect.Location = new System.Drawing.Point(167, 31);
			this.btnIncorrect.Name = "btnIncorrect";
			this.btnIncorrect.Size = new System.Drawing.Size(86, 46);
			this.btnIncorrect.TabIndex = 32;
			this.btnIncorrect.Text = "Incorrect";
			this.btnIncorrect.UseVisualStyleBackColor = true;
			this.btnIncorrect.Click += new System.EventHandler(this.btnIncorrect_Click);
			// 
			// btnCorrect
			// 
			this.btnCorrect.Enabled = false;
			this.btnCorrect.Location = new System.Drawing.Point(57, 31);
			this.btnCorrect.Name = "btnCorrect";
			this.btnCorrect.Size = new System.Drawing.Size(86, 46);
			this.btnCorrect.TabIndex = 31;
			this.btnCorrect.Text = "Correct";
			this.btnCorrect.UseVisualStyleBackColor = true;
			this.btnCorrect.Click += new System.EventHandler(this.btnCorrect_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.btnConfirm);
			this.tabPage2.Controls.Add(this.btnNotSure);
			this.tabPage2.Controls.Add(this.label1);
			this.tabPage2.Controls.Add(this.txtResponse);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
			this.tabPage2.Size = new System.Drawing.Size(319, 112);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Text Response";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// btnConfirm
			// 
			this.btnConfirm.Location = new System.Drawing.Point(149, 65);
			this.btnConfirm.Name = "btnConfirm";
			this.btnConfirm.Size = new System.Drawing.Size(65, 41);
			this.btnConfirm.TabIndex = 9;
			this.btnConfirm.Text = "Confirm";
			this.btnConfirm.UseVisualStyleBackColor = true;
			this.btnConfirm.Click += new System.EventHandler(this.btnConfirm_Click);
			// 
			// btnNotSure
			// 
			this.btnNotSure.Location = new System.Drawing.Point(230, 65);
			this.btnNotSure.Name = "btnNotSure";
			this.btnNotSure.Size = new System.Drawing.Size(70, 41);
			this.btnNotSure.TabIndex = 8;
			this.btnNotSure.Text = "Mark as \'Not Sure\'";
			this.btnNotSure.UseVisualStyleBackColor = true;
			this.btnNotSure.Click += new System.EventHandler(this.btnNotSure_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 3);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(55, 13);
			this.label1.TabIndex = 7;
			this.label1.Text = "Response";
			// 
			// txtResponse
			// 
			this.txtResponse.Font = new System.Drawing.Font("Microsoft Sans Serif", 21.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.txtResponse.Location = new System.Drawing.Point(6, 19);
			this.txtResponse.Name = "txtResponse";
			this.txtResponse.Size = new System.Drawing.Size(294, 40);
			this.txtResponse.TabIndex = 6;
			this.txtResponse.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.txtResponse.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtResponse_KeyUp);
			// 
			// chkEnableResponse
			// 
			this.chkEnableResponse.AutoSize = true;
			this.chkEnableResponse.Checked = true;
			this.chkEnableResponse.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkEnableResponse.Location = new System.Drawing.Point(6, 0);
			this.chkEnableResponse.Name = "chkEnableResponse";
			this.chkEnableResponse.Size = new System.Drawing.Size(110, 17);
			this.chkEnableResponse.TabIndex = 0;
			this.chkEnableResponse.Text = "Enable Response";
			this.chkEnableResponse.UseVisualStyleBackColor = true;
			this.chkEnableResponse.CheckedChanged += new System.EventHandler(this.chkEnableResponse_CheckedChanged);
			// 
			// MainMenu
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(892, 545);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnSOS);
			this.Controls.Add(this.btnContinue);
			this.Controls.Add(this.btnRepeat);
			this.Controls.Add(this.btnReset);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.lblLRms);
			this.Controls.Add(this.lblLPk);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.lblCurrentStim);
			this.Controls.Add(this.lblCurrentTrial);
			this.Controls.Add(this.lblTotalTrials);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.statusBar1);
			this.Controls.Add(this.toolBar1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Menu = this.mainMenu1;
			this.Name = "MainMenu";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Form1";
			this.Load += new System.EventHandler(this.MainMenu_Load);
			((System.ComponentModel.ISupportInitialize)(this.statusBarCalibration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarSubject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarDef)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarMFile)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpSoundcard)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage2.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Any exception that escapes the form's construction or its message loop is shown as a
			// message box and ends the application.
			try
			{
				Application.Run(new MainMenu());
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}
		#endregion

		private void MainMenu_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Releases the MATLAB engine, the sound card and the log; a sound card error is
			// ignored because the form is closing anyway.
			if(mat != null) mat.Close();

			if(sc.Open)
			{
				try
				{
					sc.CloseSoundCard();
				}
				catch(Exception)
				{
				}
			}

			if(sw != null)
			{
				sw.Flush();
				sw.Close();
			}

		}

		#region Application Levels

		/// <summary>
		/// We have the registry value CURRENT_USER\HAL\ProductionCal which
		/// contains the current calibration of the machine.  
		/// </summary>
		private void ReadRegistry()
		{
			// A missing key keeps calibrationDb at 0; a missing value makes the cast yield null,
			// and the Parse that fails on it is caught with the same result, leaving the status
			// text unchanged.
			try
			{
				Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("HAL");
				if(rk != null)
				{
					Microsoft.Win32.RegistryKey rk2 = rk.OpenSubKey("ProductionCal");
					if(rk2 != null)
					{
						// Stored as a string by menuCalibration_Click, so it is parsed back with
						// the same culture it was written in.
						calibrationDb = float.Parse((string)rk2.GetValue("CalDb"));
						statusBarCalibration.Text = "Calibration: " + calibrationDb.ToString() + "dB";
					}
				}
			}
			catch(Exception)
			{
				//In this case, we can't read the registry, allow the user to calibrate.
			}
		}//End Function ReadRegistry()

		/// <summary>
		/// Initializes the user interface, and enables/disabled buttons appropriately
		/// </summary>
		private void Init()
		{
			// Session buttons stay disabled until StartRun and Run enable them for a trial.
			btnStop.Enabled = false;
			btnReset.Enabled = false;
			btnRepeat.Enabled = false;
			btnContinue.Enabled = false;
			statusBarSubject.Text = "Subject: " + sd.txtName.Text;
		}

		/// <summary>
		/// Initializes the GGraphs held by this form.
		/// </summary>
		private void InitGraphs()
		{
			// Fits the graph panel to the right of the peak label. For example, on a form 900
			// wide, xstart is 41+40+10 = 91 and the panel becomes 900-91-20 = 789 wide; with a
			// form height of 600 it becomes 600-293-22-80 = 205 high.
			int x = this.Width;
			int y = this.Height;
			int xstart = lblLPk.Location.X + lblLPk.Width+10;
			int h = y-panel1.Location.Y-statusBar1.Height-80;
			panel1.Size = new Size(x-xstart-20, h);
			graphL.SetPanel(panel1);
			graphL.SetSize(panel1.Size);
			graphL.title = "Left Channel";
			graphL.xlabel = "Time";
			graphL.ylabel = "V";
			graphL.BackgroundColor = Color.White;
			graphL.ForeColor = Color.Blue;
		}//End Function InitGraphs()

		#endregion

		#region Drawing

		public void Draw()
		{
			// The panel's form-relative location is converted to screen coordinates, which is what
			// the graph expects.
			graphL.Draw(this.PointToScreen(panel1.Location));
		}//End Function Draw()

		public void DisplayOffscreen()
		{
			graphL.DisplayOffscreen(this.PointToScreen(panel1.Location));
		}//End Function DisplayOffscreen()

		/// <summary>
		/// This method passes the flow off to the graphs.  They really need to be
		/// redrawn in any case.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) 
		{
			base.OnPaint(e);
			// Every paint of the form also repaints the graph from its offscreen image.
			DisplayOffscreen();
		}//End Function OnPaint()

		#endregion

		#region GUI Events

		/// <summary>
		/// Event handler for the top toolbar buttons
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			EventArgs ea = new EventArgs();
			// The index follows the AddRange order in InitializeComponent, with separators at 3
			// and 5, so inserting a button shifts every case below it.
			switch(toolBar1.Buttons.IndexOf(e.Button))
			{
				case 0: //calibration
					menuCalibration_Click(sender,ea);	//Not elegant, but works!
					break;
				case 1: //subject data
					menuSubjectData_Click(sender, ea);
					break;
				case 2: //set def file
					DefSelect_Click(sender, ea);
					break;
				case 3: //Nothing
					break;
				case 4:	//Start
					StartRun(); 
					break;
				case 5:
					break;
				case 6:
					ToggleGame();
					break;
				default:
					return;
			}
		}//End Function toolBar1_ButtonClick()

		/// <summary>
		/// Event handler for the calibration menu item.  Passes off to Calibrate.cs and
		/// whatever dialog is defined there.
		/// </summary>
		private void menuCalibration_Click(object sender, System.EventArgs e)
		{
			// The dialog gets the shared sound card and a reference to this form, and is seeded
			// with the current calibration before Init.
			Calibrate CalDialog = new Calibrate(sc);
			
			CalDialog.CalDb = calibrationDb;
			CalDialog.main = this;
			CalDialog.Init();

			// Only OK changes the calibration; Cancel keeps the old value both in memory and in
			// the registry.
			if(CalDialog.ShowDialog()==DialogResult.OK)
			{
				calibrationDb = CalDialog.CalDb;			//Update
				statusBarCalibration.Text = "Calibration: " + calibrationDb.ToString() + "dB";	
					//..and display
				try
				{
					// CreateSubKey opens the key or creates it, so saving works on a machine that
					// was never calibrated; if the write fails, the new value is still used for
					// this run but GC.Collect is skipped.
					Microsoft.Win32.RegistryKey rk = 
						Microsoft.Win32.Registry.CurrentUser.CreateSubKey("HAL");
					Microsoft.Win32.RegistryKey rk2 = rk.CreateSubKey("ProductionCal");
					rk2.SetValue("CalDb",calibrationDb.ToString());
				}
				catch(Exception)
				{
					//Don't throw an exception (?)
					return;		
				}

				GC.Collect();		//The CalDialog uses lots of memory...
			}
		}//End Function menuCalibration_Click()

		/// <summary>
		/// Event handler for the Subject Data menu.  Passes off to SubjectData.cs,
		/// which is a simple three text entry boxes.
		/// </summary>
		private void menuSubjectData_Click(object sender, System.EventArgs e)
		{
			// The status bar is refreshed whatever button closes the dialog.
			sd.ShowDialog();
			statusBarSubject.Text = "Subject: " + sd.txtName.Text;
		}//End Function menuSubject_Click()

		/// <summary>
		/// Define the file we will be using
		/// </summary>
		private void DefSelect_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Production Def File (*.prd)|*.prd";
			ofd.Filter += "|All files|*.*";
			ofd.Multiselect = false;

			// The chosen file is parsed at once, so def always reflects the last file picked.
			if(ofd.ShowDialog()==DialogResult.OK)
			{
				DefFile = new FileInfo(ofd.FileName);
				statusBarDef.Text = "Def File: " + DefFile.FullName;

				ParseDefFile();
			}
		}//End Function DefSelect_Click()

		/// <summary>
		/// Opens notepad to edit the definition file
		/// </summary>
		private void DefEdit_Click(object sender, System.EventArgs e)
		{
			if(DefFile != null)
			{
				if(!DefFile.Exists)
					return;
				Process p = new Process();

				// The path is quoted so spaces survive; Notepad runs on its own, and edits take
				// effect only when the file is selected again, because only DefSelect_Click calls
				// ParseDefFile.
				ProcessStartInfo psi = new ProcessStartInfo("notepad.exe", "\"" + DefFile.FullName + "\"");
				p.StartInfo = psi;
				p.Start();
			}
		}//End Function DefEdit_Click()

		/// <summary>
		/// Parses and performs some rudimentary error checking on the
		/// selected definition file.
		/// </summary>
		private void ParseDefFile()
		{
			// Each line has the form name: value; blank lines and lines starting with % are
			// skipped, and a line with no colon, or a colon in the first position, is ignored
			// silently.
			def = new Definitions();
			try
			{
				StreamReader sr = new StreamReader(DefFile.FullName);
				string line = sr.ReadLine();
				while(line != null)
				{
					line = line.Trim();

					if(line.Length > 0)
					{
						if(line[0] == '%')
						{
							line = sr.ReadLine();
							continue;
						}

						int i = line.IndexOf(':');
						if(i > 0)
						{
							string variable = line.Substring(0,i).Trim();

							try
							{
								// The split is at the first colon, so a drive letter survives:
								// "SourceFolder: C:\stims" gives name "sourcefolder" and value
								// "c:\stims". Both parts are lowercased, and the value is also
								// trimmed.
								string value = line.Substring(i+1);

								SetInitialValue(variable.ToLower(), value.Trim().ToLower());
							}
							catch(Exception ee)
							{
								// A bad value, such as a non-numeric level, is reported here and
								// parsing continues with the next line.
								MessageBox.Show("Error Reading Definition File:  " + ee.Message,
									"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							}
						}
					}

					line = sr.ReadLine();
				}

				sr.Close();

				// An invalid game list switches games off for the session but keeps the rest of
				// the definition.
				bool bGamesValid = ValidateGames();
				if(!bGamesValid)
					def.bGames = false;

				// A new MATLAB engine is opened on every parse that names an mfile; any previous
				// one is closed first.
				if(def.mfile.Length > 0)
				{
					if(mat != null) mat.Close();
					mat = new EngMATLib.EngMATAccess(4*1024);
					statusBarMFile.Text = "MFile: " + def.mfile;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show("Error Reading Definition File:  " + ex.Message,
					"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}//End 

		/// <summary>
		/// Expects lowercase names and values from ParseDefFile. Yes/no settings are true only for
		/// the value "1"; any other value is false.
		/// </summary>
		public void SetInitialValue(string Variable, string Value)
		{
			switch(Variable)
			{
				case "sourcefolder":
					def.source = new DirectoryInfo(Value);
					break;
				case "destinationfolder":
					// Both start as the folder given here; CheckEverything later points dest at
					// the subject's subfolder, while destFolder keeps the root.
					def.dest = def.destFolder = new DirectoryInfo(Value);
					break;
				case "amplificationtype":
					def.AmpType = Value;
					break;
				case "presentationlevel":
					def.Level = int.Parse(Value);
					break;
				case "numofpresentations":
					def.Reps = int.Parse(Value);
					break;
				case "showgames":
					if(Value == "1")
						def.bGames = true;
					else
						def.bGames = false;
					break;
				case "feedbackfile":
					// Each feedbackfile line appends one game in file order, and repeats are kept.
					def.listGames.Add(Value); 
					break;
				case "feedbackdirectory":
					def.games = new DirectoryInfo(Value); 
					break;
				case "mfile":
					def.mfile = Value;
					break;
				case "timetorecord":
					def.milliseconds = int.Parse(Value);
					break;
				case "writebits":
					// Any width other than 24 or 32 becomes 32; for example, 16 is stored as 32.
					def.WriteBits = int.Parse(Value);
					if(def.WriteBits != 24 && def.WriteBits != 32)
						def.WriteBits = 32;
					break;
				case "randomizestim":
					if(Value == "1")
						def.bRandomizeStim = true;
					else
						def.bRandomizeStim = false;
					break;
				case "randomizefeedback":
					if(Value == "1")
						def.bRandomizeFeedback = true;
					else
						def.bRandomizeFeedback = false;
					break;
				case "addstimtoresponse":
					if(Value == "1")
						def.bAppendToOriginal = true;
					else
						def.bAppendToOriginal = false;
					break;
				case "noisefile":
					def.noiseFile = Value;
					break;
				case "noiselevel":
					def.noiseLevel = int.Parse(Value);
					break;
				case "noiseoffset":
					def.noiseOffset = int.Parse(Value);
					break;
				case "prefixnumtoresponsefile":
					if(Value == "1")
						def.bPrefixNumToResponseFile = true;
					else
						def.bPrefixNumToResponseFile = false;
					break;
				case "playlrpair":
					if(Value == "1")
						def.bPlayLRPair = true;
					else
						def.bPlayLRPair = false;
					break;
				default:
					// An unknown name only warns, so parsing continues with the other settings.
					string error = string.Format("Unable to find Parameter {0}!", Variable);
					MessageBox.Show(error, "Def File Error", MessageBoxButtons.OK,
						MessageBoxIcon.Warning);
					break;
			}
		}

		/// <summary>
		/// This method pulls the actual filenames of the feedback games and checks to
		/// make sure they're still there.  The inputing scenario here is that the def
		/// file is being edited at the same time it is being used, then things recorded
		/// as (possibly) dropped.
		/// </summary>
		/// <returns>True if all the games are still around.</returns>
		private bool ValidateGames()
		{
			string filename;
			FileInfo temp;

			foreach (string 
				gamefilename in def.listGames)
			{
				// The folder and game name are joined without a separator, so the feedback
				// directory must end with one: "c:\games\" and "stars" give "c:\games\stars.txt".
				filename = def.games.FullName + gamefilename + ".txt";
				temp = new FileInfo(filename);
                if (!temp.Exists)
                {
                    MessageBox.Show("Feedback file " + filename + " does not exist!",
                        "Feedback Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }

				StreamReader sr = new StreamReader(temp.FullName);

                // The first line of a game file gives its type, compared case-sensitively; the
                // next lines hold the picture paths that type needs.
                string type = GameParse(sr.ReadLine());

                if (type == "DOT_TO_DOT")
                {
                    temp = new FileInfo(GameParse(sr.ReadLine()));
                    if (!temp.Exists)
                    {
                        MessageBox.Show("Error in game" + filename
                            + " picture file " + temp.FullName + " does not exsist.",
                            "Feedback Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        sr.Close();
                        return false;
                    }

                    temp = new FileInfo(GameParse(sr.ReadLine()));
                    if (!temp.Exists)
                    {
                        MessageBox.Show("Error in game" + filename
                            + " picture file " + temp.FullName + " does not exsist.",
                            "Feedback Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        sr.Close();
                        return false;
                    }

                }
                else if(type == "ZAP" || type == "REVEAL")
                {
                    temp = new FileInfo(GameParse(sr.ReadLine()));
                    if (!temp.Exists)
                    {
                        MessageBox.Show("Error in game" + filename 
                            + " picture file " + temp.FullName + " does not exsist.",
                            "Feedback Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        sr.Close();
                        return false;
                    }
                }
                else if (type == "SLIDESHOW")
                {
                    // Slideshow pictures are read until a blank line or the end of the file, since
                    // GameParse turns a null line into an empty string.
                    string line = GameParse(sr.ReadLine());
                    while (line != null && line != string.Empty)
                    {
                        temp = new FileInfo(line);
                        if (!temp.Exists)
                        {
                            MessageBox.Show("Error in game" + filename
                                + " picture file " + temp.FullName + " does not exsist.",
                                "Feedback Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            sr.Close();
                            return false;
                        }

                        line = GameParse(sr.ReadLine());
                    }
                }
                else
                {
                    MessageBox.Show("Unrecognized game type: " + type + " in game " + filename + ".", 
                        "Feedback Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    sr.Close();
                    return false;
                }

                sr.Close();
			}

			// Also reached when no games are listed.
			return true;
		}//End Method VaidateGames()

        /// <summary>
        /// This Subfunction removes comments and white space from a line of text
        /// read from the feedback file.
        /// </summary>
        private string GameParse(string str)
        {
            if (str == null) return string.Empty;

            // Text after a semicolon is dropped, so "ZAP ; type" becomes "ZAP". A line starting
            // with a semicolon is not cut; its semicolon becomes a space, so "; x" becomes "x".
            int i = str.IndexOf(';');
            if (i > 0)
                str = str.Substring(0, i);
            str = str.Replace(';', ' ');
            str = str.Trim();
            return str;
        }//End Function GameParse()

		/// <summary>
		/// Creates and configures the game.  GameForm works in a seperate thread
		/// which is created when GameForm is created.
		/// </summary>
		/// <param name="nGame"></param>
		private void SetupGame(int nGame)
		{
			// Any previous game window is closed and disposed first, so only one game form exists.
			if(gf != null)
			{
				gf.Close();
				gf.Dispose();
			}
			gf = new StarGame.GameForm(false);
			gf.ShowPoints = false;
			gf.Show();
			gf.SetupGame(def.games.FullName, (string)def.listGames[nCurrentGame], def.bRandomizeFeedback);
		}//End Function SetupGame()

		/// <summary>
		/// Itterates the game at each stimulis
		/// </summary>
		private void StepGame()
		{
			if(gf == null)
				return;

			try
			{
				// The existing comment relies on Step returning false when a game has ended. The
				// next game then starts, wrapping around: with three games, index 2 goes back to
				// 0.
				if(gf.Step() == false)
				{
					//The game has ended, so start the next game
                    nCurrentGame++;
                    if (nCurrentGame == def.listGames.Count) nCurrentGame = 0;
                    gf.SetupGame(def.games.FullName, (string)def.listGames[nCurrentGame], def.bRandomizeFeedback);
				}
			}
			catch(Exception)
			{
			}
		}//End Function StepGAme()

		/// <summary>
		/// Turns the game thread on or off
		/// </summary>
		private void ToggleGame()
		{
            // Does nothing until a definition with at least one game is loaded.
            if (def == null || !(def.listGames.Count > 0)) return;

			if(gf == null)
			{
				SetupGame(nCurrentGame);
				// The first toggle creates the game and turns games on; later toggles only show or
				// hide the window.
				def.bGames = true;
			}
			else
			{
				if(gf.Visible)	gf.Visible = false;
				else			gf.Visible = true;
			}
		}//End Function ToggleGame()

		private void StartRun()
		{
			// Asks only when a session is already in progress.
			if(bRunning)
				if(MessageBox.Show("Starting new session. Are you sure?","Confirm",
					MessageBoxButtons.OKCancel, MessageBoxIcon.Warning)==DialogResult.Cancel)
					return;
			bRunning = true;

			btnContinue.Text = "Continue";

			// Any log or open sound card from an earlier session is closed so that both can be
			// reopened fresh below.
			if(sw != null)
			{
				sw.Flush();
				sw.Close();
				sw = null;
			}

			if(sc.Open)
			{
				try
				{
					sc.Stop();
					sc.CloseSoundCard();
				}
				catch(Exception)
				{
					MessageBox.Show("Error accessing Sound Card");
				}
			}

			//Error Checking:
			if(!CheckEverything())
			{
				bRunning = false;
				return;
			}

			//Build the Stimuli list
			PrepareStimList();

			if(def.bGames)
			{
				SetupGame(nCurrentGame);
				// The game is told the total number of trials so that its progress matches
				// listStims.
				gf.SetTotalGames(listStims.Count);
			}

			DialogResult res = MessageBox.Show(this, "Ready when you are...",
				"Ready", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
			if(res == DialogResult.Cancel)
			{
				bRunning = false;
				return;
			}

			try
			{
				sc.OpenSoundCard();

				//set the global level
				int level = def.Level;
				// The dB difference becomes an amplitude ratio of full scale. For example, level
				// 70 with calibration 90 gives -20 dB, so 10^(-1) = 0.1 and BigInt is about
				// 214748364.
				level -= (int)calibrationDb;
				BigInt = (int)(Int32.MaxValue * Math.Pow(10,level/20.0));//2147483647

				// The log sits in the subject folder that CheckEverything prepared, is named after
				// the subject and is appended to. Each session writes a blank line, then the name,
				// group, ID, date and time.
				sw = new StreamWriter(def.dest.FullName+"\\"+sd.txtName.Text+".txt", true);
				sw.AutoFlush = true;
				sw.WriteLine();
				sw.WriteLine(sd.txtName.Text);
				sw.WriteLine(sd.txtGroup.Text);
				sw.WriteLine(sd.txtID.Text);
				sw.WriteLine(DateTime.Now.ToShortDateString());
				sw.WriteLine(DateTime.Now.ToShortTimeString());

				sbpSoundcard.Text = "SoundCard: " + sc.name;

				if(def.noiseFile.Length > 0)
				{
					msNoise = new MemoryStream();

					int noiselevel = def.noiseLevel - (int)calibrationDb;
					// Noise is scaled with the same dB-to-ratio rule as the stimulus, using its
					// own level.
					int noiseBigInt = (int)(Int32.MaxValue * Math.Pow(10, noiselevel/20.0));

					sc.generator.WaveFile(def.noiseFile, out msNoise);
					msNoise = sc.generator.SetRmsLevel(msNoise, noiseBigInt);
				}

				// Plays only the first trial; each later trial starts from the Repeat or Continue
				// handlers.
				Run();
			}
			catch(Exception ex)
			{
				// Any failure while opening the card, the log or the noise ends the session setup
				// and releases whichever of the two was opened.
				if(sc.Open)	sc.CloseSoundCard();

				if(sw != null)	{ sw.Dispose(); sw = null; }
				//Alert the User
				MessageBox.Show(ex.Message);
			}
		}//End Function StartRun()

        /// <summary>
		/// Main loop...
		/// </summary>
		private void Run()
		{
			// Response and Continue controls are disabled while the stimulus plays and the
			// recording runs; Reset is the only control enabled here.
			bSOS = false;
			btnRepeat.Enabled = false;
			btnContinue.Enabled = false;
            btnCorrect.Enabled = false;
            txtResponse.Enabled = false;
            btnConfirm.Enabled = false;
            btnNotSure.Enabled = false;
            btnIncorrect.Enabled = false;

            btnReset.Enabled = true;

			int i = nStim+1;
			lblCurrentTrial.Text = i.ToString();

			FileInfo fi = (FileInfo)listStims[nStim];

			MemoryStream msStim = new MemoryStream();
			MemoryStream msL, msR;
			MemoryStream msCombined = null;

			lblStatus.Text = "Loading";

            MemoryStream right;
            string path; 
       

            bool bNext = false;
			// Loads the current stimulus. When a file fails to load, nStim moves on to the next
			// one, and the method returns once the list is used up.
			while (bNext == false)
			{
                fi = (FileInfo)listStims[nStim];

                // Reopens the subject log in append mode if the writer's stream has been closed.
                if (sw.BaseStream == null)
                    sw = new StreamWriter(def.dest.FullName + "\\" + sd.txtName.Text + ".txt", true);

                // Starts a new log line with the file name; the response handlers append to this
                // same line, so a skipped file leaves its name on a line of its own.
                sw.WriteLine();
                sw.Write(fi.Name);
                lblCurrentStim.Text = fi.Name;

                if (def.mfile.Length > 0)	//Perform Frequency Shaping
				{
					// The MATLAB command is expected to leave its output at \tempwav.wav on the
					// current drive; an old copy is deleted first so that a stale file is not
					// played.
					FileInfo temp = new FileInfo("\\tempwav.wav");
					if(temp.Exists)	temp.Delete();

					if(DoMatLab(fi))
						temp = new FileInfo("\\tempwav.wav");
					else
						throw new Exception("Error on Frequency Shaping", null);

                    bNext = sc.generator.WaveFile(temp.FullName, out msStim);

                    if (!bNext) nStim++;
                    if (!(nStim < listStims.Count)) return;
				}
				else
				{
                    if (def.bPlayLRPair == false)
                        bNext = sc.generator.WaveFile(fi.FullName, out msStim);
                    else
                    {
                        bNext = sc.generator.WaveFile(fi.FullName, out msStim);

                        // Stimuli in pair mode are "-L" files; the right file is found by
                        // replacing every "-L" in the name with "-R". The second WaveFile result
                        // overwrites bNext, so loading the right file decides it.
                        path = fi.Name.Replace("-L", "-R");
                        bNext = sc.generator.WaveFile(fi.Directory + "\\" + path, out right);
                        if (msStim.Length == right.Length)
                        {
                            // With equal lengths, the first half of the right stream is copied
                            // over msStim from its midpoint. For two 8000-byte streams, right
                            // bytes 0-3999 land at msStim bytes 4000-7999.
                            msStim.Seek(msStim.Length / 2, SeekOrigin.Begin);
                            msStim.Write(right.ToArray(), 0, (int)right.Length / 2);
                        }
                        else
                        {
                            // With unequal lengths, diff is the gap between the half lengths,
                            // written as zeros at the shorter stream's midpoint. Take msStim 10000
                            // and right 8000: diff is 1000, zeros go at right bytes 4000-4999, and
                            // right bytes 0-4999 then land at msStim bytes 5000-9999.
                            int diff = (int)Math.Abs((right.Length / 2) - msStim.Length / 2);
                            byte[] temp = new byte[diff];
                            
                            for (int j = 0; j < diff; j++)
                                temp[j] = 0;

                            long length = 0;

                            if (msStim.Length > right.Length)
                            {
                                length = msStim.Length;
                                right.Seek(right.Length / 2, SeekOrigin.Begin);
                                right.Write(temp, 0, temp.Length);
                                msStim.Seek(msStim.Length / 2, SeekOrigin.Begin);

                            }
                            else
                            {
                                // When right is longer, for example msStim 8000 and right 10000,
                                // the zeros go at msStim bytes 4000-4999 and right bytes 0-4999
                                // follow, which grows msStim to 10000.
                                length = right.Length;
                                msStim.Seek(msStim.Length / 2, SeekOrigin.Begin);
                                msStim.Write(temp, 0, temp.Length);
                            }

                            msStim.Write(right.ToArray(), 0, (int)length/2); 

                        }
                        right.Close();
                    }

                    if (!bNext) nStim++;
                    if (nStim < listStims.Count) continue;
                    else return;
                }
			}

			lblStatus.Text = "Setting Level";

            // Level and noise are applied only without MATLAB shaping; an amplification type other
            // than rms or peak leaves the stimulus unscaled.
            if (def.mfile.Length == 0)
            {
                if (def.AmpType.Equals("rms", StringComparison.InvariantCultureIgnoreCase))
                    msStim = sc.generator.SetRmsLevel(msStim, BigInt);
                else if (def.AmpType.Equals("peak", StringComparison.InvariantCultureIgnoreCase))
                    msStim = sc.generator.SetPeakLevel(msStim, BigInt);

                if (def.noiseFile.Length > 0)
                {
                    msStim = sc.MixMemoryStreams(msStim, msNoise, def.noiseOffset);
                }
            }

            msCombined = new MemoryStream();
			// Shows the trial number and the response file number, for example "3 - 2".
			lblCurrentTrial.Text = i.ToString() + " - " + nCount.ToString();

			lblStatus.Text = "Playing";

			///////////////////
			// Stimulation Start
			///////////////////
			Play(ref msStim); 

			// bSOS is set by the Stop All handler, which can run while Play or Record is in
			// progress. It is cleared at the start and at the end of this method.
			if(!bSOS)	//Skipped if the user pressed the "Stop All" button
			{
				bool bStopped = false;

				/////////////////////
				// Record Concurrently
				/////////////////////
				if(def.milliseconds > 0)
				{
					lblStatus.Text = "Recording";
					Record(out msL, out msR);

					// The combined stream holds the first half of the stimulus, followed by the
					// full left recording; it is saved instead of the recording alone when
					// addstimtoresponse is 1.
					msCombined.Seek(0,SeekOrigin.Begin);
					msCombined.Write(msStim.ToArray(), 0, (int)msStim.Length / 2);
					msCombined.Seek(0, SeekOrigin.End);
					msCombined.Write(msL.ToArray(), 0, (int)msL.Length);

					if(bSOS)	//If the user pressed the "Stop All" button
					{
						bStopped = true;
					}
					else
					{
						try
						{
							// Display rewinds msL afterwards, so the file write below reads it
							// from the start.
							Display(msL, msR);
						}
						catch(Exception)
						{
						}

						lblStatus.Text = "Writing";

						// Record returns empty streams after an error, which also triggers this
						// message.
						if(msL.Length < 2)
							MessageBox.Show("Please try waiting at least 2 seconds before stopping");

						/* Naming Convention:
						 * FileName_SubjectInitials_nCount.wav
						 */ 

						string temp = GenerateFileName(fi.Name);
						string pathname;
						FileInfo file;
						// Tries successive numbers until a name is free. For "word" and subject
						// "ab" with nCount 1, if word_ab1.wav exists, word_ab2.wav is written and
						// nCount is left at 3.
						do
						{
							pathname = def.dest.FullName+"\\"+temp+"_"+sd.txtName.Text+nCount+".wav";
							file = new FileInfo(pathname);
							nCount++;
						}while(file.Exists);

						if (def.bAppendToOriginal)
							sc.generator.WriteMono24BitWave(file, msCombined);
						else
							sc.generator.WriteMono24BitWave(file, msL);
				
						msL.Close();
						msR.Close();
						msCombined.Close();
					}
				}

				// The game advances once per completed trial, but not after Stop All.
				if(!bStopped)
				{
					StepGame();

					//When the bReset= true, means that feedback games have been played
					//and should not effect the subject
					if(bReset)
					{
						nCount =1;
						bReset=false;
					}
				}
			}
			
			//Wait for the user to repeat or continue
			msStim.Close();
			msStim.Dispose();

			// After a trial, Repeat is offered along with either the response controls or, when
			// responses are off, Continue.
			btnReset.Enabled = false;
			btnRepeat.Enabled = true;
			if(bEnableResponse)
			{
                btnCorrect.Enabled = true;
                btnIncorrect.Enabled = true;
                txtResponse.Enabled = true;
                btnNotSure.Enabled = true;
                btnConfirm.Enabled = true;

                txtResponse.Text = "";
                txtResponse.Focus();
			}
			else
				btnContinue.Enabled = true;

			lblStatus.Text = "Waiting...";

			// Cleared here as well, so a Stop All pressed during this trial does not affect the
			// next one.
			if(bSOS)
			{
				bSOS = false;
			}
		}//End Function Run()

        private string GenerateFileName(string fname)
        {
            // Drops the last four characters, which fits a three-letter extension such as ".wav".
            string temp = fname.Substring(0, fname.Length - 4); //remove extension   
            if (def.bPrefixNumToResponseFile == false)
                return temp;

            // The prefix is the count of .wav files already in the subject folder, in three
            // digits; with 7 files, "word" becomes "007_word".
            return def.dest.GetFiles("*.wav").Length.ToString("D3") + "_" + temp;

        }//End Method PrefixNumToFileName()

		/// <summary>
		/// Puts FileInfo f on the MatLab stack, and runs MatLab's command, which
		/// should be whatever places the normal file operated on by MainMenu back
		/// on the stack.
		/// </summary>
		private bool DoMatLab(FileInfo f)
		{
			// Builds a call of the m-file on the stimulus path, doubling single quotes for a
			// MATLAB string: c:\o'k.wav becomes mfile('c:\o''k.wav'). Run throws if Evaluate
			// returns false.
			string cmd = string.Format("{1}('{0}')", f.FullName.Replace("'", "''"), def.mfile);
			return mat.Evaluate(cmd);
		}//End Function DoMatLab()

		/// <summary>
		/// Makes sure that FileInfo have been selected, and prevents overwritting the
		/// destination folder, if it already exists.
		/// </summary>
		private bool CheckEverything()
		{
			try
			{
				// Checks run in order, and the first failure throws to the catch, which shows its
				// text; declining the overwrite prompt returns false with no message.
				if(!(sd.txtName.Text.Length > 0))
					throw new Exception("Please enter the subjects name or initials!");

				DialogResult dr;

				if(DefFile == null)
					throw new Exception("Please select a definition file!");
				if(def.source == null)
					throw new Exception("No source folder, or folder not found!");
				if(!def.source.Exists)
					throw new Exception("No source folder, or folder not found!");

				if(def.destFolder == null)
					throw new Exception("No destination folder, or folder not found!");
				if(!def.destFolder.Exists)
					throw new Exception("No destination folder, or folder not found!");

                // From here def.dest points at the subject's folder in the definition's folder.
                def.dest = new DirectoryInfo(def.destFolder.FullName + "\\" + sd.txtName.Text);
                if (def.dest.Exists)
                {
					dr = MessageBox.Show("Destination folder already exists.\r\nData could be overwritten.  Continue?",
						"Overwrite", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
					if(dr == DialogResult.No)
						return false;
				}
                else
                    def.dest.Create();
                
                // A fresh DirectoryInfo is made so that Exists reflects the folder just created
                // rather than a cached state.
                def.dest = new DirectoryInfo(def.dest.FullName);
				if(def.dest == null)
					throw new Exception("Unable to create destination folder");
				if(!def.dest.Exists)
					throw new Exception("Unable to create destination folder");

                return true;
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "Can't Start Yet!", MessageBoxButtons.OK,
					MessageBoxIcon.Error);
				return false;
			}

		}//End Function CheckEverything()

		/// <summary>
		/// Generates a random listing of the stimilii.
		/// </summary>
		private void PrepareStimList()
		{
			DirectoryInfo d = def.source;
            FileInfo[] fi = null;

            // Without pair mode, every file in the top of the source folder is used whatever its
            // extension; pair mode takes only files ending in "-L.wav".
            if(def.bPlayLRPair == false)
			    fi = d.GetFiles();
            else
                fi = d.GetFiles("*-L.wav", SearchOption.TopDirectoryOnly);
			int numFiles = fi.Length;
			ArrayList temp = new ArrayList();

			nStim = 0;

			int r = def.Reps;
			// Each file appears Reps times in round-robin order: files A and B with Reps 3 give
			// A,B,A,B,A,B. An empty folder or Reps of 0 gives an empty list.
			for(int j=0;j<numFiles*r;j++)
			{
				temp.Add(fi[j % numFiles]);
			}

			listStims = new ArrayList();
			if(def.bRandomizeStim)
			{
				// Draws without replacement, so randomizing reorders the trials but never changes
				// how many times each file is played.
				Random rand = new Random(DateTime.Now.Millisecond);				
				int pos;
				for(int i = 0;i<numFiles*r;i++)
				{
					pos = rand.Next(temp.Count);
					listStims.Add(temp[pos]);
					temp.RemoveAt(pos);
				}
			}
			else
				listStims.AddRange(temp.ToArray());
			temp.Clear();

			lblTotalTrials.Text = listStims.Count.ToString();
		}//End Function PrepareStimList()
		
		#endregion
		#region Audio IO Operations

		/// <summary>
		/// Play the stimilus.
		/// </summary>
		private void Play(ref MemoryStream ms)
		{
			//Device #1, Left Channel Only
			int[] size = {(int)(ms.Length/2)/4, 0};
			try
			{
				sc.PlayMemoryStream(ms, size, 1);
			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message);
			}
		}//End Method Play()

		/// <summary>
		/// Record in both left and right
		/// </summary>
		private void Record(out MemoryStream msLeft, out MemoryStream msRight)
		{
			// Stop is enabled only while recording, so the user can end a recording early through
			// StopRecord.
			btnStop.Focus();
			btnStop.Enabled = true;
			
			try
			{
				sc.Record(out msLeft, out msRight, def.milliseconds);		
			}
			catch(Exception e)
			{	
				MessageBox.Show("Record error: " + e.Message);
				// Empty streams let Run continue after a recording error.
				msLeft = new MemoryStream();
				msRight = new MemoryStream();
			}

			btnStop.Enabled = false;
		}//End Method Record()

		#endregion

		#region Display
		//This code takes a memory stream containing 32 bit integers and
		//prepares it for display.  Only the left channel is graphed.

		/// <summary>
		/// Graphs the left channel and shows its peak and RMS values.
		/// </summary>
		private void Display(MemoryStream l, MemoryStream r)
		{
			// Samples are 32-bit integers scaled so that full scale reads 10 V; Int32.MaxValue/2
			// shows as 5.00 V.
			double mult = 10.0/Int32.MaxValue;

			graphL.ClearPtList();
			graphL.AddLine(Color.Blue);

			BinaryReader br = new BinaryReader(l);
			l.Seek(0, SeekOrigin.Begin);

			double mean=0,rms=0, num=0, max=0;
			double point;
			
			for(int i=4;i<l.Length;)	//Read until the end.
			{
				point = br.ReadInt32()*mult;
				
				// i advances by 4 bytes, so every 16th sample is plotted.
				if(i%64 == 0)
				{
					graphL.AddPoint(point);
				}

				// Zero samples are left out of both the RMS and the peak, so silence does not
				// lower the RMS.
				if(point != 0)	//Take RMS over all points above zero.
				{
					num++;		
					mean+=point*point;

					if(point != 0)
						point = Math.Abs(point);

					if(point > max)
						max = point;
				}

				i+=4;
			}
		
			rms = mean/num;
			mean = Math.Sqrt(rms);

			lblLPk.Text = max.ToString("##.00") + "V";
			lblLRms.Text = mean.ToString("##.00") + "V";

			Draw();

			// Rewinds the stream so the caller can write it out from the beginning.
			l.Seek(0, SeekOrigin.Begin);
		}//End Method Display()

		#endregion

		#region GUI Events

		private void btnStop_Click(object sender, System.EventArgs e)
		{
			sc.StopRecord();
			btnStop.Enabled = false;
		}

		private void btnReset_Click(object sender, System.EventArgs e)
		{
			sc.Stop();
			// Reset stops the sound card in the middle of a trial and makes Run restart the
			// response numbering at 1 when that trial ends.
			bReset = true;
		}

		/// <summary>
		/// Repeat replays the same nStim and counts the repeat for the log; the card is reopened if
		/// Stop All closed it.
		/// </summary>
		private void btnRepeat_Click(object sender, System.EventArgs e)
		{
			nRepeatCount++;
			if(!sc.Open)
				sc.OpenSoundCard();
			Run();
		}

		private void DoContinue()
		{
			// Moves to the next trial and updates the game's progress bar. After the last trial,
			// the card and the log are closed and Continue reads "Complete".
			nStim++;
			if(def.bGames)
				gf.SetProgressBar(nStim);
			
            if (!(nStim < listStims.Count))
			{
				sc.CloseSoundCard();
				btnContinue.Text = "Complete";
				btnRepeat.Enabled = false;
				bRunning = false;

				if(sw != null)
				{
					sw.WriteLine();
					sw.Flush();
					sw.Close();
					sw = null;
				}
			}
			else
			{
				// A new stimulus starts its file numbering and its repeat count from scratch.
				nCount = 1;
				nRepeatCount=0;
				Run();
			}
		}

		private void btnContinue_Click(object sender, System.EventArgs e)
		{
            if(!sc.Open)
                sc.OpenSoundCard();

			DoContinue();
		}

		private void MainMenu_Load(object sender, System.EventArgs e)
		{
		
		}

		private void btnSOS_Click(object sender, System.EventArgs e)
		{
			// Run checks this flag after Play and Record, so a trial in progress skips saving and
			// the game step.
			bSOS = true;

			try
			{
                // The current file is logged through the sound card and appended to the end of the
                // list so that it is played again later. Errors are ignored, for example when no
                // list exists yet.
                FileInfo file = (FileInfo) listStims[nStim];
				sc.WriteDebug("Error processing file " + file.FullName);
				sc.Stop();
				sc.CloseSoundCard();

                listStims.Add(file);

				btnContinue.Enabled = true;
				bRunning = false;
			}
			catch(Exception)
			{
			}
		}

        /// <summary>
        /// Appends to the current stimulus line in the log: 1 for Correct, 0 for Incorrect.
        /// </summary>
        private void btnCorrect_Click(object sender, System.EventArgs e)
        {
            if (!bEnableResponse) return;

            if(sw!=null)
                sw.Write("\t\t 1");
            btnCorrect.Enabled = false;
            btnIncorrect.Enabled = false;
            btnContinue.Enabled = true;
        }

        private void btnIncorrect_Click(object sender, System.EventArgs e)
        {
            if (!bEnableResponse) return;

            if (sw != null)
                sw.Write("\t\t 0");
            btnCorrect.Enabled = false;
            btnIncorrect.Enabled = false;
            btnContinue.Enabled = true;
        }

        /// <summary>
        /// Can be toggled at any time; switching responses off enables Continue straight away.
        /// </summary>
        private void chkEnableResponse_CheckedChanged(object sender, System.EventArgs e)
        {
            bEnableResponse = chkEnableResponse.Checked;

            btnCorrect.Enabled = bEnableResponse;
            btnIncorrect.Enabled = bEnableResponse;

            btnContinue.Enabled = !bEnableResponse;

            btnNotSure.Enabled = bEnableResponse;
            btnConfirm.Enabled = bEnableResponse;
            txtResponse.Enabled = bEnableResponse;
        }

        private void txtResponse_KeyUp(object sender, KeyEventArgs e)
        {
            if (!bEnableResponse) return;

            // Enter with an empty box turns it orange-red. Otherwise the text is logged and the
            // box disabled, which tells Confirm and Not Sure that the text is already written.
            if(e.KeyData == Keys.Return)
            {
                if (string.IsNullOrEmpty(txtResponse.Text))
                {
                    txtResponse.BackColor = Color.OrangeRed;
                }
                else
                {
                    txtResponse.BackColor = Color.White;
                    if (sw != null)
                        sw.Write("\t\t" + txtResponse.Text);
                    txtResponse.Enabled = false;
                    btnContinue.Enabled = true;
                }
            }
        }

        private void btnNotSure_Click(object sender, EventArgs e)
        {
            if (!bEnableResponse) return;

            if (string.IsNullOrEmpty(txtResponse.Text))
            {
                txtResponse.BackColor = Color.OrangeRed;
            }
            else
            {
                txtResponse.BackColor = Color.White;
                // The text is written only if Enter has not already written it, then the tag and
                // repeat count follow, for example "word.wav\t\tboat\t\t Not Sure \t\t2".
                if (txtResponse.Enabled)
                    if (sw != null)
                        sw.Write("\t\t" + txtResponse.Text);
                if (sw != null)
                    sw.Write("\t\t Not Sure \t\t" + nRepeatCount.ToString());
                txtResponse.Enabled = false;
                btnNotSure.Enabled = false;
                btnConfirm.Enabled = false;
                btnContinue.Enabled = true;
            }
        }

        private void btnConfirm_Click(object sender, EventArgs e)
        {
            if (!bEnableResponse) return;

            if (string.IsNullOrEmpty(txtResponse.Text))
            {
                txtResponse.BackColor = Color.OrangeRed;
            }
            else
            {
                txtResponse.BackColor = Color.White;
                // Same rule as Not Sure: the text is written once, then the Confirm tag and the
                // repeat count.
                if (txtResponse.Enabled)
                    if (sw != null)
                        sw.Write("\t\t" + txtResponse.Text);

                if (sw != null)
                    sw.Write("\t\t Confirm \t\t" + nRepeatCount.ToString());
                txtResponse.Enabled = false;
                btnNotSure.Enabled = false;
                btnConfirm.Enabled = false;
                btnContinue.Enabled = true;
            }
        }
		#endregion
	}//End Class MainMenu	
}//End NameSpace Quavoza.Production
