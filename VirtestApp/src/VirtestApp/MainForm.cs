/*
 * Runs a Windows Forms window that drives a TubePreviewCtl from device parameters kept in one
 * DataSet, read from and written to config.xml next to the executable. Two logarithmic sliders set
 * the input light and the luminance gain, and the preview can show a grey-level or a two-level
 * target image. In multiple view, frame sequences are recorded for up to four devices one after
 * another and then played back side by side. Load reads the configuration, fills the device lists,
 * restores the window and the sliders, and then sets up the tube. Handlers never restart the
 * preview directly: they raise flags such as waitForRestart and sequencesGenerated, and
 * once-a-second timers act on them. Closing copies the UI state back into the DataSet before it is
 * written.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Resources;
using System.Threading;
using TubePreview;

namespace VirtestApp
{
	public class MainForm : System.Windows.Forms.Form
	{	
		private System.Windows.Forms.Panel panControl;
		private System.Windows.Forms.Splitter splitter1;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem miAdvanced;
		/// <summary>
		/// The one store for every setting. All reads and writes go through TryGetting, TryStoring,
		/// direct row access or data bindings, and the advanced dialog receives it by reference.
		/// </summary>
		private System.Data.DataSet dsConfig = new DataSet();
		private System.Windows.Forms.ComboBox cbxDevice;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox chkAutoGain;
		private System.Windows.Forms.TrackBar trkLuminanceGain;
		private System.Windows.Forms.TextBox tbxLuminanceGain;
		private System.Windows.Forms.TrackBar trkLightIntensity;
		private System.Windows.Forms.TextBox tbxLightIntensity;
		private System.Windows.Forms.ImageList imageList;
		/// <summary>
		/// Gain range as base-10 exponents, so 0 and 5 stand for gains 1 and 100000. SetupTube
		/// replaces both from the selected device's GainMin and GainMax.
		/// </summary>
		private double minGainScale = 0.0;
		private double maxGainScale = 5.0;
		/// <summary>
		/// Light range as base-10 exponents of InputIntensity. ApplyParameters replaces both from
		/// LightMin and LightMax in the General table.
		/// </summary>
		private double minLightScale = 0.0;
		private double maxLightScale = 6.0; // default 6 (log10): 1 000 000
		private System.Windows.Forms.Label lblLightUnit;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.MenuItem miTarget;
		private System.Windows.Forms.ToolBarButton tbbLoadTarget;
		private System.Windows.Forms.ToolBarButton tbbTargetContrast;
		private System.Windows.Forms.MenuItem miContrast100;
		private System.Windows.Forms.MenuItem miContrast50;
		private System.Windows.Forms.MenuItem miContrast30;
		private System.Windows.Forms.MenuItem miContrast20;
		private System.Windows.Forms.ContextMenu ctxTargetContrast;
		private System.Windows.Forms.MenuItem miRealTarget;
		private System.Windows.Forms.ToolBarButton tbbRealTarget;
		/// <summary>
		/// Each entry is a base-10 exponent on the same scale as minLightScale and maxLightScale.
		/// panControl_Paint draws a tick and a label for each entry that lies strictly inside the
		/// current light range.
		/// </summary>
		private double[] markThresholdsLight = new double[] {2.3979, 2.6989, 2.875, 3, 3.69897, 4.39794, 4.69897, 5, 5.39794, 5.69897, 5.87506126, 6, 6.30102999, 6.47712125, 6.60205999};
		/// <summary>
		/// Intensity given to every pixel of the two-level target that is not full green. The
		/// starting value equals what PredefinedContrast_Clicked sets for index 0, which is 1/50 =
		/// 0.02.
		/// </summary>
		private float contrastFactor = 0.02f;
		private System.Windows.Forms.MenuItem miMode;
		private System.Windows.Forms.MenuItem miLiveView;
		private System.Windows.Forms.MenuItem miMultiView;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton tbbLiveView;
		private System.Windows.Forms.ToolBarButton tbbMultiView;
		private System.Windows.Forms.Panel panMultiView;
		private System.Windows.Forms.Button btnGenerateSeqs;
		private System.Windows.Forms.Panel panSequence4;
		private System.Windows.Forms.ComboBox cbxDevice4;
		private System.Windows.Forms.PictureBox pbxSequence4;
		private System.Windows.Forms.Panel panSequence3;
		private System.Windows.Forms.ComboBox cbxDevice3;
		private System.Windows.Forms.PictureBox pbxSequence3;
		private System.Windows.Forms.Panel panSequence2;
		private System.Windows.Forms.ComboBox cbxDevice2;
		private System.Windows.Forms.PictureBox pbxSequence2;
		private System.Windows.Forms.Panel panSequence1;
		private System.Windows.Forms.ComboBox cbxDevice1;
		private System.Windows.Forms.PictureBox pbxSequence1;
		private System.Windows.Forms.Panel panPreview;
		/// <summary>
		/// Image that SetupTarget and SetupRealTarget turn into the target matrix. Load and the two
		/// target menu handlers replace it.
		/// </summary>
		private System.Drawing.Bitmap targetBitmap;
		private TubePreview.TubePreviewCtl tubePreviewCtl;
		private System.Windows.Forms.Timer tmrRestartPreview = new System.Windows.Forms.Timer();
		private System.Windows.Forms.Timer tmrDisplayMulti = new System.Windows.Forms.Timer();
		private System.Windows.Forms.Timer tmrWaitForGeneration = new System.Windows.Forms.Timer();
		bool realTarget;
		private System.Windows.Forms.ProgressBar pbrSequences;
		/// <summary>
		/// Recorded frames indexed [sequence, frame], sized sequenceCount by frameCount for each
		/// run. The grid keeps the bitmaps handed over by FrameGenerated until the next run
		/// disposes them.
		/// </summary>
		private Bitmap[,] sequencesFrames;
		/// <summary>
		/// Slot i shows sequence i during playback. It is filled in the same panel order as
		/// devicesIndices.
		/// </summary>
		private PictureBox[] sequencesPictureBoxes;
		/// <summary>
		/// Multi-view combo indices of the devices to record. Because of the "None" entry, each is
		/// one more than the matching DeviceSettings row.
		/// </summary>
		private int[] devicesIndices;
		/// <summary>
		/// sequenceIndex is the sequence now being recorded, and bitmapIndex is the next free frame
		/// slot in it.
		/// </summary>
		private int sequenceIndex, bitmapIndex;
		private int sequenceCount, frameCount;
		private System.Windows.Forms.Label lblGenerationProgress;
		/// <summary>
		/// True while tubePreviewCtl_GainAutoChanged is subscribed. It stops a second subscription.
		/// </summary>
		private bool autoGainWaiting;
		/// <summary>
		/// Frame that DisplayMulti_Tick shows next. It wraps to 0 after frameCount.
		/// </summary>
		private int displayIndex;
		/// <summary>
		/// Set by the frame handler when the last sequence is complete. tmrWaitForGeneration_Tick
		/// consumes it and clears it.
		/// </summary>
		private bool sequencesGenerated;
		/// <summary>
		/// Set by SetupTube and by the sequence logic. RestartPreview_Timer clears it and starts
		/// the preview.
		/// </summary>
		private bool waitForRestart;
		private System.Windows.Forms.MenuItem miHelp;
    private System.Windows.Forms.ToolBarButton tbbHelp;
		private System.Windows.Forms.ImageList imgTargets;
		private System.Windows.Forms.ImageList imgTools;
		private System.Windows.Forms.PictureBox pbxInfraLogo1;
		private System.Windows.Forms.PictureBox pbxInfraLogo2;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.ComponentModel.IContainer components;

		public MainForm()
		{
			InitializeComponent();
			// This timer runs for the life of the form. A restart requested through waitForRestart
			// therefore takes effect up to one second later.
			tmrRestartPreview.Interval = 1000;
			tmrRestartPreview.Tick += new EventHandler(this.RestartPreview_Timer);
			tmrRestartPreview.Start();
			// At 20 ms per tick, 36 frames loop in about 0.72 s. The timer is not started here:
			// panMultiView_VisibleChanged and tmrWaitForGeneration_Tick start it.
			tmrDisplayMulti.Interval = 20;
			tmrDisplayMulti.Tick += new EventHandler(this.DisplayMulti_Tick);
			// Polls sequencesGenerated once a second, so the UI is unlocked on the UI thread after
			// recording ends.
			tmrWaitForGeneration.Interval = 1000;
			tmrWaitForGeneration.Tick += new EventHandler(this.tmrWaitForGeneration_Tick);
			tmrWaitForGeneration.Start();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds the control tree. The light slider runs 1..1000 and the gain slider 0..1000, and
		/// every logarithmic mapping in this class divides by those Maximum values. Most menu items
		/// and several toolbar buttons start hidden, so they can be reached only through their
		/// shortcuts. Each toolbar button that acts carries its MenuItem in Tag, and
		/// toolBar_ButtonClick forwards to it. The two multi-view panels are docked to fill and
		/// overlap, so visibility and BringToFront decide which one is seen.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(MainForm));
			this.panControl = new System.Windows.Forms.Panel();
			this.lblLightUnit = new System.Windows.Forms.Label();
			this.tbxLightIntensity = new System.Windows.Forms.TextBox();
			this.trkLightIntensity = new System.Windows.Forms.TrackBar();
			this.tbxLuminanceGain = new System.Windows.Forms.TextBox();
			this.trkLuminanceGain = new System.Windows.Forms.TrackBar();
			this.chkAutoGain = new System.Windows.Forms.CheckBox();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.label1 = new System.Windows.Forms.Label();
			this.cbxDevice = new System.Windows.Forms.ComboBox();
			this.pbxInfraLogo2 = new System.Windows.Forms.PictureBox();
			this.pbxInfraLogo1 = new System.Windows.Forms.PictureBox();
			this.splitter1 = new System.Windows.Forms.Splitter();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miAdvanced = new System.Windows.Forms.MenuItem();
			this.miTarget = new System.Windows.Forms.MenuItem();
			this.miRealTarget = new System.Windows.Forms.MenuItem();
			this.miMode = new System.Windows.Forms.MenuItem();
			this.miLiveView = new System.Windows.Forms.MenuItem();
			this.miMultiView = new System.Windows.Forms.MenuItem();
			this.miHelp = new System.Windows.Forms.MenuItem();
			this.toolBar = new System.Windows.Forms.ToolBar();
			this.tbbLoadTarget = new System.Windows.Forms.ToolBarButton();
			this.tbbTargetContrast = new System.Windows.Forms.ToolBarButton();
			this.ctxTargetContrast = new System.Windows.Forms.ContextMenu();
			this.miContrast100 = new System.Windows.Forms.MenuItem();
			this.miContrast50 = new System.Windows.Forms.MenuItem();
			this.miContrast30 = new System.Windows.Forms.MenuItem();
			this.miContrast20 = new System.Windows.Forms.MenuItem();
			this.tbbRealTarget = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.tbbLiveView = new System.Windows.Forms.ToolBarButton();
			this.tbbMultiView = new System.Windows.Forms.ToolBarButton();
			this.tbbHelp = new System.Windows.Forms.ToolBarButton();
			this.imgTools = new System.Windows.Forms.ImageList(this.components);
			this.panMultiView = new System.Windows.Forms.Panel();
			this.pbrSequences = new System.Windows.Forms.ProgressBar();
			this.btnGenerateSeqs = new System.Windows.Forms.Button();
			this.panSequence4 = new System.Windows.Forms.Panel();
			this.cbxDevice4 = new System.Windows.Forms.ComboBox();
			this.pbxSequence4 = new System.Windows.Forms.PictureBox();
			this.panSequence3 = new System.Windows.Forms.Panel();
			this.cbxDevice3 = new System.Windows.Forms.ComboBox();
			this.pbxSequence3 = new System.Windows.Forms.PictureBox();
			this.panSequence2 = new System.Windows.Forms.Panel();
			this.cbxDevice2 = new System.Windows.Forms.ComboBox();
			this.pbxSequence2 = new System.Windows.Forms.PictureBox();
			this.panSequence1 = new System.Windows.Forms.Panel();
			this.cbxDevice1 = new System.Windows.Forms.ComboBox();
			this.pbxSequence1 = new System.Windows.Forms.PictureBox();
			this.lblGenerationProgress = new System.Windows.Forms.Label();
			this.panPreview = new System.Windows.Forms.Panel();
			this.tubePreviewCtl = new TubePreview.TubePreviewCtl();
			this.imgTargets = new System.Windows.Forms.ImageList(this.components);
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.panControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trkLightIntensity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trkLuminanceGain)).BeginInit();
			this.panMultiView.SuspendLayout();
			this.panSequence4.SuspendLayout();
			this.panSequence3.SuspendLayout();
			this.panSequence2.SuspendLayout();
			this.panSequence1.SuspendLayout();
			this.panPreview.SuspendLayout();
			this.SuspendLayout();
			// 
			// panControl
			// 
			this.panControl.BackColor = System.Drawing.SystemColors.Control;
			this.panControl.Controls.Add(this.lblLightUnit);
			this.panControl.Controls.Add(this.tbxLightIntensity);
			this.panControl.Controls.Add(this.trkLightIntensity);
			this.panControl.Controls.Add(this.tbxLuminanceGain);
			this.panControl.Controls.Add(this.trkLuminanceGain);
			this.panControl.Controls.Add(this.chkAutoGain);
			this.panControl.Controls.Add(this.label1);
			this.panControl.Controls.Add(this.cbxDevice);
			this.panControl.Dock = System.Windows.Forms.DockStyle.Left;
			this.panControl.Location = new System.Drawing.Point(77, 0);
			this.panControl.Name = "panControl";
			this.panControl.Size = new System.Drawing.Size(200, 486);
			this.panControl.TabIndex = 0;
			this.panControl.Resize += new System.EventHandler(this.panControl_Resize);
			this.panControl.Paint += new System.Windows.Forms.PaintEventHandler(this.panControl_Paint);
			// 
			// lblLightUnit
			// 
			this.lblLightUnit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblLightUnit.Font = new System.Drawing.Font("Times New Roman", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.lblLightUnit.Location = new System.Drawing.Point(64, 368);
			this.lblLightUnit.Name = "lblLightUnit";
			this.lblLightUnit.Size = new System.Drawing.Size(32, 23);
			this.lblLightUnit.TabIndex = 8;
			this.lblLightUnit.Text = "ulx";
			this.lblLightUnit.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tbxLightIntensity
			// 
			this.tbxLightIntensity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.tbxLightIntensity.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbxLightIntensity.Location = new System.Drawing.Point(16, 368);
			this.tbxLightIntensity.Name = "tbxLightIntensity";
			this.tbxLightIntensity.Size = new System.Drawing.Size(48, 20);
			this.tbxLightIntensity.TabIndex = 7;
			this.tbxLightIntensity.Text = "0";
			this.tbxLightIntensity.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.tbxLightIntensity.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxLightIntensity_KeyPress);
			this.tbxLightIntensity.Enter += new System.EventHandler(this.tbxLightIntensity_Enter);
			// 
			// trkLightIntensity
			// 
			this.trkLightIntensity.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.trkLightIntensity.AutoSize = false;
			this.trkLightIntensity.Cursor = System.Windows.Forms.Cursors.Hand;
			this.trkLightIntensity.Location = new System.Drawing.Point(24, 16);
			this.trkLightIntensity.Maximum = 1000;
			this.trkLightIntensity.Minimum = 1;
			this.trkLightIntensity.Name = "trkLightIntensity";
			this.trkLightIntensity.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trkLightIntensity.Size = new System.Drawing.Size(32, 352);
			this.trkLightIntensity.TabIndex = 6;
			this.trkLightIntensity.TickFrequency = 0;
			this.trkLightIntensity.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trkLightIntensity.Value = 1;
			this.trkLightIntensity.ValueChanged += new System.EventHandler(this.trkLightIntensity_ValueChanged);
			// 
			// tbxLuminanceGain
			// 
			this.tbxLuminanceGain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.tbxLuminanceGain.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.tbxLuminanceGain.Location = new System.Drawing.Point(112, 368);
			this.tbxLuminanceGain.Name = "tbxLuminanceGain";
			this.tbxLuminanceGain.Size = new System.Drawing.Size(64, 20);
			this.tbxLuminanceGain.TabIndex = 5;
			this.tbxLuminanceGain.Text = "0";
			this.tbxLuminanceGain.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.tbxLuminanceGain.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbxLuminanceGain_KeyPress);
			// 
			// trkLuminanceGain
			// 
			this.trkLuminanceGain.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.trkLuminanceGain.AutoSize = false;
			this.trkLuminanceGain.Cursor = System.Windows.Forms.Cursors.Hand;
			this.trkLuminanceGain.Location = new System.Drawing.Point(120, 16);
			this.trkLuminanceGain.Maximum = 1000;
			this.trkLuminanceGain.Name = "trkLuminanceGain";
			this.trkLuminanceGain.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trkLuminanceGain.Size = new System.Drawing.Size(32, 352);
			this.trkLuminanceGain.TabIndex = 4;
			this.trkLuminanceGain.TickFrequency = 0;
			this.trkLuminanceGain.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trkLuminanceGain.VisibleChanged += new System.EventHandler(this.trkLuminanceGain_VisibleChanged);
			this.trkLuminanceGain.ValueChanged += new System.EventHandler(this.trkLuminanceGain_ValueChanged);
			// 
			// chkAutoGain
			// 
			this.chkAutoGain.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.chkAutoGain.Appearance = System.Windows.Forms.Appearance.Button;
			this.chkAutoGain.ImageAlign = System.Drawing.ContentAlignment.BottomLeft;
			this.chkAutoGain.ImageIndex = 1;
			this.chkAutoGain.ImageList = this.imageList;
			this.chkAutoGain.Location = new System.Drawing.Point(112, 392);
			this.chkAutoGain.Name = "chkAutoGain";
			this.chkAutoGain.Size = new System.Drawing.Size(64, 24);
			this.chkAutoGain.TabIndex = 3;
			this.chkAutoGain.Text = "AGC";
			this.chkAutoGain.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkAutoGain.CheckedChanged += new System.EventHandler(this.chkAutoGain_CheckedChanged);
			// 
			// imageList
			// 
			this.imageList.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Location = new System.Drawing.Point(16, 432);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Selected device";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cbxDevice
			// 
			this.cbxDevice.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDevice.Location = new System.Drawing.Point(16, 448);
			this.cbxDevice.Name = "cbxDevice";
			this.cbxDevice.Size = new System.Drawing.Size(168, 21);
			this.cbxDevice.TabIndex = 1;
			this.cbxDevice.SelectedIndexChanged += new System.EventHandler(this.cbxDevice_SelectedIndexChanged);
			// 
			// pbxInfraLogo2
			// 
			this.pbxInfraLogo2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pbxInfraLogo2.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbxInfraLogo2.Image = ((System.Drawing.Image)(resources.GetObject("pbxInfraLogo2.Image")));
			this.pbxInfraLogo2.Location = new System.Drawing.Point(312, 440);
			this.pbxInfraLogo2.Name = "pbxInfraLogo2";
			this.pbxInfraLogo2.Size = new System.Drawing.Size(129, 34);
			this.pbxInfraLogo2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbxInfraLogo2.TabIndex = 10;
			this.pbxInfraLogo2.TabStop = false;
			this.toolTip1.SetToolTip(this.pbxInfraLogo2, "www.obtarix.com");
			this.pbxInfraLogo2.Click += new System.EventHandler(this.pbxInfraLogo_Click);
			// 
			// pbxInfraLogo1
			// 
			this.pbxInfraLogo1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.pbxInfraLogo1.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbxInfraLogo1.Image = ((System.Drawing.Image)(resources.GetObject("pbxInfraLogo1.Image")));
			this.pbxInfraLogo1.Location = new System.Drawing.Point(312, 440);
			this.pbxInfraLogo1.Name = "pbxInfraLogo1";
			this.pbxInfraLogo1.Size = new System.Drawing.Size(129, 34);
			this.pbxInfraLogo1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbxInfraLogo1.TabIndex = 9;
			this.pbxInfraLogo1.TabStop = false;
			this.toolTip1.SetToolTip(this.pbxInfraLogo1, "www.obtarix.com");
			this.pbxInfraLogo1.Click += new System.EventHandler(this.pbxInfraLogo_Click);
			// 
			// splitter1
			// 
			this.splitter1.Location = new System.Drawing.Point(277, 0);
			this.splitter1.Name = "splitter1";
			this.splitter1.Size = new System.Drawing.Size(5, 486);
			this.splitter1.TabIndex = 1;
			this.splitter1.TabStop = false;
			this.splitter1.Paint += new System.Windows.Forms.PaintEventHandler(this.splitter1_Paint);
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.miAdvanced,
																					 this.miTarget,
																					 this.miRealTarget,
																					 this.miMode,
																					 this.miHelp});
			// 
			// miAdvanced
			// 
			this.miAdvanced.Index = 0;
			this.miAdvanced.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftA;
			this.miAdvanced.Text = "Advanced";
			this.miAdvanced.Visible = false;
			this.miAdvanced.Click += new System.EventHandler(this.miAdvanced_Click);
			// 
			// miTarget
			// 
			this.miTarget.Index = 1;
			this.miTarget.Shortcut = System.Windows.Forms.Shortcut.CtrlT;
			this.miTarget.Text = "Target";
			this.miTarget.Visible = false;
			this.miTarget.Click += new System.EventHandler(this.miTarget_Click);
			// 
			// miRealTarget
			// 
			this.miRealTarget.Index = 2;
			this.miRealTarget.Shortcut = System.Windows.Forms.Shortcut.CtrlR;
			this.miRealTarget.Text = "Real target";
			this.miRealTarget.Visible = false;
			this.miRealTarget.Click += new System.EventHandler(this.miRealTarget_Click);
			// 
			// miMode
			// 
			this.miMode.Index = 3;
			this.miMode.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miLiveView,
																				   this.miMultiView});
			this.miMode.Text = "Mode";
			this.miMode.Visible = false;
			// 
			// miLiveView
			// 
			this.miLiveView.Checked = true;
			this.miLiveView.Index = 0;
			this.miLiveView.Shortcut = System.Windows.Forms.Shortcut.CtrlF2;
			this.miLiveView.Text = "Live view";
			this.miLiveView.Click += new System.EventHandler(this.miLiveView_Click);
			// 
			// miMultiView
			// 
			this.miMultiView.Index = 1;
			this.miMultiView.Shortcut = System.Windows.Forms.Shortcut.CtrlF3;
			this.miMultiView.Text = "Multiple view";
			this.miMultiView.Click += new System.EventHandler(this.miMultiView_Click);
			// 
			// miHelp
			// 
			this.miHelp.Index = 4;
			this.miHelp.Text = "Help";
			this.miHelp.Visible = false;
			this.miHelp.Click += new System.EventHandler(this.miHelp_Click);
			// 
			// toolBar
			// 
			this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar.AutoSize = false;
			this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																					   this.tbbLoadTarget,
																					   this.tbbTargetContrast,
																					   this.tbbRealTarget,
																					   this.toolBarButton1,
																					   this.tbbLiveView,
																					   this.tbbMultiView,
																					   this.tbbHelp});
			this.toolBar.ButtonSize = new System.Drawing.Size(70, 36);
			this.toolBar.Divider = false;
			this.toolBar.Dock = System.Windows.Forms.DockStyle.Left;
			this.toolBar.DropDownArrows = true;
			this.toolBar.ImageList = this.imgTools;
			this.toolBar.Location = new System.Drawing.Point(0, 0);
			this.toolBar.Name = "toolBar";
			this.toolBar.ShowToolTips = true;
			this.toolBar.Size = new System.Drawing.Size(77, 486);
			this.toolBar.TabIndex = 9;
			this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
			// 
			// tbbLoadTarget
			// 
			this.tbbLoadTarget.Tag = this.miTarget;
			this.tbbLoadTarget.Text = "Load target";
			this.tbbLoadTarget.ToolTipText = "Load target into preview";
			this.tbbLoadTarget.Visible = false;
			// 
			// tbbTargetContrast
			// 
			this.tbbTargetContrast.DropDownMenu = this.ctxTargetContrast;
			this.tbbTargetContrast.Enabled = false;
			this.tbbTargetContrast.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.tbbTargetContrast.Text = "Contrast";
			this.tbbTargetContrast.ToolTipText = "Select target contrast";
			this.tbbTargetContrast.Visible = false;
			// 
			// ctxTargetContrast
			// 
			this.ctxTargetContrast.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							  this.miContrast100,
																							  this.miContrast50,
																							  this.miContrast30,
																							  this.miContrast20});
			// 
			// miContrast100
			// 
			this.miContrast100.Checked = true;
			this.miContrast100.Index = 0;
			this.miContrast100.RadioCheck = true;
			this.miContrast100.Text = "100%";
			this.miContrast100.Click += new System.EventHandler(this.PredefinedContrast_Clicked);
			// 
			// miContrast50
			// 
			this.miContrast50.Index = 1;
			this.miContrast50.RadioCheck = true;
			this.miContrast50.Text = "50%";
			this.miContrast50.Click += new System.EventHandler(this.PredefinedContrast_Clicked);
			// 
			// miContrast30
			// 
			this.miContrast30.Index = 2;
			this.miContrast30.RadioCheck = true;
			this.miContrast30.Text = "30%";
			this.miContrast30.Click += new System.EventHandler(this.PredefinedContrast_Clicked);
			// 
			// miContrast20
			// 
			this.miContrast20.Index = 3;
			this.miContrast20.RadioCheck = true;
			this.miContrast20.Text = "20%";
			this.miContrast20.Click += new System.EventHandler(this.PredefinedContrast_Clicked);
			// 
			// tbbRealTarget
			// 
			this.tbbRealTarget.Tag = this.miRealTarget;
			this.tbbRealTarget.Text = "Real target";
			this.tbbRealTarget.ToolTipText = "Load real target";
			this.tbbRealTarget.Visible = false;
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButton1.Visible = false;
			// 
			// tbbLiveView
			// 
			this.tbbLiveView.ImageIndex = 0;
			this.tbbLiveView.Pushed = true;
			this.tbbLiveView.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbLiveView.Tag = this.miLiveView;
			this.tbbLiveView.Text = "Live view";
			this.tbbLiveView.ToolTipText = "Switch to live view (Ctrl+F2)";
			// 
			// tbbMultiView
			// 
			this.tbbMultiView.ImageIndex = 1;
			this.tbbMultiView.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.tbbMultiView.Tag = this.miMultiView;
			this.tbbMultiView.Text = "Multiple view";
			this.tbbMultiView.ToolTipText = "Switch to multiple view (Ctrl+F3)";
			// 
			// tbbHelp
			// 
			this.tbbHelp.ImageIndex = 2;
			this.tbbHelp.Tag = this.miHelp;
			this.tbbHelp.Text = "Manual";
			this.tbbHelp.ToolTipText = "Display Nightmet manual";
			// 
			// imgTools
			// 
			this.imgTools.ImageSize = new System.Drawing.Size(24, 24);
			this.imgTools.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgTools.ImageStream")));
			this.imgTools.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// panMultiView
			// 
			this.panMultiView.BackColor = System.Drawing.Color.DimGray;
			this.panMultiView.Controls.Add(this.pbrSequences);
			this.panMultiView.Controls.Add(this.btnGenerateSeqs);
			this.panMultiView.Controls.Add(this.panSequence4);
			this.panMultiView.Controls.Add(this.panSequence3);
			this.panMultiView.Controls.Add(this.panSequence2);
			this.panMultiView.Controls.Add(this.panSequence1);
			this.panMultiView.Controls.Add(this.lblGenerationProgress);
			this.panMultiView.Controls.Add(this.pbxInfraLogo1);
			this.panMultiView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panMultiView.Location = new System.Drawing.Point(282, 0);
			this.panMultiView.Name = "panMultiView";
			this.panMultiView.Size = new System.Drawing.Size(454, 486);
			this.panMultiView.TabIndex = 12;
			this.panMultiView.Visible = false;
			this.panMultiView.VisibleChanged += new System.EventHandler(this.panMultiView_VisibleChanged);
			this.panMultiView.Paint += new System.Windows.Forms.PaintEventHandler(this.panMultiView_Paint);
			// 
			// pbrSequences
			// 
			this.pbrSequences.Location = new System.Drawing.Point(40, 40);
			this.pbrSequences.Name = "pbrSequences";
			this.pbrSequences.Size = new System.Drawing.Size(256, 16);
			this.pbrSequences.TabIndex = 5;
			this.pbrSequences.Visible = false;
			this.pbrSequences.VisibleChanged += new System.EventHandler(this.pbrSequences_VisibleChanged);
			// 
			// btnGenerateSeqs
			// 
			this.btnGenerateSeqs.BackColor = System.Drawing.SystemColors.Control;
			this.btnGenerateSeqs.Enabled = false;
			this.btnGenerateSeqs.Location = new System.Drawing.Point(152, 8);
			this.btnGenerateSeqs.Name = "btnGenerateSeqs";
			this.btnGenerateSeqs.Size = new System.Drawing.Size(136, 24);
			this.btnGenerateSeqs.TabIndex = 4;
			this.btnGenerateSeqs.Text = "Generate sequences";
			this.btnGenerateSeqs.Click += new System.EventHandler(this.btnGenerateSeqs_Click);
			// 
			// panSequence4
			// 
			this.panSequence4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panSequence4.Controls.Add(this.cbxDevice4);
			this.panSequence4.Controls.Add(this.pbxSequence4);
			this.panSequence4.Location = new System.Drawing.Point(328, 392);
			this.panSequence4.Name = "panSequence4";
			this.panSequence4.Size = new System.Drawing.Size(256, 296);
			this.panSequence4.TabIndex = 3;
			// 
			// cbxDevice4
			// 
			this.cbxDevice4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDevice4.Location = new System.Drawing.Point(8, 264);
			this.cbxDevice4.Name = "cbxDevice4";
			this.cbxDevice4.Size = new System.Drawing.Size(240, 21);
			this.cbxDevice4.TabIndex = 1;
			this.cbxDevice4.SelectedIndexChanged += new System.EventHandler(this.MultipleDevices_Changed);
			// 
			// pbxSequence4
			// 
			this.pbxSequence4.Location = new System.Drawing.Point(0, 0);
			this.pbxSequence4.Name = "pbxSequence4";
			this.pbxSequence4.Size = new System.Drawing.Size(256, 256);
			this.pbxSequence4.TabIndex = 0;
			this.pbxSequence4.TabStop = false;
			// 
			// panSequence3
			// 
			this.panSequence3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panSequence3.Controls.Add(this.cbxDevice3);
			this.panSequence3.Controls.Add(this.pbxSequence3);
			this.panSequence3.Location = new System.Drawing.Point(40, 392);
			this.panSequence3.Name = "panSequence3";
			this.panSequence3.Size = new System.Drawing.Size(256, 296);
			this.panSequence3.TabIndex = 2;
			// 
			// cbxDevice3
			// 
			this.cbxDevice3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDevice3.Location = new System.Drawing.Point(8, 264);
			this.cbxDevice3.Name = "cbxDevice3";
			this.cbxDevice3.Size = new System.Drawing.Size(240, 21);
			this.cbxDevice3.TabIndex = 1;
			this.cbxDevice3.SelectedIndexChanged += new System.EventHandler(this.MultipleDevices_Changed);
			// 
			// pbxSequence3
			// 
			this.pbxSequence3.Location = new System.Drawing.Point(0, 0);
			this.pbxSequence3.Name = "pbxSequence3";
			this.pbxSequence3.Size = new System.Drawing.Size(256, 256);
			this.pbxSequence3.TabIndex = 0;
			this.pbxSequence3.TabStop = false;
			// 
			// panSequence2
			// 
			this.panSequence2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panSequence2.Controls.Add(this.cbxDevice2);
			this.panSequence2.Controls.Add(this.pbxSequence2);
			this.panSequence2.Location = new System.Drawing.Point(328, 64);
			this.panSequence2.Name = "panSequence2";
			this.panSequence2.Size = new System.Drawing.Size(256, 296);
			this.panSequence2.TabIndex = 1;
			// 
			// cbxDevice2
			// 
			this.cbxDevice2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDevice2.Location = new System.Drawing.Point(8, 264);
			this.cbxDevice2.Name = "cbxDevice2";
			this.cbxDevice2.Size = new System.Drawing.Size(240, 21);
			this.cbxDevice2.TabIndex = 1;
			this.cbxDevice2.SelectedIndexChanged += new System.EventHandler(this.MultipleDevices_Changed);
			// 
			// pbxSequence2
			// 
			this.pbxSequence2.Location = new System.Drawing.Point(0, 0);
			this.pbxSequence2.Name = "pbxSequence2";
			this.pbxSequence2.Size = new System.Drawing.Size(256, 256);
			this.pbxSequence2.TabIndex = 0;
			this.pbxSequence2.TabStop = false;
			// 
			// panSequence1
			// 
			this.panSequence1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panSequence1.Controls.Add(this.cbxDevice1);
			this.panSequence1.Controls.Add(this.pbxSequence1);
			this.panSequence1.Location = new System.Drawing.Point(40, 64);
			this.panSequence1.Name = "panSequence1";
			this.panSequence1.Size = new System.Drawing.Size(256, 296);
			this.panSequence1.TabIndex = 0;
			// 
			// cbxDevice1
			// 
			this.cbxDevice1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxDevice1.Location = new System.Drawing.Point(8, 264);
			this.cbxDevice1.Name = "cbxDevice1";
			this.cbxDevice1.Size = new System.Drawing.Size(240, 21);
			this.cbxDevice1.TabIndex = 1;
			this.cbxDevice1.SelectedIndexChanged += new System.EventHandler(this.MultipleDevices_Changed);
			// 
			// pbxSequence1
			// 
			this.pbxSequence1.Location = new System.Drawing.Point(0, 0);
			this.pbxSequence1.Name = "pbxSequence1";
			this.pbxSequence1.Size = new System.Drawing.Size(256, 256);
			this.pbxSequence1.TabIndex = 0;
			this.pbxSequence1.TabStop = false;
			// 
			// lblGenerationProgress
			// 
			this.lblGenerationProgress.AutoSize = true;
			this.lblGenerationProgress.ForeColor = System.Drawing.Color.White;
			this.lblGenerationProgress.Location = new System.Drawing.Point(304, 40);
			this.lblGenerationProgress.Name = "lblGenerationProgress";
			this.lblGenerationProgress.Size = new System.Drawing.Size(0, 16);
			this.lblGenerationProgress.TabIndex = 6;
			this.lblGenerationProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblGenerationProgress.Visible = false;
			// 
			// panPreview
			// 
			this.panPreview.BackColor = System.Drawing.Color.DimGray;
			this.panPreview.Controls.Add(this.tubePreviewCtl);
			this.panPreview.Controls.Add(this.pbxInfraLogo2);
			this.panPreview.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panPreview.Location = new System.Drawing.Point(282, 0);
			this.panPreview.Name = "panPreview";
			this.panPreview.Size = new System.Drawing.Size(454, 486);
			this.panPreview.TabIndex = 15;
			this.panPreview.VisibleChanged += new System.EventHandler(this.panPreview_VisibleChanged);
			this.panPreview.Resize += new System.EventHandler(this.panPreview_Resize);
			this.panPreview.Paint += new System.Windows.Forms.PaintEventHandler(this.panPreview_Paint);
			// 
			// tubePreviewCtl
			// 
			this.tubePreviewCtl.AgcMaxLevel = ((System.Byte)(140));
			this.tubePreviewCtl.AgcMinLevel = ((System.Byte)(120));
			this.tubePreviewCtl.ApplyMtf = true;
			this.tubePreviewCtl.ApplyTarget = false;
			this.tubePreviewCtl.AutomaticGainControl = false;
			this.tubePreviewCtl.BackColor = System.Drawing.Color.Black;
			this.tubePreviewCtl.EBI = 1F;
			this.tubePreviewCtl.GrabFrames = false;
			this.tubePreviewCtl.Location = new System.Drawing.Point(99, 115);
			this.tubePreviewCtl.LuminanceGainAverage = 1F;
			this.tubePreviewCtl.LuminanceGainCoefficient = 1F;
			this.tubePreviewCtl.MaximumLuminanceGain = 10000F;
			this.tubePreviewCtl.MinimumLuminanceGain = 1F;
			this.tubePreviewCtl.ModelPhotonsDeviation = 5;
			this.tubePreviewCtl.ModelPhotonsQuantity = 200;
			this.tubePreviewCtl.Name = "tubePreviewCtl";
			this.tubePreviewCtl.PhotonEfficiency = 1F;
			this.tubePreviewCtl.PhotonThreshold = 65536;
			this.tubePreviewCtl.Size = new System.Drawing.Size(256, 256);
			this.tubePreviewCtl.SpatialNoise = 0F;
			this.tubePreviewCtl.TabIndex = 0;
			this.tubePreviewCtl.TabStop = false;
			// 
			// imgTargets
			// 
			this.imgTargets.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.imgTargets.ImageSize = new System.Drawing.Size(256, 256);
			this.imgTargets.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgTargets.ImageStream")));
			this.imgTargets.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(736, 486);
			this.Controls.Add(this.panMultiView);
			this.Controls.Add(this.panPreview);
			this.Controls.Add(this.splitter1);
			this.Controls.Add(this.panControl);
			this.Controls.Add(this.toolBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = System.Windows.Forms.ImeMode.On;
			this.Menu = this.mainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Nightmet v2.1 ::: www.obtarix.com";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.panControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trkLightIntensity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trkLuminanceGain)).EndInit();
			this.panMultiView.ResumeLayout(false);
			this.panSequence4.ResumeLayout(false);
			this.panSequence3.ResumeLayout(false);
			this.panSequence2.ResumeLayout(false);
			this.panSequence1.ResumeLayout(false);
			this.panPreview.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Windows Forms needs the single-threaded COM apartment on the UI thread, for example for
		/// the clipboard and common dialogs.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// Apply settings
			LoadConfiguration();
			// The combos must hold their items before ApplyGeneralSettings restores the
			// selections. -1 matches no Id, so no device is selected yet.
			LoadDevices(-1);
			// Restoring the selected device fires cbxDevice_SelectedIndexChanged, which already
			// runs SetupTube for that device.
			ApplyGeneralSettings();
			// This runs after the slider positions are restored, so the first InputIntensity uses
			// both the stored position and the stored range.
			ApplyParameters();

			// Load preview background
			try
			{
				// Image 0 of imgTargets is used as the grey-level target. If it is missing, the
				// catch leaves the preview without a target.
				targetBitmap = new Bitmap(imgTargets.Images[0]);
				realTarget = true;
				tbbTargetContrast.Enabled = false;
				SetupRealTarget();
			}
			catch {}

			// Setup tube
			SetupTube(true);
		}

		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The UI state must be copied into dsConfig first. Otherwise StoreConfiguration would
			// write the values loaded at start.
			UpdateGeneralSettings();
			StoreConfiguration();
		}

		/// <summary>
		/// If the file is missing or unreadable, dsConfig stays empty. Every later TryGetting then
		/// returns null.
		/// </summary>
		private void LoadConfiguration()
		{
			try
			{
				dsConfig.ReadXml(Path.Combine(Application.StartupPath, "config.xml"));
				// Marking the loaded rows unchanged makes them the baseline. RejectChanges in
				// ads_Closed then rolls back only later edits and does not drop the loaded data.
				dsConfig.AcceptChanges();
			}
			catch {}
		}

		private void StoreConfiguration()
		{
			try
			{
				// Commits the pending edits, including values stored through bindings and
				// TryStoring.
				dsConfig.AcceptChanges();
				// Writing the schema keeps the column types. The unboxing casts elsewhere need
				// exact types such as int, uint, long, double and bool when the file is read back.
				dsConfig.WriteXml(Path.Combine(Application.StartupPath, "config.xml"), XmlWriteMode.WriteSchema);
			}
			catch (Exception ex)
			{
				// Closing still proceeds after this message. The edits of the session are then not
				// on disk.
				MessageBox.Show(this, "Settings could not be saved: " + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ApplyGeneralSettings()
		{
			// These casts expect General row 0 to hold these columns with these exact types. An
			// unboxing cast fails on a null or on a differently typed value.
			this.Width = (int)TryGetting(dsConfig, "General", 0, "WindowWidth");
			this.Height = (int)TryGetting(dsConfig, "General", 0, "WindowHeight");
			if ((bool)TryGetting(dsConfig, "General", 0, "Maximized")) this.WindowState = FormWindowState.Maximized;
			panControl.Width = (int)TryGetting(dsConfig, "General", 0, "ControlPanelWidth");
			try
			{
				int deviceId = (int)TryGetting(dsConfig, "General", 0, "SelectedDevice");
				// SelectedDevice holds a row Id, not a position. It is mapped back to the row
				// index here.
				for (int i=0; i<dsConfig.Tables["DeviceSettings"].Rows.Count; i++)
					if (deviceId == (int)dsConfig.Tables["DeviceSettings"].Rows[i]["Id"]) 
					{
						// Setting the index fires cbxDevice_SelectedIndexChanged, which
						// reconfigures the tube for this row.
						cbxDevice.SelectedIndex = i;
						break;
					}
			}
			catch {}
			try
			{
				// A stored position outside 1..1000 makes the TrackBar throw, and the slider then
				// keeps its current position.
				trkLightIntensity.Value = (int)dsConfig.Tables["General"].Rows[0]["LightPosition"];
			}
			catch {}
			try
			{
				// The same rule applies here with the range 0..1000.
				trkLuminanceGain.Value = (int)dsConfig.Tables["General"].Rows[0]["GainPosition"];
			}
			catch {}

			// Multiple view
			TryBinding(cbxDevice1, "SelectedIndex", dsConfig, "General.SelectedDevice1");
			// These are two-way bindings on SelectedIndex, so the four combos save themselves into
			// General. UpdateGeneralSettings does not need to store them, and a missing column
			// only means no binding.
			TryBinding(cbxDevice2, "SelectedIndex", dsConfig, "General.SelectedDevice2");
			TryBinding(cbxDevice3, "SelectedIndex", dsConfig, "General.SelectedDevice3");
			TryBinding(cbxDevice4, "SelectedIndex", dsConfig, "General.SelectedDevice4");
		}

		private void UpdateGeneralSettings()
		{
			// TryStoring ignores a missing table, row or column, so these four lines never throw.
			TryStoring(dsConfig, this.Width, "General", 0, "WindowWidth");
			TryStoring(dsConfig, this.Height, "General", 0, "WindowHeight");
			TryStoring(dsConfig, this.WindowState == FormWindowState.Maximized, "General", 0, "Maximized");
			TryStoring(dsConfig, panControl.Width, "General", 0, "ControlPanelWidth");
			try
			{
				// The Id of the selected row is stored rather than its index, so the selection
				// survives rows being added or removed.
				TryStoring(dsConfig, (int)dsConfig.Tables["DeviceSettings"].Rows[cbxDevice.SelectedIndex]["Id"], "General", 0, "SelectedDevice");
			}
			catch {}
			try
			{
				// Positions are stored as raw slider values, not as intensities. They are
				// reinterpreted through the current range on the next start.
				dsConfig.Tables["General"].Rows[0]["LightPosition"] = trkLightIntensity.Value;
			}
			catch {}
			try
			{
				dsConfig.Tables["General"].Rows[0]["GainPosition"] = trkLuminanceGain.Value;
			}
			catch {}

		}

		/// <summary>
		/// Rebuilds all five device lists from DeviceSettings in row order. cbxDevice index i is
		/// row i, and multi-view index i+1 is row i. rowId chooses the preview device by its Id
		/// column.
		/// </summary>
		private void LoadDevices(int rowId)
		{
			// Update Preview panel
			cbxDevice.Items.Clear();

			// Multiple View panel
			int devIdx1 = cbxDevice1.SelectedIndex;
			// Items.Clear resets the selections, so the multi-view indices are saved first and
			// restored by position afterwards.
			int devIdx2 = cbxDevice2.SelectedIndex;
			int devIdx3 = cbxDevice3.SelectedIndex;
			int devIdx4 = cbxDevice4.SelectedIndex;

			cbxDevice1.Items.Clear();
			cbxDevice2.Items.Clear();
			cbxDevice3.Items.Clear();
			cbxDevice4.Items.Clear();
			// "None" at index 0 is what makes a multi-view index one more than its row index.
			cbxDevice1.Items.Add("None");
			cbxDevice2.Items.Add("None");
			cbxDevice3.Items.Add("None");
			cbxDevice4.Items.Add("None");
			int index = -1;
			try
			{
				for (int i=0; i<dsConfig.Tables["DeviceSettings"].Rows.Count; i++)
				{
					string name = dsConfig.Tables["DeviceSettings"].Rows[i]["Name"].ToString();
					cbxDevice.Items.Add(name);
					cbxDevice1.Items.Add(name);
					cbxDevice2.Items.Add(name);
					cbxDevice3.Items.Add(name);
					cbxDevice4.Items.Add(name);
					// If Ids repeat, the last matching row wins because the loop does not stop at
					// a match.
					if (rowId == (int)dsConfig.Tables["DeviceSettings"].Rows[i]["Id"])
					{
						index = i;
					}
				}
			}
			catch{}
			// With no device rows the combo is disabled, and SetupTube falls back to the
			// DefaultDevice table.
			cbxDevice.Enabled = cbxDevice.Items.Count > 0;
			// If rowId matches no row, index stays -1 and the default device is used.
			cbxDevice.SelectedIndex = index;

			// Multiple View panel
			cbxDevice1.SelectedIndex = devIdx1;
			// Each assignment fires MultipleDevices_Changed, which re-evaluates whether sequences
			// can be generated.
			cbxDevice2.SelectedIndex = devIdx2;
			cbxDevice3.SelectedIndex = devIdx3;
			cbxDevice4.SelectedIndex = devIdx4;

		}

		private void ApplyParameters()
		{
			// Loading light intensity and gain parameters
			minLightScale = Math.Log10((uint)TryGetting(dsConfig, "General", 0, "LightMin"));
			// LightMin and LightMax are stored as uint. For example, 1 and 1000000 give exponents
			// 0 and 6.
			maxLightScale = Math.Log10((uint)TryGetting(dsConfig, "General", 0, "LightMax"));
			// Running the slider handler again turns the unchanged position into an intensity
			// within the new range.
			trkLightIntensity_ValueChanged(trkLightIntensity, new EventArgs());
			// Repaints the scale, because its ticks and end labels depend on the light range.
			panControl.Invalidate();
		}

		/// <summary>
		/// Adds a data binding and ignores any failure, such as a missing table or column in the
		/// data member path.
		/// </summary>
		public static void TryBinding(Control ctl, string property, object dataSource, string dataMember)
		{
			try
			{
				ctl.DataBindings.Add(property, dataSource, dataMember);
			}
			catch{}
		}

		/// <summary>
		/// Writes one cell and ignores a missing table, row or column, or a value of the wrong
		/// type.
		/// </summary>
		public static void TryStoring(DataSet dataSet, object obj, string tableName, int rowIndex, string columnName)
		{
			try
			{
				dataSet.Tables[tableName].Rows[rowIndex][columnName] = obj;
			}
			catch{}
		}

		/// <summary>
		/// Returns the cell value. A missing table, row or column gives null, while an empty cell
		/// gives DBNull.Value. Either one makes a later unboxing cast throw, which is why most
		/// callers sit inside try blocks.
		/// </summary>
		public static object TryGetting(DataSet dataSet, string tableName, int rowIndex, string columnName)
		{
			object obj = null;
			try
			{
				obj = dataSet.Tables[tableName].Rows[rowIndex][columnName];
			}
			catch{}

			return obj;
		}

		private void SetupTube(bool changePreview)
		{
			// Stops the preview, reloads the palette, applies the selected device's parameters and
			// MTF points, and regenerates spatial noise. The restart is left to
			// RestartPreview_Timer.
			if (tubePreviewCtl != null)
			{
				// Disable devices changing
				cbxDevice.Enabled = false;

				// Stop previewing
				tubePreviewCtl.StopPreview();

				// Load palette
				try
				{
					// The palette path comes from General.PaletteFile. If it is missing or
					// unreadable, the control keeps its current palette.
					using (FileStream input = new FileStream((string)dsConfig.Tables["General"].Rows[0]["PaletteFile"], FileMode.Open, FileAccess.Read))
					{
						BinaryReader reader = new BinaryReader(input);
						// The first 24 bytes are skipped. Then 256 entries of 4 bytes each are read,
						// and the first three bytes of each entry become R, G and B.
						reader.ReadBytes(24);
						// Read the palette
						byte[] entries = reader.ReadBytes(1024);
						Color[] colors = new Color[256];
						// Entry i starts at byte i*4. A file shorter than 24 + 1024 bytes makes
						// ReadBytes return fewer bytes, the indexing throws, and the palette is
						// left unchanged.
						for (int i=0; i<colors.Length; i++)
							colors[i] = Color.FromArgb(entries[i*4], entries[i*4+1], entries[i*4+2]);
						tubePreviewCtl.LoadPalette(colors);
					}
				}
				catch {}

				// A negative index means no row is selected. Settings then come from the
				// DefaultDevice table, and MTF points from rows with no DeviceId.
				if (cbxDevice.SelectedIndex < 0) // Default (0)
				{
					// Each cast names the stored type. Photon values are long and int, sizes and
					// gain limits are uint, AGC levels are byte, and coefficients are double
					// narrowed to float.
					tubePreviewCtl.ModelPhotonsQuantity = (long)TryGetting(dsConfig, "DefaultDevice", 0, "PhotonAverage");
					tubePreviewCtl.ModelPhotonsDeviation = (int)TryGetting(dsConfig, "DefaultDevice", 0, "PhotonStd");
					tubePreviewCtl.MicrochannelSize = (uint)TryGetting(dsConfig, "DefaultDevice", 0, "MicroSize");
					tubePreviewCtl.LuminanceGainCoefficient = (float)(double)TryGetting(dsConfig, "DefaultDevice", 0, "GainCoeff");
					tubePreviewCtl.SpatialNoise = (float)(double)TryGetting(dsConfig, "DefaultDevice", 0, "SpatialNoise");
					tubePreviewCtl.EBI = (float)(double)TryGetting( dsConfig, "DefaultDevice", 0, "Ebi");
					tubePreviewCtl.PhotonEfficiency = (float)(double)TryGetting( dsConfig, "DefaultDevice", 0, "PhotonEfficiency");
					tubePreviewCtl.PhotonThreshold = (long)TryGetting( dsConfig, "DefaultDevice", 0, "PhotonThreshold");
					// Setting Checked fires chkAutoGain_CheckedChanged. That stores the same flag
					// back and enables or disables the manual gain controls.
					chkAutoGain.Checked = (bool)TryGetting(dsConfig, "DefaultDevice", 0, "AutoGain");
					tubePreviewCtl.AgcMinLevel = (byte)TryGetting(dsConfig, "DefaultDevice", 0, "AgcMin");
					tubePreviewCtl.AgcMaxLevel = (byte)TryGetting(dsConfig, "DefaultDevice", 0, "AgcMax");
					tubePreviewCtl.MinimumLuminanceGain = (uint)TryGetting(dsConfig, "DefaultDevice", 0, "GainMin");
					tubePreviewCtl.MaximumLuminanceGain = (uint)TryGetting(dsConfig, "DefaultDevice", 0, "GainMax");
					// For example, GainMin 1 and GainMax 10000 give exponents 0 and 4 for the gain
					// slider mapping.
					minGainScale = Math.Log10(tubePreviewCtl.MinimumLuminanceGain);
					maxGainScale = Math.Log10(tubePreviewCtl.MaximumLuminanceGain);
					// Recomputes LuminanceGainAverage at the unchanged slider position under the
					// new gain range.
					trkLuminanceGain_ValueChanged(trkLuminanceGain, new EventArgs());
					// The gain slider's visibility comes from EnableAgc. Its VisibleChanged
					// handler shows or hides the text box and the AGC button with it.
					trkLuminanceGain.Visible = (bool)TryGetting(dsConfig, "DefaultDevice", 0, "EnableAgc");

					// Apply MTF if true
					try
					{
						// Points are sorted by ascending spatial frequency before they are passed
						// to CalculateMtf.
						DataRow[] dr = dsConfig.Tables["MtfChar"].Select("DeviceId IS Null AND Attached = True", "SpatialFreq ASC");
						// sp and mt are parallel arrays. Index i pairs the spatial frequency and
						// the MTF value of one point.
						float[] sp = new float[dr.Length];
						float[] mt = new float[dr.Length];
						for (int i=0; i<sp.Length; i++)
						{
							// The cast to float requires single-typed columns. Any mismatch leaves
							// the previous MTF in place.
							sp[i] = (float)dr[i]["SpatialFreq"];
							mt[i] = (float)dr[i]["MtfValue"];
						}
						tubePreviewCtl.CalculateMtf(sp, mt);
						// Only this branch sets ApplyMtf. The device branch leaves it as it is.
						tubePreviewCtl.ApplyMtf = true;
					}
					catch {}
				}
				else
				{
					try
					{
						// The combo index can be used as the row index because LoadDevices lists
						// the rows in row order.
						tubePreviewCtl.ModelPhotonsQuantity = (long)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "PhotonAverage");
						tubePreviewCtl.ModelPhotonsDeviation = (int)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "PhotonStd");
						tubePreviewCtl.MicrochannelSize = (uint)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "MicroSize");
						tubePreviewCtl.LuminanceGainCoefficient = (float)(double)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "GainCoeff");
						tubePreviewCtl.SpatialNoise = (float)(double)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "SpatialNoise");
						tubePreviewCtl.EBI = (float)(double)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "Ebi");
						tubePreviewCtl.PhotonEfficiency = (float)(double)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "PhotonEfficiency");
						tubePreviewCtl.PhotonThreshold = (long)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "PhotonThreshold");
						chkAutoGain.Checked = (bool)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "AutoGain");
						tubePreviewCtl.AgcMinLevel = (byte)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "AgcMin");
						tubePreviewCtl.AgcMaxLevel = (byte)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "AgcMax");
						tubePreviewCtl.MinimumLuminanceGain = (uint)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "GainMin");
						tubePreviewCtl.MaximumLuminanceGain = (uint)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "GainMax");
						minGainScale = Math.Log10(tubePreviewCtl.MinimumLuminanceGain);
						maxGainScale = Math.Log10(tubePreviewCtl.MaximumLuminanceGain);
						trkLuminanceGain_ValueChanged(trkLuminanceGain, new EventArgs());
						trkLuminanceGain.Visible = (bool)TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "EnableAgc");

						// Apply MTF if true
						try
						{
							// The Id is inserted as text into the filter expression, so only that
							// device's attached points are selected.
							string devId = dsConfig.Tables["DeviceSettings"].Rows[cbxDevice.SelectedIndex]["Id"].ToString();
							DataRow[] dr = dsConfig.Tables["MtfChar"].Select("DeviceId = " + devId + " AND Attached = True", "SpatialFreq ASC");
							float[] sp = new float[dr.Length];
							float[] mt = new float[dr.Length];
							for (int i=0; i<sp.Length; i++)
							{
								sp[i] = (float)dr[i]["SpatialFreq"];
								mt[i] = (float)dr[i]["MtfValue"];
							}
							tubePreviewCtl.CalculateMtf(sp, mt);
						}
						catch {}
					}
					catch {}
				}

				// Calculate spatial noise
				try
				{
					// Runs after SpatialNoise has been set above, so the noise follows the newly
					// applied device.
					tubePreviewCtl.GenerateSpatialNoise();
				}
				catch {}

				// The preview is not restarted here. RestartPreview_Timer sees this flag within a
				// second and starts it.
				waitForRestart = true;
				
			}// end if (tubePreviewCtl != null)
		}

		private void miAdvanced_Click(object sender, System.EventArgs e)
		{
			// Not modal: the dialog's OK and Cancel close it only then, and Closed reports the
			// result.
			AdvancedSettings ads = new AdvancedSettings(ref dsConfig);
			// The dialog can pause the preview while it edits, apply changes live, and report its
			// result on close.
			ads.HoldPreview += new EventHandler(ads_HoldPreview);
			ads.Apply += new EventHandler(ads_Apply);
			ads.Closed += new EventHandler(ads_Closed);
			ads.Show();
		}

		private void chkAutoGain_CheckedChanged(object sender, System.EventArgs e)
		{			
			if (tubePreviewCtl != null)
			{
				tubePreviewCtl.AutomaticGainControl = chkAutoGain.Checked;
				// The flag is stored on the row in use: DefaultDevice when nothing is selected,
				// otherwise the selected DeviceSettings row.
				if (cbxDevice.SelectedIndex < 0) TryStoring(dsConfig, chkAutoGain.Checked, "DefaultDevice", 0, "AutoGain");
				else TryStoring(dsConfig, chkAutoGain.Checked, "DeviceSettings", cbxDevice.SelectedIndex, "AutoGain");

				// While AGC is on, the disabled slider makes trkLuminanceGain_ValueChanged ignore
				// changes. The positions set by tubePreviewCtl_GainAutoChanged therefore do not
				// feed back into LuminanceGainAverage.
				trkLuminanceGain.Enabled = tbxLuminanceGain.Enabled = !chkAutoGain.Checked;
				// Picks image 3 or 2 of imageList for the on or off state.
				chkAutoGain.ImageIndex = chkAutoGain.Checked ? 3 : 2;
				// Running the light handler subscribes tubePreviewCtl_GainAutoChanged, so the
				// slider follows the first automatic gain change.
				if (chkAutoGain.Checked) trkLightIntensity_ValueChanged(trkLightIntensity, new EventArgs());
			}
		}

		private void trkLuminanceGain_ValueChanged(object sender, System.EventArgs e)
		{
			// Hidden or disabled means the gain is controlled elsewhere, so moving the slider then
			// does nothing.
			if (trkLuminanceGain.Enabled && trkLuminanceGain.Visible && tubePreviewCtl != null)
			{
				// The gain slider maps 0..1000 logarithmically between the minimum and maximum
				// gain. For example, with gain 1..10000 (scales 0 and 4), position 500 gives 10^2
				// = 100.
				tubePreviewCtl.LuminanceGainAverage = (float)Math.Pow(10.0, minGainScale + (maxGainScale - minGainScale) * trkLuminanceGain.Value / trkLuminanceGain.Maximum);
				// F0 drops the fraction. For example, 99.6 is shown as "100".
				tbxLuminanceGain.Text = string.Format("{0:F0}", tubePreviewCtl.LuminanceGainAverage);
			}
		}

		private void tbxLuminanceGain_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// 0x0D is the Enter key. Other keys only edit the text.
			if (e.KeyChar == 0x0D && tubePreviewCtl != null)
				try
				{
					double val = Math.Log10(double.Parse(tbxLuminanceGain.Text));
					// This is the inverse of the mapping in trkLuminanceGain_ValueChanged,
					// truncated to an integer position. An unparsable or out-of-range entry
					// throws, and the catch rewrites the box from the current slider value.
					trkLuminanceGain.Value = (int)(trkLuminanceGain.Maximum * (val - minGainScale) / (maxGainScale - minGainScale));
				}
				catch
				{
					// Rewrites the box from the current slider position, so an invalid entry is
					// replaced by the gain in use.
					trkLuminanceGain_ValueChanged(trkLuminanceGain, new EventArgs());
				}
		}

		private void cbxDevice_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Reconfigures the tube for the new device. The preview restarts on the next timer
			// tick.
			SetupTube(true);
			// Runs after SetupTube, so AGC subscriptions and the displayed intensity match the new
			// device.
			trkLightIntensity_ValueChanged(trkLightIntensity, new EventArgs());
		}

		private void trkLightIntensity_ValueChanged(object sender, System.EventArgs e)
		{
			if (tubePreviewCtl != null)
			{
				// autoGainWaiting keeps tubePreviewCtl_GainAutoChanged subscribed at most once,
				// however often the light slider moves before the gain settles.
				if (tubePreviewCtl.AutomaticGainControl && !autoGainWaiting)
				{
					autoGainWaiting = true;
					// The subscription lasts until the next automatic gain change, which removes
					// it.
					tubePreviewCtl.GainAutoChanged += new EventHandler(tubePreviewCtl_GainAutoChanged);
				}

				// The slider position 1..1000 maps logarithmically between 10^minLightScale and
				// 10^maxLightScale. For example, with scales 0 and 6, position 500 gives 10^3 =
				// 1000. The cast to uint truncates the fraction.
				tubePreviewCtl.InputIntensity = (uint)Math.Pow(10.0, minLightScale + (maxLightScale - minLightScale) * trkLightIntensity.Value / trkLightIntensity.Maximum);

				// InputIntensity is in micro-lux. Below 1000 it is shown as whole micro-lux, below
				// 1,000,000 as milli-lux, and otherwise as lux.
				if (tubePreviewCtl.InputIntensity < 1e3)
				{
					// A char plus a string concatenates into a string.
					lblLightUnit.Text = 'μ' + "lx";
					// Below 1000 the value is shown as whole micro-lux with no scaling.
					tbxLightIntensity.Text = string.Format("{0}", tubePreviewCtl.InputIntensity);
				}
				else if (tubePreviewCtl.InputIntensity < 1e6)
				{
					lblLightUnit.Text = "mlx";
					// Decimals shrink as the value grows. For example, 250000 shows "250.0", 50000
					// shows "50.00" and 600000 shows "600".
					tbxLightIntensity.Text = string.Format("{0:F" + (tubePreviewCtl.InputIntensity > 5e5 ? "0" : tubePreviewCtl.InputIntensity > 1e5 ? "1" : "2") + "}", tubePreviewCtl.InputIntensity * 1e-3);
				}
				else
				{
					lblLightUnit.Text = "lx";
					// For example, 2500000 is shown as "2.5".
					tbxLightIntensity.Text = string.Format("{0:F1}", tubePreviewCtl.InputIntensity * 1e-6);
				}
			}
		}

		private void panPreview_Resize(object sender, System.EventArgs e)
		{
			// The control is kept centred in the panel whenever the panel resizes.
			tubePreviewCtl.Location = new Point(panPreview.Width/2 - tubePreviewCtl.Width/2, panPreview.Height/2 - tubePreviewCtl.Height/2);
		}

		private void RestartPreview_Timer(object sender, System.EventArgs e)
		{
			// Check when palette and/or target have been loaded and restart the preview
			if (waitForRestart)
			{
				// The flag is cleared first, so the next tick does not start the preview a second
				// time.
				waitForRestart = false;

				// Restarts the preview that SetupTube stopped.
				tubePreviewCtl.StartPreview();
				// Re-enables the device combo that SetupTube disabled, unless the list is empty.
				cbxDevice.Enabled = cbxDevice.Items.Count > 0;

				// Generating sequences
				if (sequenceIndex < sequenceCount)
				{
					// The text follows sequenceIndex. Index 3 and anything above it show the
					// fourth label.
					lblGenerationProgress.Text = sequenceIndex == 0 ? "Generating 1st sequence..." : sequenceIndex == 1 ? "Generating 2nd sequence..." : sequenceIndex == 2 ? "Generating 3rd sequence..." : "Generating 4th sequence...";
					// With AGC on, frames are not grabbed until the control reports a gain change.
					// Recording then starts after the gain has adjusted to the new device.
					if (tubePreviewCtl.AutomaticGainControl) 
					{
						// The await handler subscribes FrameGenerated only after the gain has
						// adjusted to the device just set up.
						tubePreviewCtl.GainAutoChanged += new EventHandler(tubePreviewCtl_GainAutoChangedAwait);
						// Running the light handler again makes the control recompute its input,
						// which produces the gain change awaited above.
						trkLightIntensity_ValueChanged(trkLightIntensity, new EventArgs());
					}
					else
					{
						// Without AGC, grabbing starts at once on this tick.
						tubePreviewCtl.FrameGenerated += new TubePreview.FrameGenerate(tubePreviewCtl_FrameGenerated);
						tubePreviewCtl.GrabFrames = true;
					}
				}
			}
		}

		private void tubePreviewCtl_GainAutoChanged(object sender, System.EventArgs e)
		{
			// If AGC was turned off before the change arrived, nothing is updated.
			if (chkAutoGain.Checked)
			{
				// Clearing the flag allows the next light change to subscribe again.
				autoGainWaiting = false;
				try
				{
					double val = Math.Log10(tubePreviewCtl.LuminanceGainAverage);
					// This is the inverse of the gain mapping. For example, gain 100 with
					// exponents 0 and 4 gives 1000*2/4 = 500.
					trkLuminanceGain.Value = (int)(trkLuminanceGain.Maximum * (val - minGainScale) / (maxGainScale - minGainScale));
					tbxLuminanceGain.Text = string.Format("{0:F0}", tubePreviewCtl.LuminanceGainAverage);
				}
				catch {}
				finally
				{
					// Removing with a new delegate works because delegates compare equal by target
					// and method.
					tubePreviewCtl.GainAutoChanged -= new EventHandler(tubePreviewCtl_GainAutoChanged);
				}
			}
		}

		private void panControl_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Draws the rotated captions, the ticks and labels of the light scale, and, when the
			// gain slider is visible, the gain scale. Every mapping used by the sliders is redone
			// here.
			Graphics gph = e.Graphics;
			gph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			// The fonts and the format are created on each paint and disposed at the end of this
			// method.
			StringFormat format = new StringFormat();
			Font fontSmaller = new Font("Times New Roman", 8);
			Font fontSmall = new Font("Times New Roman", 10, FontStyle.Bold);
			Font fontNormal = new Font("Times New Roman", 11, FontStyle.Bold);
			gph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			// These are the range ends in micro-lux, used for the end labels.
			double minLight = Math.Pow(10.0, minLightScale);
			double maxLight = Math.Pow(10.0, maxLightScale);

			format.LineAlignment = StringAlignment.Far;
			// Text is rotated a quarter turn so the captions run upward along the sliders.
			gph.TranslateTransform(0, panControl.Height);
			gph.RotateTransform(-90);
			// After the rotation, x runs up the panel and y runs right. This moves the origin to
			// the light slider's middle and its left edge.
			gph.TranslateTransform(trkLightIntensity.Top + trkLightIntensity.Height/2, trkLightIntensity.Left);
			gph.DrawString("INPUT LIGHT INTENSITY", fontNormal, SystemBrushes.ControlText, 0, 0, format);
			
			if (trkLuminanceGain.Visible)
			{
				// Along the rotated axes, y is horizontal. This shifts the caption by the
				// horizontal distance between the two sliders.
				gph.TranslateTransform(0, trkLuminanceGain.Left - trkLightIntensity.Left);
				gph.DrawString("LUMINANCE GAIN", fontNormal, SystemBrushes.ControlText, 0, 0, format);
			}

			// Ticks and labels are drawn in normal, unrotated coordinates.
			gph.ResetTransform();

			double val;
			int gap = 11;
			// 11 pixels at each end of the track are excluded, so the marks line up with the thumb
			// travel.
			int new_height = trkLightIntensity.Height - gap*2;
			format.LineAlignment = StringAlignment.Center;
			foreach (double dval in markThresholdsLight)
			{
				val = dval;
				// Strict comparisons skip the ends, which get their own labels below.
				if (minLightScale < val && maxLightScale > val)
				{
					double mark = val - minLightScale;
					// This is the same logarithmic mapping as the slider. For example, with scales
					// 0 and 6, a mark at 3 sits at position 500, halfway up.
					int markPos = (int)(mark * trkLightIntensity.Maximum / (maxLightScale - minLightScale));
					// This converts the slider position to pixels. For example, with a 352 px
					// track the usable height is 330, and position 500 lies 165 px above the
					// bottom margin.
					int posY = (int)((double)(markPos*new_height)/trkLightIntensity.Maximum);

					// A small triangle 4 px wide points at the track from its right side.
					gph.FillPolygon(Brushes.Black, new Point[] {	new Point(trkLightIntensity.Right+1, trkLightIntensity.Bottom-posY-gap), 
																new Point(trkLightIntensity.Right+5, trkLightIntensity.Bottom-posY-gap-2), 
																new Point(trkLightIntensity.Right+5, trkLightIntensity.Bottom-posY-gap+2)});
					mark = Math.Pow(10.0, val);
					// The unit follows the exponent: 6 or more is shown in lux, 3 or more in
					// milli-lux, and the rest in micro-lux.
					gph.DrawString(val >= 6 ? string.Format("{0:F1} lx", mark * 1e-6) : val >= 3 ? string.Format("{0:F0}mlx", mark * 1e-3) : string.Format("{0:F0}{1}lx", mark, 'μ'), fontSmaller, SystemBrushes.ControlText, trkLightIntensity.Right+6, trkLightIntensity.Bottom-posY-gap, format);
				}
			}
			format.LineAlignment = StringAlignment.Near;
			format.Alignment = StringAlignment.Near;
			// The range maximum is drawn near the top of the track and the minimum near its
			// bottom.
			gph.DrawString(maxLightScale >= 6 ? string.Format("{0:F0} lx", maxLight * 1e-6) : maxLightScale >= 3 ? string.Format("{0:F0}mlx", maxLight * 1e-3) : string.Format("{0:F0}{1}lx", maxLight, 'μ'), fontSmall, SystemBrushes.ControlText, trkLightIntensity.Right+5, trkLightIntensity.Top+5, format);
			format.LineAlignment = StringAlignment.Far;
			gph.DrawString(minLightScale >= 6 ? string.Format("{0:F0} lx", minLight * 1e-6) : minLightScale >= 3 ? string.Format("{0:F0}mlx", minLight * 1e-3) : string.Format("{0:F0}{1}lx", minLight, 'μ'), fontSmall, SystemBrushes.ControlText, trkLightIntensity.Right+5, trkLightIntensity.Bottom-5, format);


			if (trkLuminanceGain.Visible)
			{
				format.LineAlignment = StringAlignment.Center;
				// maxLight is reused here to hold the maximum gain.
				maxLight = Math.Pow(10.0, maxGainScale);
				// The step is a tenth of the maximum gain, or a fifth when the minimum exponent is
				// below 2. For example, gain 1..10000 gives ticks at 2000, 4000, 6000 and 8000.
				double step = maxLight / 10;
				if (minGainScale < 2) step = maxLight / 5;
				// The loop starts at 0. Log10(0) is negative infinity and fails the range test, so
				// no mark is drawn for it.
				for (double i=0.0; i<maxLight; i+=step)
				{
					val = Math.Log10(i);
					if (minGainScale < val && maxGainScale > val)
					{
						double mark = val - minGainScale;
						int markPos = (int)(mark * trkLuminanceGain.Maximum / (maxGainScale - minGainScale));
						int posY = (int)((double)(markPos*new_height)/trkLuminanceGain.Maximum);
						gph.FillPolygon(Brushes.Black, new Point[] {	new Point(trkLuminanceGain.Right+1, trkLuminanceGain.Bottom-posY-gap), 
																	   new Point(trkLuminanceGain.Right+5, trkLuminanceGain.Bottom-posY-gap-2), 
																	   new Point(trkLuminanceGain.Right+5, trkLuminanceGain.Bottom-posY-gap+2)});
						mark = Math.Pow(10.0, val);
						// Each label is the tick's gain value, rounded to an integer.
						gph.DrawString(string.Format("{0:F0}", Math.Pow(10.0, val)), fontSmaller, SystemBrushes.ControlText, trkLuminanceGain.Right+6, trkLuminanceGain.Bottom-posY-gap, format);
					}
				}
				format.LineAlignment = StringAlignment.Near;
				format.Alignment = StringAlignment.Near;
				gph.DrawString(string.Format("{0:F0}", Math.Pow(10.0, maxGainScale)), fontSmall, SystemBrushes.ControlText, trkLuminanceGain.Right+5, trkLuminanceGain.Top+5, format);
				format.LineAlignment = StringAlignment.Far;
				gph.DrawString(string.Format("{0:F0}", Math.Pow(10.0, minGainScale)), fontSmall, SystemBrushes.ControlText, trkLuminanceGain.Right+5, trkLuminanceGain.Bottom-5, format);
			}
			format.Dispose();
			fontSmaller.Dispose();
			fontSmall.Dispose();
			fontNormal.Dispose();
		}

		private void panControl_Resize(object sender, System.EventArgs e)
		{
			// Tick positions depend on the slider heights, so a resize needs a full repaint.
			panControl.Invalidate();
		}

		private void splitter1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics gph = e.Graphics;
			// Blends the control panel's colour into the preview panel's colour across the
			// splitter's width.
			LinearGradientBrush br = new LinearGradientBrush( splitter1.ClientRectangle, panControl.BackColor, panPreview.BackColor, LinearGradientMode.Horizontal);
			gph.FillRectangle(br, splitter1.ClientRectangle);
			br.Dispose();
		}

		private void tbxLightIntensity_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			if (e.KeyChar == 0x0D)
			{
				// A failed parse leaves light at 0. That is below any minimum of 1 or more, so the
				// current intensity is kept.
				uint light = 0;
				try
				{
					// The number is read in the unit shown at that moment. For example, "2.5" with
					// "lx" gives 2500000, and with "mlx" gives 2500.
					switch (lblLightUnit.Text)
					{
						case "lx":
							light = (uint)(double.Parse(tbxLightIntensity.Text) * 1e6);
							break;
						case "mlx":
							light = (uint)(double.Parse(tbxLightIntensity.Text) * 1e3);
							break;
						default:
							light = (uint)(double.Parse(tbxLightIntensity.Text));
							break;
					}
				}
				catch
				{
					// Undo returns the box to its text before the last edit.
					tbxLightIntensity.Undo();
				}
				// A typed value outside the configured light range is ignored. The previous
				// InputIntensity stays and is shown again below.
				int maxLight = (int)Math.Pow(10.0, maxLightScale);
				int minLight = (int)Math.Pow(10.0, minLightScale);

				// The uint and int operands are compared as long values, so no overflow occurs
				// here.
				if (light >= minLight && light <= maxLight) tubePreviewCtl.InputIntensity = light;

				// The unit and text are refreshed from the value in use, whether the input was
				// accepted or not.
				if (tubePreviewCtl.InputIntensity < 1e3)
				{
					lblLightUnit.Text = 'μ' + "lx";
					tbxLightIntensity.Text = string.Format("{0}", tubePreviewCtl.InputIntensity);
				}
				else if (tubePreviewCtl.InputIntensity < 1e6)
				{
					lblLightUnit.Text = "mlx";
					tbxLightIntensity.Text = string.Format("{0:F" + (tubePreviewCtl.InputIntensity > 5e5 ? "0" : tubePreviewCtl.InputIntensity > 1e5 ? "1" : "2") + "}", tubePreviewCtl.InputIntensity * 1e-3);
				}
				else
				{
					lblLightUnit.Text = "lx";
					tbxLightIntensity.Text = string.Format("{0:F1}", tubePreviewCtl.InputIntensity * 1e-6);
				}

				// The handler is detached while the slider is moved to match. Otherwise
				// ValueChanged would recompute the intensity from the truncated slider position
				// and overwrite the exact typed value.
				trkLightIntensity.ValueChanged -= new EventHandler(trkLightIntensity_ValueChanged);
				try
				{
					// A value that maps outside 1..1000 makes the TrackBar throw. The slider then
					// keeps its old position while the typed intensity still applies.
					trkLightIntensity.Value = (int)((Math.Log10(tubePreviewCtl.InputIntensity)-minLightScale)*trkLightIntensity.Maximum/(maxLightScale-minLightScale));
				}
				catch
				{}
				// The handler is attached again, so later slider moves update the intensity as
				// usual.
				trkLightIntensity.ValueChanged += new EventHandler(trkLightIntensity_ValueChanged);
				// Selecting the text lets the next entry replace it.
				tbxLightIntensity.SelectAll();
			}
		}

		private void ads_HoldPreview(object sender, System.EventArgs e)
		{
			// The dialog passes a boolean as the sender. true while live view is visible stops the
			// preview, and anything else starts it.
			if (tubePreviewCtl != null)
				if ((bool)sender && panPreview.Visible)
					tubePreviewCtl.StopPreview();
				else 
					tubePreviewCtl.StartPreview();
		}

		private void trkLuminanceGain_VisibleChanged(object sender, System.EventArgs e)
		{
			// The text box and the AGC button share the slider's visibility. The repaint adds or
			// removes the gain caption and scale.
			tbxLuminanceGain.Visible = chkAutoGain.Visible = trkLuminanceGain.Visible;
			panControl.Invalidate();
		}

		private void tbxLightIntensity_Enter(object sender, System.EventArgs e)
		{
			// Focusing the box selects its text, so typing replaces the value.
			tbxLightIntensity.SelectAll();
		}


		private void ads_Apply(object sender, System.EventArgs e)
		{
			// The preview is reconfigured from the edited settings while the dialog stays open.
			SetupTube(false);
			ApplyParameters();
			// LoadDevices reselects by row Id, as in ads_Closed.
			object rowId = TryGetting(dsConfig, "DeviceSettings", cbxDevice.SelectedIndex, "Id");
			// With no device selected, TryGetting returns null and -1 selects nothing.
			LoadDevices(rowId == null ? -1 : (int)rowId);
		}

		private void miTarget_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Image 1 of imgTargets is used as the two-level target.
				targetBitmap = new Bitmap(imgTargets.Images[1]);
				realTarget = false;
				// Contrast choices act only on this two-level target, so the button is enabled
				// with it.
				tbbTargetContrast.Enabled = true;
				SetupTarget();
			}
			catch {}
		}

		private void SetupTarget()
		{
			try
			{
				// The matrix is row-major: pixel (x, y) lands at y*Width + x.
				float[] target = new float[targetBitmap.Width*targetBitmap.Height];
				int index = 0;
				for (int y=0; y<targetBitmap.Height; y++)
				{
					for (int x=0; x<targetBitmap.Width; x++)
					{
						Color clr = targetBitmap.GetPixel(x, y);
						// Pixels with full green (255) get intensity 1.0. All other pixels get
						// contrastFactor, so the factor sets the dark level of the pattern.
						target[index++] = clr.G < 255 ? contrastFactor : 1.0f;
					}
				}
				// If any step fails, the catch leaves the control's previous target in place.
				tubePreviewCtl.LoadTargetMatrix(target);
				tubePreviewCtl.ApplyTarget = true;
			}
			catch {}
		}

		private void SetupRealTarget()
		{
			try
			{
				float[] target = new float[targetBitmap.Width*targetBitmap.Height];
				int index = 0;
				for (int y=0; y<targetBitmap.Height; y++)
				{
					for (int x=0; x<targetBitmap.Width; x++)
					{
						Color clr = targetBitmap.GetPixel(x, y);
						// The weights 0.3, 0.59 and 0.11 turn each pixel into a grey level from 0
						// to 1. For example, pure white gives (76.5+150.45+28.05)/255 = 1.0.
						target[index++] = (0.3f*clr.R + 0.59f*clr.G + 0.11f*clr.B)/255;
					}
				}
				tubePreviewCtl.LoadTargetMatrix(target);
				tubePreviewCtl.ApplyTarget = true;
			}
			catch {}
		}

		private void PredefinedContrast_Clicked(object sender, System.EventArgs e)
		{
			// The four items behave as radio buttons: all are cleared and then the clicked one is
			// checked.
			miContrast100.Checked = miContrast50.Checked = miContrast30.Checked = miContrast20.Checked = false;
			MenuItem mi = (MenuItem)sender;
			mi.Checked = true;
			// The factor is chosen by the item's position in ctxTargetContrast.
			switch (mi.Index)
			{
				// 1.00f/50 is 0.02, the starting value of contrastFactor.
				case 0: contrastFactor = 1.00f/50; break;
				case 1: contrastFactor = 1.00f/2; break;
				case 2: contrastFactor = 0.7f; break;
				case 3: contrastFactor = 0.8f; break;
			}
			// The current bitmap is rebuilt with the new dark level.
			SetupTarget();
		}

		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Buttons without a Tag, such as the separator, do nothing. PerformClick raises the
			// menu item's Click, so a button and its menu share one handler.
			if (e.Button.Tag != null)
				try
				{
					((MenuItem)e.Button.Tag).PerformClick();
				}
				catch{}
		}

		private void ads_Closed(object sender, System.EventArgs e)
		{
			AdvancedSettings ads = (AdvancedSettings)sender;
			// The dialog has closed, so only the stored DialogResult tells OK from any other exit.
			if (ads.DialogResult == DialogResult.OK)
			{
				int rowId = -1;
				try
				{
					// The Id is captured before the lists are rebuilt, so LoadDevices can reselect
					// the same device.
					rowId = (int)dsConfig.Tables["DeviceSettings"].Rows[cbxDevice.SelectedIndex]["Id"];
				}
				catch{}

				// OK keeps the edits made in the dialog. The else branch discards them.
				dsConfig.AcceptChanges();
				// Repaints the scales, since the light range may have changed.
				panControl.Invalidate();
				LoadDevices(rowId);
				// Reconfigures the tube for the reselected device from the accepted settings.
				SetupTube(true);
				// Runs after SetupTube, so the light range and the intensity come from the
				// accepted General row.
				ApplyParameters();
			}
			else
			{
				// Rolls back every edit made since the last AcceptChanges.
				dsConfig.RejectChanges();
				// The preview is restarted in case the dialog held it.
				if (tubePreviewCtl != null)
							tubePreviewCtl.StartPreview();
			}
		}

		private void miRealTarget_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The grey-level target is reloaded from image 0, as at start.
				targetBitmap = new Bitmap(imgTargets.Images[0]);
				realTarget = true;
				// Contrast settings do not apply to the grey-level target.
				tbbTargetContrast.Enabled = false;
				SetupRealTarget();
			}
			catch {}
		}

		private void miLiveView_Click(object sender, System.EventArgs e)
		{
			// Chained assignments set all three values. The Visible changes fire
			// panMultiView_VisibleChanged and panPreview_VisibleChanged, which stop playback and
			// start the preview.
			panMultiView.Visible = miMultiView.Checked = tbbMultiView.Pushed = false;
			panPreview.Visible = miLiveView.Checked = tbbLiveView.Pushed = true;
			// Both panels fill the same area, so the visible one is also brought to the front.
			panPreview.BringToFront();
		}

		private void miMultiView_Click(object sender, System.EventArgs e)
		{
			// Hiding the preview panel stops the preview, and showing the multi-view panel starts
			// playback.
			panPreview.Visible = miLiveView.Checked = tbbLiveView.Pushed = false;
			panMultiView.Visible = miMultiView.Checked = tbbMultiView.Pushed = true;
			panMultiView.BringToFront();
		}

		private void panPreview_VisibleChanged(object sender, System.EventArgs e)
		{
			// The preview runs only while the live panel is visible.
			if (tubePreviewCtl != null)
				if (panPreview.Visible)
					tubePreviewCtl.StartPreview();
				else
					tubePreviewCtl.StopPreview();
		}

		private void panPreview_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics gph = e.Graphics;
			gph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			Font font = new Font("Sans serif", 12, FontStyle.Bold);
			// The caption is drawn in black 1 px down and right, then in white, which gives a
			// shadow.
			gph.DrawString("Live view", font, Brushes.Black, 9, 9);
			gph.DrawString("Live view", font, Brushes.White, 8, 8);
			font.Dispose();
		}

		private void panMultiView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics gph = e.Graphics;
			gph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			Font font = new Font("Sans serif", 12, FontStyle.Bold);
			// The same shadowed caption is drawn as in panPreview_Paint.
			gph.DrawString("Multiple view", font, Brushes.Black, 9, 9);
			gph.DrawString("Multiple view", font, Brushes.White, 8, 8);
			font.Dispose();
		}

		private void btnGenerateSeqs_Click(object sender, System.EventArgs e)
		{
			if (tubePreviewCtl != null)
			{
				// Every control that could change the device, the view or the settings is locked
				// for the run. tmrWaitForGeneration_Tick unlocks them once sequencesGenerated is
				// set.
				tbbLiveView.Enabled = tbbMultiView.Enabled = tbbLoadTarget.Enabled = tbbRealTarget.Enabled = tbbTargetContrast.Enabled = 
				miAdvanced.Enabled = miTarget.Enabled = miRealTarget.Enabled = miLiveView.Enabled = miMultiView.Enabled =
				panControl.Enabled = cbxDevice1.Enabled = cbxDevice2.Enabled = cbxDevice3.Enabled = cbxDevice4.Enabled = btnGenerateSeqs.Enabled = false;

				// Playback stops and the picture boxes are cleared before the old bitmaps are
				// disposed, so nothing shows a disposed image.
				tmrDisplayMulti.Stop();
				pbxSequence1.Image = null;
				pbxSequence2.Image = null;
				pbxSequence3.Image = null;
				pbxSequence4.Image = null;
				// Frames from the previous run are disposed before the arrays are replaced,
				// because the picture boxes no longer show them.
				if (sequencesFrames != null)
				{
					// The old counts still describe the old grid here. They are reset only below.
					for (int a=0; a<sequenceCount; a++)
						for (int b=0; b<frameCount; b++)
						{
							sequencesFrames[a, b].Dispose();
							sequencesFrames[a, b] = null;
						}
				}
				sequenceCount = 0;
				// Only combos set to a device count. "None" (index 0) is skipped, and the same
				// rule fills devicesIndices and sequencesPictureBoxes below in panel order.
				if (cbxDevice1.SelectedIndex > 0) sequenceCount++;
				if (cbxDevice2.SelectedIndex > 0) sequenceCount++;
				if (cbxDevice3.SelectedIndex > 0) sequenceCount++;
				if (cbxDevice4.SelectedIndex > 0) sequenceCount++;

				// 36 is the default used when General.FrameCount cannot be read.
				frameCount = 36;	// num. of frames
				try
				{
					// FrameCount from the configuration overrides the default of 36. If it is
					// absent, the unboxing throws and 36 stays.
					frameCount = (int)TryGetting(dsConfig, "General", 0, "FrameCount");
				}
				catch {}

				pbrSequences.Visible = true;
				pbrSequences.Value = 0;
				// For example, three devices at 36 frames give a maximum of 108, one step per
				// stored frame.
				pbrSequences.Maximum = frameCount*sequenceCount;
				sequencesFrames = new Bitmap[sequenceCount, frameCount];
				devicesIndices = new int[sequenceCount];
				sequencesPictureBoxes = new PictureBox[sequenceCount];
				// Both indices start at 0, and RestartPreview_Timer and the frame handler advance
				// them.
				bitmapIndex = sequenceIndex = 0;

				int cnt = 0;
				if (cbxDevice1.SelectedIndex > 0) 
				{
					devicesIndices[cnt] = cbxDevice1.SelectedIndex;
					sequencesPictureBoxes[cnt] = pbxSequence1;
					cnt++;
				}
				if (cbxDevice2.SelectedIndex > 0) 
				{
					devicesIndices[cnt] = cbxDevice2.SelectedIndex;
					sequencesPictureBoxes[cnt] = pbxSequence2;
					cnt++;
				}
				if (cbxDevice3.SelectedIndex > 0) 
				{
					devicesIndices[cnt] = cbxDevice3.SelectedIndex;
					sequencesPictureBoxes[cnt] = pbxSequence3;
					cnt++;
				}
				if (cbxDevice4.SelectedIndex > 0) 
				{
					devicesIndices[cnt] = cbxDevice4.SelectedIndex;
					sequencesPictureBoxes[cnt] = pbxSequence4;
				}

				// Start display preview
				tubePreviewCtl.StartPreview();

				// The first sequence always uses the first label, matching RestartPreview_Timer's
				// text for index 0.
				lblGenerationProgress.Text = "Generating 1st sequence...";

				// The multi-view combos carry "None" at index 0, so their index minus one is the
				// matching DeviceSettings row and the matching cbxDevice index. Setting it fires
				// cbxDevice_SelectedIndexChanged, which reruns SetupTube for that device.
				cbxDevice.SelectedIndex = devicesIndices[sequenceIndex]-1;
				// RestartPreview_Timer starts the recording once, also for a device already selected.
				waitForRestart = true;

			}// end if
		}

		private void MultipleDevices_Changed(object sender, System.EventArgs e)
		{
			// Generation needs at least one combo set to a device rather than "None".
			btnGenerateSeqs.Enabled = 
				cbxDevice1.SelectedIndex > 0 || 
				cbxDevice2.SelectedIndex > 0 || 
				cbxDevice3.SelectedIndex > 0 || 
				cbxDevice4.SelectedIndex > 0;
		}

		private void tubePreviewCtl_FrameGenerated(Bitmap bm)
		{
			// Frames produced while the preview is not active are ignored and do not advance the
			// count.
			if (tubePreviewCtl.PreviewActive == PreviewStates.Running)
			{
				// Only the first frameCount frames are stored. The next call is not stored. It
				// closes the sequence, stops grabbing and moves to the next device, so that frame
				// is dropped.
				if (bitmapIndex < frameCount)
				{
					// The grid takes the bitmap as handed over and disposes it at the start of the
					// next run.
					sequencesFrames[sequenceIndex, bitmapIndex] = bm;
					bitmapIndex++;
					// The progress bar advances one step per stored frame.
					pbrSequences.Increment(1);
				}
				else
				{
					// The frame index is reset for the next sequence before grabbing stops and the
					// handler is removed.
					bitmapIndex = 0;
					sequenceIndex++;
					tubePreviewCtl.GrabFrames = false;
					tubePreviewCtl.FrameGenerated -= new FrameGenerate(tubePreviewCtl_FrameGenerated);

					if (sequenceIndex < sequenceCount)
					{
						// Switching the device reruns SetupTube. waitForRestart is set here too, for
						// a device already selected. RestartPreview_Timer then resumes grabbing for
						// this sequenceIndex within about a second.
						cbxDevice.SelectedIndex = devicesIndices[sequenceIndex]-1;
						// The timer resubscribes FrameGenerated, or the await handler under AGC,
						// for the new sequenceIndex.
						waitForRestart = true;
					}
					else
					{
						// Setting sequencesGenerated is the only signal to the UI. The
						// once-a-second timer reacts to it and starts playback.
						tubePreviewCtl.StopPreview();
						// Playback starts from frame 0 once the timer reacts to
						// sequencesGenerated.
						displayIndex = 0;
						sequencesGenerated = true;
					}
				}
			}
		}

		/// <summary>
		/// This is a one-shot handler. It unsubscribes itself first, so a later gain change cannot
		/// subscribe FrameGenerated a second time and store frames twice.
		/// </summary>
		private void tubePreviewCtl_GainAutoChangedAwait(object sender, System.EventArgs e)
		{
			// Removing with a new delegate works because delegates compare equal by target and
			// method.
			tubePreviewCtl.GainAutoChanged -= new EventHandler(tubePreviewCtl_GainAutoChangedAwait);

			tubePreviewCtl.FrameGenerated += new TubePreview.FrameGenerate(tubePreviewCtl_FrameGenerated);
			// Grabbing starts after the handler is attached, so the first grabbed frame is seen.
			tubePreviewCtl.GrabFrames = true;
		}

		private void DisplayMulti_Tick(object sender, System.EventArgs e)
		{
			// Playback loops. After the last frame, it returns to frame 0.
			if (displayIndex >= frameCount) displayIndex = 0;
			// Before the first run sequenceCount is 0, so the loop does nothing while the timer
			// ticks. A missing slot is swallowed by the catch.
			try
			{
				// Slot i of sequencesFrames belongs to sequencesPictureBoxes[i], so all selected
				// devices show the same frame number at the same moment.
				for (int i=0; i<sequenceCount; i++)
					sequencesPictureBoxes[i].Image = sequencesFrames[i, displayIndex];
			}
			catch {}
			finally { displayIndex++; }
		}

		private void tmrWaitForGeneration_Tick(object sender, System.EventArgs e)
		{
			if (sequencesGenerated)
			{
				lblGenerationProgress.Text = string.Empty;
				// The flag is cleared at once, so the unlock and the playback start happen once
				// per run.
				sequencesGenerated = false;
				tbbLiveView.Enabled = tbbMultiView.Enabled = tbbLoadTarget.Enabled = tbbRealTarget.Enabled = tbbTargetContrast.Enabled = 
					miAdvanced.Enabled = miTarget.Enabled = miRealTarget.Enabled = miLiveView.Enabled = miMultiView.Enabled =
					panControl.Enabled = cbxDevice1.Enabled = cbxDevice2.Enabled = cbxDevice3.Enabled = cbxDevice4.Enabled = btnGenerateSeqs.Enabled = true;
				pbrSequences.Visible =	false;
				// Playback starts even if the multi-view panel is hidden at that moment.
				tmrDisplayMulti.Start();
			}
		}

		private void panMultiView_VisibleChanged(object sender, System.EventArgs e)
		{
			// Playback runs only while its panel is visible, so the preview and the playback never
			// run together.
			if (panMultiView.Visible) tmrDisplayMulti.Start();
			else tmrDisplayMulti.Stop();
		}

		private void pbrSequences_VisibleChanged(object sender, System.EventArgs e)
		{
			// The label is shown and hidden together with the progress bar.
			lblGenerationProgress.Visible = pbrSequences.Visible;
		}

		private void miHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				Process prc = new Process();			
				// The manual is a file next to the executable. The shell opens it with its
				// associated application.
				prc.StartInfo = new ProcessStartInfo(Path.Combine(Application.StartupPath, @"nmman.pdf"));
				prc.Start();
			}
			catch{}
		}

		private void pbxInfraLogo_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The wait cursor shows while the browser process starts, and finally restores it
				// even if Start throws.
				Cursor.Current = Cursors.WaitCursor;
				Process prc = new Process();			
				// Starts an external browser executable with the address shown in the logo's
				// tooltip as its argument.
				prc.StartInfo = new ProcessStartInfo("iexplore.exe", @"www.obtarix.com");
				prc.Start();
			}
			catch{}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
	}
}
