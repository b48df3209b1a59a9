/*
 * Edits the caller's configuration DataSet in place. It holds one default simulation profile (row
 * 0 of DefaultDevice), a list of named device profiles (DeviceSettings rows), and the MTF nodes of
 * each profile (MtfChar rows keyed by DeviceId, or null for the default). Choosing the default
 * button or a list item loads that profile into the controls with the min/max guards detached.
 * StoreCurrentDevice writes the controls back to whichever profile is shown before a switch, on OK
 * and on Apply. The MTF grid is bound to a filtered DataView. Its edits start a short timer that
 * claims new rows and redraws a piecewise-linear curve through Approximate and Approx. The profile
 * being edited is tracked by rowIndex and by the default button's BackColor.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.IO.Ports;
using Utilities;

namespace VirtestApp
{
	/// <summary>
	/// A tool-window dialog. It lists device profiles on the left, edits the selected one in tabs
	/// on the right, and has global options along the bottom.
	/// </summary>
	public class AdvancedSettings : System.Windows.Forms.Form
	{
		/// <summary>
		/// Raised when the hold-preview box changes. The sender is the boxed bool state, not the
		/// form.
		/// </summary>
		public event EventHandler HoldPreview;
		/// <summary>
		/// Raised by the Apply button after the current profile is stored and the whole dataset has
		/// been committed with AcceptChanges.
		/// </summary>
		public event EventHandler Apply;

		/// <summary>
		/// The shared configuration. The code reads and writes its General, DeviceSettings,
		/// DefaultDevice and MtfChar tables.
		/// </summary>
		private DataSet dsConfig;
		/// <summary>
		/// Created and placed in the MTF tab by InitGraph. Approximate rebuilds its single curve.
		/// </summary>
		private GraphCtl graphCtl;
		/// <summary>
		/// Index of the DeviceSettings row being edited. It is -1 while the default profile is
		/// shown or after a delete, and StoreCurrentDevice then writes no device row.
		/// </summary>
		private int rowIndex = -1;

		#region Designer generated code
		private System.Windows.Forms.Panel panBottom;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Panel panListOfDevices;
		private System.Windows.Forms.Label lblListOfDevices;
		private System.Windows.Forms.ToolBar toolBar;
		private System.Windows.Forms.ToolBarButton tbbAddNew;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.ToolBarButton tbbDelete;
		private System.Windows.Forms.Button btnDefaultDevice;
		private System.Windows.Forms.ListView lviDevices;
		private System.Windows.Forms.ColumnHeader hdrDeviceName;
		private System.Windows.Forms.Panel panControl;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tbpModelData;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.NumericUpDown nudPhotonAverage;
		private System.Windows.Forms.TabPage tbpBasicInfo;
		private System.Windows.Forms.TextBox tbxDescription;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox tbxManufacturer;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbxDeviceName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.NumericUpDown nudPhotonStd;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.NumericUpDown nudMicroSize;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.NumericUpDown nudGainCoeff;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.NumericUpDown nudSpatialNoise;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.NumericUpDown nudEbi;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.NumericUpDown nudPhotonEfficiency;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.NumericUpDown nudPhotonThreshold;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.NumericUpDown nudAgcMin;
		private System.Windows.Forms.NumericUpDown nudAgcMax;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.CheckBox chkAgc;
		private System.Windows.Forms.TabPage tbpMtf;
		private System.Windows.Forms.DataGrid dgrMtfData;
		private System.Windows.Forms.Panel panMtfGraph;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.NumericUpDown nudGainMin;
		private System.Windows.Forms.NumericUpDown nudGainMax;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.CheckBox chkHoldPreview;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.TextBox tbxLightMin;
		private System.Windows.Forms.TextBox tbxLightMax;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.CheckBox chkTopMost;
		private System.Windows.Forms.ToolTip toolTips;
		private System.Windows.Forms.Button btnChangePalette;
		private System.ComponentModel.IContainer components;
		#endregion

		/// <summary>
		/// The dataset is the caller's own object, so every edit here changes the caller's
		/// configuration directly.
		/// </summary>
		public AdvancedSettings(ref DataSet dsConfig)
		{
			// InitGraph must follow InitializeComponent because it adds the graph to panMtfGraph.
			// dsConfig is only read from Load onwards, so assigning it last is enough.
			InitializeComponent();
			InitGraph();
			this.dsConfig = dsConfig;
		}
		protected override void Dispose(bool disposing)
		{
			// components owns the image list and the tooltip, so disposing it releases both with
			// the form.
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AdvancedSettings));
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Device no.1");
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Device no.2");
            this.panBottom = new System.Windows.Forms.Panel();
            this.chkTopMost = new System.Windows.Forms.CheckBox();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.tbxLightMax = new System.Windows.Forms.TextBox();
            this.tbxLightMin = new System.Windows.Forms.TextBox();
            this.label21 = new System.Windows.Forms.Label();
            this.btnApply = new System.Windows.Forms.Button();
            this.chkHoldPreview = new System.Windows.Forms.CheckBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label23 = new System.Windows.Forms.Label();
            this.label22 = new System.Windows.Forms.Label();
            this.panListOfDevices = new System.Windows.Forms.Panel();
            this.lviDevices = new System.Windows.Forms.ListView();
            this.hdrDeviceName = new System.Windows.Forms.ColumnHeader();
            this.btnDefaultDevice = new System.Windows.Forms.Button();
            this.toolBar = new System.Windows.Forms.ToolBar();
            this.tbbAddNew = new System.Windows.Forms.ToolBarButton();
            this.tbbDelete = new System.Windows.Forms.ToolBarButton();
            this.lblListOfDevices = new System.Windows.Forms.Label();
            this.panControl = new System.Windows.Forms.Panel();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tbpBasicInfo = new System.Windows.Forms.TabPage();
            this.tbxDescription = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbxManufacturer = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbxDeviceName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tbpModelData = new System.Windows.Forms.TabPage();
            this.label20 = new System.Windows.Forms.Label();
            this.nudGainMin = new System.Windows.Forms.NumericUpDown();
            this.nudGainMax = new System.Windows.Forms.NumericUpDown();
            this.label19 = new System.Windows.Forms.Label();
            this.chkAgc = new System.Windows.Forms.CheckBox();
            this.label18 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.nudPhotonEfficiency = new System.Windows.Forms.NumericUpDown();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.nudEbi = new System.Windows.Forms.NumericUpDown();
            this.label12 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.nudSpatialNoise = new System.Windows.Forms.NumericUpDown();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.nudGainCoeff = new System.Windows.Forms.NumericUpDown();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.nudMicroSize = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.nudPhotonStd = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.nudPhotonAverage = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.nudPhotonThreshold = new System.Windows.Forms.NumericUpDown();
            this.nudAgcMin = new System.Windows.Forms.NumericUpDown();
            this.nudAgcMax = new System.Windows.Forms.NumericUpDown();
            this.tbpMtf = new System.Windows.Forms.TabPage();
            this.panMtfGraph = new System.Windows.Forms.Panel();
            this.dgrMtfData = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.btnChangePalette = new System.Windows.Forms.Button();
            this.panBottom.SuspendLayout();
            this.panListOfDevices.SuspendLayout();
            this.panControl.SuspendLayout();
            this.tabControl.SuspendLayout();
            this.tbpBasicInfo.SuspendLayout();
            this.tbpModelData.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudGainMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudGainMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonEfficiency)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEbi)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSpatialNoise)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudGainCoeff)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMicroSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonStd)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonAverage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonThreshold)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAgcMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAgcMax)).BeginInit();
            this.tbpMtf.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgrMtfData)).BeginInit();
            this.SuspendLayout();
            // 
            // panBottom
            // 
            this.panBottom.Controls.Add(this.btnChangePalette);
            this.panBottom.Controls.Add(this.chkTopMost);
            this.panBottom.Controls.Add(this.tbxLightMax);
            this.panBottom.Controls.Add(this.tbxLightMin);
            this.panBottom.Controls.Add(this.label21);
            this.panBottom.Controls.Add(this.btnApply);
            this.panBottom.Controls.Add(this.chkHoldPreview);
            this.panBottom.Controls.Add(this.btnOk);
            this.panBottom.Controls.Add(this.btnCancel);
            this.panBottom.Controls.Add(this.label23);
            this.panBottom.Controls.Add(this.label22);
            this.panBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panBottom.Location = new System.Drawing.Point(0, 312);
            this.panBottom.Name = "panBottom";
            this.panBottom.Size = new System.Drawing.Size(706, 72);
            this.panBottom.TabIndex = 0;
            // 
            // chkTopMost
            // 
            this.chkTopMost.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkTopMost.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
            this.chkTopMost.ImageIndex = 2;
            this.chkTopMost.ImageList = this.imageList;
            this.chkTopMost.Location = new System.Drawing.Point(8, 40);
            this.chkTopMost.Name = "chkTopMost";
            this.chkTopMost.Size = new System.Drawing.Size(24, 24);
            this.chkTopMost.TabIndex = 8;
            this.toolTips.SetToolTip(this.chkTopMost, "Stay on top");
            this.chkTopMost.CheckedChanged += new System.EventHandler(this.chkTopMost_CheckedChanged);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth16Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // tbxLightMax
            // 
            this.tbxLightMax.Location = new System.Drawing.Point(304, 40);
            this.tbxLightMax.Name = "tbxLightMax";
            this.tbxLightMax.Size = new System.Drawing.Size(64, 20);
            this.tbxLightMax.TabIndex = 6;
            this.tbxLightMax.Text = "";
            this.tbxLightMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbxLightMax.TextChanged += new System.EventHandler(this.tbxLightMax_TextChanged);
            // 
            // tbxLightMin
            // 
            this.tbxLightMin.Location = new System.Drawing.Point(216, 40);
            this.tbxLightMin.Name = "tbxLightMin";
            this.tbxLightMin.Size = new System.Drawing.Size(64, 20);
            this.tbxLightMin.TabIndex = 5;
            this.tbxLightMin.Text = "";
            this.tbxLightMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.tbxLightMin.TextChanged += new System.EventHandler(this.tbxLightMin_TextChanged);
            // 
            // label21
            // 
            this.label21.Location = new System.Drawing.Point(128, 32);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(96, 32);
            this.label21.TabIndex = 4;
            this.label21.Text = "Input light intensity range:";
            this.label21.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(8, 8);
            this.btnApply.Name = "btnApply";
            this.btnApply.TabIndex = 3;
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // chkHoldPreview
            // 
            this.chkHoldPreview.Location = new System.Drawing.Point(128, 8);
            this.chkHoldPreview.Name = "chkHoldPreview";
            this.chkHoldPreview.Size = new System.Drawing.Size(96, 24);
            this.chkHoldPreview.TabIndex = 2;
            this.chkHoldPreview.Text = "Hold preview";
            this.chkHoldPreview.CheckedChanged += new System.EventHandler(this.chkHoldPreview_CheckedChanged);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(616, 8);
            this.btnOk.Name = "btnOk";
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(616, 40);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label23
            // 
            this.label23.Location = new System.Drawing.Point(280, 40);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(24, 23);
            this.label23.TabIndex = 7;
            this.label23.Text = "-";
            this.label23.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label22
            // 
            this.label22.Location = new System.Drawing.Point(368, 40);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(24, 23);
            this.label22.TabIndex = 7;
            this.label22.Text = "ulx";
            this.label22.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panListOfDevices
            // 
            this.panListOfDevices.Controls.Add(this.lviDevices);
            this.panListOfDevices.Controls.Add(this.btnDefaultDevice);
            this.panListOfDevices.Controls.Add(this.toolBar);
            this.panListOfDevices.Controls.Add(this.lblListOfDevices);
            this.panListOfDevices.Dock = System.Windows.Forms.DockStyle.Left;
            this.panListOfDevices.Location = new System.Drawing.Point(0, 0);
            this.panListOfDevices.Name = "panListOfDevices";
            this.panListOfDevices.Size = new System.Drawing.Size(224, 312);
            this.panListOfDevices.TabIndex = 2;
            // 
            // lviDevices
            // 
            this.lviDevices.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lviDevices.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.hdrDeviceName});
            this.lviDevices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lviDevices.FullRowSelect = true;
            this.lviDevices.GridLines = true;
            this.lviDevices.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lviDevices.HideSelection = false;
            this.lviDevices.ImeMode = System.Windows.Forms.ImeMode.On;
            this.lviDevices.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2});
            this.lviDevices.Location = new System.Drawing.Point(0, 66);
            this.lviDevices.MultiSelect = false;
            this.lviDevices.Name = "lviDevices";
            this.lviDevices.Size = new System.Drawing.Size(224, 246);
            this.lviDevices.TabIndex = 3;
            this.lviDevices.View = System.Windows.Forms.View.Details;
            this.lviDevices.SelectedIndexChanged += new System.EventHandler(this.lviDevices_SelectedIndexChanged);
            // 
            // hdrDeviceName
            // 
            this.hdrDeviceName.Text = "Device name";
            this.hdrDeviceName.Width = 224;
            // 
            // btnDefaultDevice
            // 
            this.btnDefaultDevice.BackColor = System.Drawing.SystemColors.Window;
            this.btnDefaultDevice.Dock = System.Windows.Forms.DockStyle.Top;
            this.btnDefaultDevice.ForeColor = System.Drawing.Color.Transparent;
            this.btnDefaultDevice.Location = new System.Drawing.Point(0, 46);
            this.btnDefaultDevice.Name = "btnDefaultDevice";
            this.btnDefaultDevice.Size = new System.Drawing.Size(224, 20);
            this.btnDefaultDevice.TabIndex = 2;
            this.btnDefaultDevice.Text = "Default device";
            this.btnDefaultDevice.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnDefaultDevice.Click += new System.EventHandler(this.btnDefaultDevice_Click);
            this.btnDefaultDevice.Paint += new System.Windows.Forms.PaintEventHandler(this.btnDefaultDevice_Paint);
            // 
            // toolBar
            // 
            this.toolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.toolBar.AutoSize = false;
            this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.tbbAddNew,
            this.tbbDelete});
            this.toolBar.ButtonSize = new System.Drawing.Size(16, 16);
            this.toolBar.Divider = false;
            this.toolBar.DropDownArrows = true;
            this.toolBar.ImageList = this.imageList;
            this.toolBar.Location = new System.Drawing.Point(0, 24);
            this.toolBar.Name = "toolBar";
            this.toolBar.ShowToolTips = true;
            this.toolBar.Size = new System.Drawing.Size(224, 22);
            this.toolBar.TabIndex = 1;
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar_ButtonClick);
            // 
            // tbbAddNew
            // 
            this.tbbAddNew.ImageIndex = 0;
            this.tbbAddNew.ToolTipText = "Add new device";
            // 
            // tbbDelete
            // 
            this.tbbDelete.ImageIndex = 1;
            this.tbbDelete.ToolTipText = "Delete selected device";
            // 
            // lblListOfDevices
            // 
            this.lblListOfDevices.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblListOfDevices.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblListOfDevices.ForeColor = System.Drawing.Color.WhiteSmoke;
            this.lblListOfDevices.Location = new System.Drawing.Point(0, 0);
            this.lblListOfDevices.Name = "lblListOfDevices";
            this.lblListOfDevices.Size = new System.Drawing.Size(224, 24);
            this.lblListOfDevices.TabIndex = 0;
            this.lblListOfDevices.Text = "List of devices";
            this.lblListOfDevices.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panControl
            // 
            this.panControl.Controls.Add(this.tabControl);
            this.panControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panControl.Location = new System.Drawing.Point(224, 0);
            this.panControl.Name = "panControl";
            this.panControl.Size = new System.Drawing.Size(482, 312);
            this.panControl.TabIndex = 4;
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tbpBasicInfo);
            this.tabControl.Controls.Add(this.tbpModelData);
            this.tabControl.Controls.Add(this.tbpMtf);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(482, 312);
            this.tabControl.TabIndex = 6;
            // 
            // tbpBasicInfo
            // 
            this.tbpBasicInfo.Controls.Add(this.tbxDescription);
            this.tbpBasicInfo.Controls.Add(this.label3);
            this.tbpBasicInfo.Controls.Add(this.tbxManufacturer);
            this.tbpBasicInfo.Controls.Add(this.label2);
            this.tbpBasicInfo.Controls.Add(this.tbxDeviceName);
            this.tbpBasicInfo.Controls.Add(this.label1);
            this.tbpBasicInfo.Location = new System.Drawing.Point(4, 22);
            this.tbpBasicInfo.Name = "tbpBasicInfo";
            this.tbpBasicInfo.Size = new System.Drawing.Size(474, 286);
            this.tbpBasicInfo.TabIndex = 1;
            this.tbpBasicInfo.Text = "Basic info";
            // 
            // tbxDescription
            // 
            this.tbxDescription.AcceptsReturn = true;
            this.tbxDescription.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbxDescription.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tbxDescription.Location = new System.Drawing.Point(57, 80);
            this.tbxDescription.Multiline = true;
            this.tbxDescription.Name = "tbxDescription";
            this.tbxDescription.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.tbxDescription.Size = new System.Drawing.Size(360, 104);
            this.tbxDescription.TabIndex = 11;
            this.tbxDescription.Text = "";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label3.Location = new System.Drawing.Point(57, 64);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(120, 16);
            this.label3.TabIndex = 10;
            this.label3.Text = "Additional description";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbxManufacturer
            // 
            this.tbxManufacturer.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbxManufacturer.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tbxManufacturer.Location = new System.Drawing.Point(241, 32);
            this.tbxManufacturer.Name = "tbxManufacturer";
            this.tbxManufacturer.Size = new System.Drawing.Size(176, 20);
            this.tbxManufacturer.TabIndex = 9;
            this.tbxManufacturer.Text = "";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label2.Location = new System.Drawing.Point(241, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 16);
            this.label2.TabIndex = 8;
            this.label2.Text = "Manufacturer";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbxDeviceName
            // 
            this.tbxDeviceName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbxDeviceName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.tbxDeviceName.Location = new System.Drawing.Point(57, 32);
            this.tbxDeviceName.Name = "tbxDeviceName";
            this.tbxDeviceName.Size = new System.Drawing.Size(176, 20);
            this.tbxDeviceName.TabIndex = 7;
            this.tbxDeviceName.Text = "";
            this.tbxDeviceName.TextChanged += new System.EventHandler(this.tbxDeviceName_TextChanged);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(57, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 16);
            this.label1.TabIndex = 6;
            this.label1.Text = "Device name";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tbpModelData
            // 
            this.tbpModelData.Controls.Add(this.label20);
            this.tbpModelData.Controls.Add(this.nudGainMin);
            this.tbpModelData.Controls.Add(this.nudGainMax);
            this.tbpModelData.Controls.Add(this.label19);
            this.tbpModelData.Controls.Add(this.chkAgc);
            this.tbpModelData.Controls.Add(this.label18);
            this.tbpModelData.Controls.Add(this.label17);
            this.tbpModelData.Controls.Add(this.label16);
            this.tbpModelData.Controls.Add(this.nudPhotonEfficiency);
            this.tbpModelData.Controls.Add(this.label15);
            this.tbpModelData.Controls.Add(this.label14);
            this.tbpModelData.Controls.Add(this.nudEbi);
            this.tbpModelData.Controls.Add(this.label12);
            this.tbpModelData.Controls.Add(this.label11);
            this.tbpModelData.Controls.Add(this.nudSpatialNoise);
            this.tbpModelData.Controls.Add(this.label10);
            this.tbpModelData.Controls.Add(this.label9);
            this.tbpModelData.Controls.Add(this.nudGainCoeff);
            this.tbpModelData.Controls.Add(this.label8);
            this.tbpModelData.Controls.Add(this.label7);
            this.tbpModelData.Controls.Add(this.nudMicroSize);
            this.tbpModelData.Controls.Add(this.label6);
            this.tbpModelData.Controls.Add(this.nudPhotonStd);
            this.tbpModelData.Controls.Add(this.label5);
            this.tbpModelData.Controls.Add(this.nudPhotonAverage);
            this.tbpModelData.Controls.Add(this.label4);
            this.tbpModelData.Controls.Add(this.label13);
            this.tbpModelData.Controls.Add(this.nudPhotonThreshold);
            this.tbpModelData.Controls.Add(this.nudAgcMin);
            this.tbpModelData.Controls.Add(this.nudAgcMax);
            this.tbpModelData.Location = new System.Drawing.Point(4, 22);
            this.tbpModelData.Name = "tbpModelData";
            this.tbpModelData.Size = new System.Drawing.Size(474, 286);
            this.tbpModelData.TabIndex = 0;
            this.tbpModelData.Text = "Model data";
            // 
            // label20
            // 
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label20.Location = new System.Drawing.Point(301, 207);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(8, 24);
            this.label20.TabIndex = 29;
            this.label20.Text = "-";
            this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudGainMin
            // 
            this.nudGainMin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudGainMin.Location = new System.Drawing.Point(237, 207);
            this.nudGainMin.Maximum = new System.Decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudGainMin.Minimum = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudGainMin.Name = "nudGainMin";
            this.nudGainMin.Size = new System.Drawing.Size(64, 20);
            this.nudGainMin.TabIndex = 28;
            this.nudGainMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudGainMin.Value = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudGainMin.ValueChanged += new System.EventHandler(this.nudGainMin_ValueChanged);
            // 
            // nudGainMax
            // 
            this.nudGainMax.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudGainMax.Location = new System.Drawing.Point(309, 207);
            this.nudGainMax.Maximum = new System.Decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudGainMax.Minimum = new System.Decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudGainMax.Name = "nudGainMax";
            this.nudGainMax.Size = new System.Drawing.Size(64, 20);
            this.nudGainMax.TabIndex = 27;
            this.nudGainMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudGainMax.Value = new System.Decimal(new int[] {
            10,
            0,
            0,
            0});
            this.nudGainMax.ValueChanged += new System.EventHandler(this.nudGainMax_ValueChanged);
            // 
            // label19
            // 
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label19.Location = new System.Drawing.Point(69, 207);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(200, 24);
            this.label19.TabIndex = 26;
            this.label19.Text = "Luminance gain range:";
            this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // chkAgc
            // 
            this.chkAgc.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkAgc.Location = new System.Drawing.Point(69, 255);
            this.chkAgc.Name = "chkAgc";
            this.chkAgc.Size = new System.Drawing.Size(91, 24);
            this.chkAgc.TabIndex = 21;
            this.chkAgc.Text = "Enable AGC";
            // 
            // label18
            // 
            this.label18.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label18.Location = new System.Drawing.Point(317, 231);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(8, 24);
            this.label18.TabIndex = 20;
            this.label18.Text = "-";
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label17
            // 
            this.label17.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label17.Location = new System.Drawing.Point(69, 231);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(200, 24);
            this.label17.TabIndex = 19;
            this.label17.Text = "AGC output signal range:";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label16
            // 
            this.label16.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label16.Location = new System.Drawing.Point(69, 183);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(200, 24);
            this.label16.TabIndex = 18;
            this.label16.Text = "Photon random decomposition level:";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudPhotonEfficiency
            // 
            this.nudPhotonEfficiency.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudPhotonEfficiency.Location = new System.Drawing.Point(325, 159);
            this.nudPhotonEfficiency.Name = "nudPhotonEfficiency";
            this.nudPhotonEfficiency.Size = new System.Drawing.Size(48, 20);
            this.nudPhotonEfficiency.TabIndex = 17;
            this.nudPhotonEfficiency.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label15
            // 
            this.label15.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label15.Location = new System.Drawing.Point(373, 159);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(32, 24);
            this.label15.TabIndex = 16;
            this.label15.Text = "%";
            this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label14
            // 
            this.label14.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label14.Location = new System.Drawing.Point(69, 159);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(200, 24);
            this.label14.TabIndex = 15;
            this.label14.Text = "Photon efficiency:";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudEbi
            // 
            this.nudEbi.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudEbi.Location = new System.Drawing.Point(325, 135);
            this.nudEbi.Maximum = new System.Decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudEbi.Name = "nudEbi";
            this.nudEbi.Size = new System.Drawing.Size(48, 20);
            this.nudEbi.TabIndex = 14;
            this.nudEbi.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label12
            // 
            this.label12.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label12.Location = new System.Drawing.Point(69, 135);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(200, 24);
            this.label12.TabIndex = 13;
            this.label12.Text = "EBI:";
            this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label11
            // 
            this.label11.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label11.Location = new System.Drawing.Point(373, 111);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(32, 24);
            this.label11.TabIndex = 12;
            this.label11.Text = "%";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudSpatialNoise
            // 
            this.nudSpatialNoise.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudSpatialNoise.Location = new System.Drawing.Point(325, 111);
            this.nudSpatialNoise.Name = "nudSpatialNoise";
            this.nudSpatialNoise.Size = new System.Drawing.Size(48, 20);
            this.nudSpatialNoise.TabIndex = 11;
            this.nudSpatialNoise.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label10
            // 
            this.label10.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label10.Location = new System.Drawing.Point(69, 111);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(200, 24);
            this.label10.TabIndex = 10;
            this.label10.Text = "Spatial noise:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label9
            // 
            this.label9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label9.Location = new System.Drawing.Point(373, 87);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(32, 24);
            this.label9.TabIndex = 9;
            this.label9.Text = "%";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudGainCoeff
            // 
            this.nudGainCoeff.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudGainCoeff.Location = new System.Drawing.Point(325, 87);
            this.nudGainCoeff.Name = "nudGainCoeff";
            this.nudGainCoeff.Size = new System.Drawing.Size(48, 20);
            this.nudGainCoeff.TabIndex = 8;
            this.nudGainCoeff.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label8
            // 
            this.label8.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label8.Location = new System.Drawing.Point(373, 63);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(32, 24);
            this.label8.TabIndex = 7;
            this.label8.Text = "um";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label7.Location = new System.Drawing.Point(69, 87);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(200, 24);
            this.label7.TabIndex = 6;
            this.label7.Text = "Luminance gain fluctuation:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudMicroSize
            // 
            this.nudMicroSize.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudMicroSize.Location = new System.Drawing.Point(325, 63);
            this.nudMicroSize.Maximum = new System.Decimal(new int[] {
            30,
            0,
            0,
            0});
            this.nudMicroSize.Minimum = new System.Decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudMicroSize.Name = "nudMicroSize";
            this.nudMicroSize.Size = new System.Drawing.Size(48, 20);
            this.nudMicroSize.TabIndex = 5;
            this.nudMicroSize.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudMicroSize.Value = new System.Decimal(new int[] {
            5,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label6.Location = new System.Drawing.Point(69, 63);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(200, 24);
            this.label6.TabIndex = 4;
            this.label6.Text = "Microchannel size:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudPhotonStd
            // 
            this.nudPhotonStd.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudPhotonStd.Location = new System.Drawing.Point(309, 39);
            this.nudPhotonStd.Maximum = new System.Decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPhotonStd.Name = "nudPhotonStd";
            this.nudPhotonStd.Size = new System.Drawing.Size(64, 20);
            this.nudPhotonStd.TabIndex = 3;
            this.nudPhotonStd.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label5.Location = new System.Drawing.Point(69, 39);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(200, 24);
            this.label5.TabIndex = 2;
            this.label5.Text = "Photon standard deviation (for 100 ulx):";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudPhotonAverage
            // 
            this.nudPhotonAverage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudPhotonAverage.Location = new System.Drawing.Point(293, 15);
            this.nudPhotonAverage.Maximum = new System.Decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudPhotonAverage.Name = "nudPhotonAverage";
            this.nudPhotonAverage.Size = new System.Drawing.Size(80, 20);
            this.nudPhotonAverage.TabIndex = 1;
            this.nudPhotonAverage.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label4.Location = new System.Drawing.Point(69, 15);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(200, 24);
            this.label4.TabIndex = 0;
            this.label4.Text = "Photon average quantity (for 100 ulx):";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label13
            // 
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label13.Location = new System.Drawing.Point(373, 135);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(32, 24);
            this.label13.TabIndex = 12;
            this.label13.Text = "ulx";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // nudPhotonThreshold
            // 
            this.nudPhotonThreshold.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudPhotonThreshold.Location = new System.Drawing.Point(293, 183);
            this.nudPhotonThreshold.Maximum = new System.Decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudPhotonThreshold.Name = "nudPhotonThreshold";
            this.nudPhotonThreshold.Size = new System.Drawing.Size(80, 20);
            this.nudPhotonThreshold.TabIndex = 1;
            this.nudPhotonThreshold.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // nudAgcMin
            // 
            this.nudAgcMin.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudAgcMin.Location = new System.Drawing.Point(269, 231);
            this.nudAgcMin.Maximum = new System.Decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nudAgcMin.Name = "nudAgcMin";
            this.nudAgcMin.Size = new System.Drawing.Size(48, 20);
            this.nudAgcMin.TabIndex = 8;
            this.nudAgcMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudAgcMin.ValueChanged += new System.EventHandler(this.nudAgcMin_ValueChanged);
            // 
            // nudAgcMax
            // 
            this.nudAgcMax.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.nudAgcMax.Location = new System.Drawing.Point(325, 231);
            this.nudAgcMax.Maximum = new System.Decimal(new int[] {
            255,
            0,
            0,
            0});
            this.nudAgcMax.Name = "nudAgcMax";
            this.nudAgcMax.Size = new System.Drawing.Size(48, 20);
            this.nudAgcMax.TabIndex = 8;
            this.nudAgcMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudAgcMax.Value = new System.Decimal(new int[] {
            5,
            0,
            0,
            0});
            this.nudAgcMax.ValueChanged += new System.EventHandler(this.nudAgcMax_ValueChanged);
            // 
            // tbpMtf
            // 
            this.tbpMtf.Controls.Add(this.panMtfGraph);
            this.tbpMtf.Controls.Add(this.dgrMtfData);
            this.tbpMtf.DockPadding.All = 2;
            this.tbpMtf.Location = new System.Drawing.Point(4, 22);
            this.tbpMtf.Name = "tbpMtf";
            this.tbpMtf.Size = new System.Drawing.Size(474, 286);
            this.tbpMtf.TabIndex = 2;
            this.tbpMtf.Text = "MTF";
            // 
            // panMtfGraph
            // 
            this.panMtfGraph.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panMtfGraph.Location = new System.Drawing.Point(146, 2);
            this.panMtfGraph.Name = "panMtfGraph";
            this.panMtfGraph.Size = new System.Drawing.Size(326, 282);
            this.panMtfGraph.TabIndex = 1;
            // 
            // dgrMtfData
            // 
            this.dgrMtfData.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgrMtfData.CaptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.dgrMtfData.CaptionText = "MTF nodes";
            this.dgrMtfData.DataMember = "";
            this.dgrMtfData.Dock = System.Windows.Forms.DockStyle.Left;
            this.dgrMtfData.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dgrMtfData.Location = new System.Drawing.Point(2, 2);
            this.dgrMtfData.Name = "dgrMtfData";
            this.dgrMtfData.RowHeaderWidth = 16;
            this.dgrMtfData.Size = new System.Drawing.Size(144, 282);
            this.dgrMtfData.TabIndex = 0;
            this.dgrMtfData.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyle1});
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.AllowSorting = false;
            this.dataGridTableStyle1.DataGrid = this.dgrMtfData;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridTextBoxColumn1,
            this.dataGridTextBoxColumn2});
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle1.MappingName = "MtfChar";
            this.dataGridTableStyle1.RowHeaderWidth = 16;
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "v";
            this.dataGridTextBoxColumn1.MappingName = "SpatialFreq";
            this.dataGridTextBoxColumn1.NullText = "-";
            this.dataGridTextBoxColumn1.Width = 60;
            // 
            // dataGridTextBoxColumn2
            // 
            this.dataGridTextBoxColumn2.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
            this.dataGridTextBoxColumn2.Format = "";
            this.dataGridTextBoxColumn2.FormatInfo = null;
            this.dataGridTextBoxColumn2.HeaderText = "MTF";
            this.dataGridTextBoxColumn2.MappingName = "MtfValue";
            this.dataGridTextBoxColumn2.NullText = "-";
            this.dataGridTextBoxColumn2.Width = 60;
            // 
            // btnChangePalette
            // 
            this.btnChangePalette.Location = new System.Drawing.Point(480, 25);
            this.btnChangePalette.Name = "btnChangePalette";
            this.btnChangePalette.Size = new System.Drawing.Size(104, 23);
            this.btnChangePalette.TabIndex = 9;
            this.btnChangePalette.Text = "Change palette";
            this.btnChangePalette.Click += new System.EventHandler(this.btnChangePalette_Click);
            // 
            // AdvancedSettings
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(706, 384);
            this.Controls.Add(this.panControl);
            this.Controls.Add(this.panListOfDevices);
            this.Controls.Add(this.panBottom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.ImeMode = System.Windows.Forms.ImeMode.On;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AdvancedSettings";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Advanced settings";
            this.Load += new System.EventHandler(this.AdvancedSettings_Load);
            this.panBottom.ResumeLayout(false);
            this.panListOfDevices.ResumeLayout(false);
            this.panControl.ResumeLayout(false);
            this.tabControl.ResumeLayout(false);
            this.tbpBasicInfo.ResumeLayout(false);
            this.tbpModelData.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.nudGainMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudGainMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonEfficiency)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudEbi)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudSpatialNoise)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudGainCoeff)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudMicroSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonStd)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonAverage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudPhotonThreshold)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAgcMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudAgcMax)).EndInit();
            this.tbpMtf.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgrMtfData)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

		/// <summary>
		/// The designer gives this button a Transparent ForeColor, so its own text is invisible and
		/// this handler supplies the visible caption.
		/// </summary>
		private void btnDefaultDevice_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			StringFormat stringFormat = new StringFormat();
			stringFormat.LineAlignment = StringAlignment.Center;
			stringFormat.Alignment = StringAlignment.Near;
			
			// The text is drawn by hand with a 2 px left inset. Its colour follows focus so it
			// stays readable on the ActiveCaption background.
			Rectangle r = new Rectangle(2, 0, btnDefaultDevice.Width - 2, btnDefaultDevice.Height);
			g.DrawString("Default device", btnDefaultDevice.Font, btnDefaultDevice.Focused ? SystemBrushes.ActiveCaptionText : SystemBrushes.WindowText, r, stringFormat);
			stringFormat.Dispose();
		}

		/// <summary>
		/// Any exception while building the graph is swallowed, so the dialog still opens even if
		/// the graph cannot be set up.
		/// </summary>
		private void InitGraph()
		{
			try
			{
				graphCtl = new GraphCtl();
				graphCtl.Dock = DockStyle.Fill;
				graphCtl.AntiAlias = true;
				
				graphCtl.BackColor = Color.White;
				graphCtl.SetMargins(30, 20, 40, 40);

				graphCtl.GraphBounds = Pens.Gray;
				// The plot area is filled with the control's own white background, so only the
				// gray bounds and dashed grid stand out.
				graphCtl.GraphFill = new SolidBrush(graphCtl.BackColor);

				graphCtl.LegendFill = Brushes.LightSteelBlue;
				graphCtl.LegendShadow = new Pen(Color.DarkBlue, 2.0f);
				graphCtl.LegendBounds = Pens.SteelBlue;
				graphCtl.LegendDock = DockStyle.Top;
				// A legend size of 0 keeps the legend from taking up graph space.
				graphCtl.LegendSize = 0;

				graphCtl.LabelsFont = new Font("Arial", 6.5f);

				Pen gridPen = new Pen(Color.LightGray, 1.0f);
				gridPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
				graphCtl.IntervalPen = gridPen;

				// Initial axes are 0..90 by 1/mm and 0..1 for MTF. Approximate later narrows X to
				// the sampled range.
				graphCtl.XMin = graphCtl.YMin = 0;
				graphCtl.XMax = 90;
				graphCtl.YMax = 1;
				graphCtl.XStep = 10;
				graphCtl.YStep = 0.2;
				graphCtl.XLabelName = "Spatial frequency [1/mm]";
				graphCtl.YLabelName = "MTF";

				// The panel is docked to fill the MTF tab beside the node grid, so the graph takes
				// the remaining width.
				this.panMtfGraph.Controls.Add(graphCtl);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Order matters here. Bindings are attached first, then the list is rebuilt from the
		/// table, and only then is a profile selected. Selecting an item raises
		/// SelectedIndexChanged, which loads that profile.
		/// </summary>
		private void AdvancedSettings_Load(object sender, System.EventArgs e)
		{
			BindData();

			LoadDeviceSettings();
			try
			{
				// A missing value or a failed cast lands in the catch, which falls back to the
				// default profile.
				int index = (int)MainForm.TryGetting(dsConfig, "General", 0, "SelectedDeviceSettings");
				// Each item's Tag holds the row's Id, set by LoadDeviceSettings, so the stored id
				// is matched by value and not by position.
				foreach (ListViewItem lvi in lviDevices.Items)
				{
					if (index == (int)lvi.Tag)
					{
						lvi.Selected = true;
						break;
					}
				}
				// A stored id that matches no listed device also falls back to the default
				// profile.
				if (lviDevices.SelectedItems.Count == 0)
				{
					// Focusing the button after the click makes the paint handler use the caption
					// text brush on the ActiveCaption background.
					btnDefaultDevice.PerformClick();
					btnDefaultDevice.Select();
				}
			}
			catch
			{
				btnDefaultDevice.PerformClick();
				btnDefaultDevice.Select();
			}
			// refresh topmost
			chkTopMost.Checked = !chkTopMost.Checked;
			// Toggling twice leaves the bound value unchanged but raises CheckedChanged both
			// times, so TopMost ends up matching the value loaded from the configuration.
			chkTopMost.Checked = !chkTopMost.Checked;
		}

		/// <summary>
		/// Binds five controls to columns of the General row, so these options are written into the
		/// shared dataset as they change, without any explicit store step.
		/// </summary>
		private void BindData()
		{
			MainForm.TryBinding(chkHoldPreview, "Checked", dsConfig, "General.HoldPreview");
			MainForm.TryBinding(tbxLightMin, "Text", dsConfig, "General.LightMin");
			MainForm.TryBinding(tbxLightMax, "Text", dsConfig, "General.LightMax");
			MainForm.TryBinding(chkTopMost, "Checked", dsConfig, "General.ConfigTopMost");
			MainForm.TryBinding(tabControl, "SelectedIndex", dsConfig, "General.ConfigSelectedPage");
		}
		/// <summary>
		/// Rebuilds the list in DeviceSettings row order. Later code relies on item index equalling
		/// row index, and a null Name shows as an empty item.
		/// </summary>
		private void LoadDeviceSettings()
		{
			lviDevices.Items.Clear();
			foreach (DataRow dr in dsConfig.Tables["DeviceSettings"].Rows)
			{
				ListViewItem lvi = new ListViewItem(dr.IsNull("Name") ? string.Empty:dr["Name"].ToString());
				lvi.Tag = dr["Id"];
				lviDevices.Items.Add(lvi);
			}
		}

		/// <summary>
		/// Switches the editor to the default profile. The ActiveCaption back colour set here is
		/// what StoreCurrentDevice reads to decide that the DefaultDevice row is the target.
		/// </summary>
		private void btnDefaultDevice_Click(object sender, System.EventArgs e)
		{
			lviDevices.SelectedItems.Clear();
			btnDefaultDevice.BackColor = SystemColors.ActiveCaption;
			rowIndex = -1;
			// The default profile has fixed name, maker and description texts that are never
			// stored, so their boxes are locked.
			tbxDeviceName.Enabled =
				tbxManufacturer.Enabled =
				tbxDescription.Enabled = false;

			tbxDeviceName.Text = "Default device";
			tbxManufacturer.Text = "Obtarix";
			tbxDescription.Text = "These are default settings for i.i. tube simulation";
			if (dsConfig.Tables["DefaultDevice"].Rows.Count > 0)
			{
				// The min/max guards are detached while values load. Otherwise setting AgcMin
				// before AgcMax, or GainMin before GainMax, would compare against the previous
				// profile's partner value and nudge the new value by one.
				nudAgcMin.ValueChanged -= new EventHandler(nudAgcMin_ValueChanged);
				nudAgcMax.ValueChanged -= new EventHandler(nudAgcMax_ValueChanged);
				nudGainMin.ValueChanged -= new EventHandler(nudGainMin_ValueChanged);
				nudGainMax.ValueChanged -= new EventHandler(nudGainMax_ValueChanged);
				
				// The unboxing casts need the exact column types (long, int, uint, double, byte,
				// bool). A column of another type throws InvalidCastException here.
				nudPhotonAverage.Value = (long)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "PhotonAverage");
				nudPhotonStd.Value = (int)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "PhotonStd");
				nudMicroSize.Value = (uint)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "MicroSize");
				// Stored fractions are shown as percent. For example, 0.12 is shown as 12.
				nudGainCoeff.Value = (decimal)((double)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "GainCoeff") * 100);
				nudSpatialNoise.Value = (decimal)((double)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "SpatialNoise") * 100);
				// EBI is shown and stored unscaled, unlike the three percent fields around it.
				nudEbi.Value = (decimal)(double)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "Ebi");
				nudPhotonEfficiency.Value = (decimal)((double)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "PhotonEfficiency") * 100);
				nudPhotonThreshold.Value = (long)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "PhotonThreshold");
				nudAgcMin.Value = (byte)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "AgcMin");
				nudAgcMax.Value = (byte)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "AgcMax");
				nudGainMin.Value = (uint)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "GainMin");
				nudGainMax.Value = (uint)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "GainMax");
				chkAgc.Checked = (bool)MainForm.TryGetting(dsConfig, "DefaultDevice", 0, "EnableAgc");

				nudAgcMin.ValueChanged += new EventHandler(nudAgcMin_ValueChanged);
				nudAgcMax.ValueChanged += new EventHandler(nudAgcMax_ValueChanged);
				nudGainMin.ValueChanged += new EventHandler(nudGainMin_ValueChanged);
				nudGainMax.ValueChanged += new EventHandler(nudGainMax_ValueChanged);

				// Only nodes with a null DeviceId that are attached belong to the default profile.
				// Added rows are included so new nodes show at once.
				DataView dv = new DataView(dsConfig.Tables["MtfChar"], "DeviceId IS Null AND Attached = True", "SpatialFreq ASC", DataViewRowState.Added | DataViewRowState.CurrentRows);
				// Lets the grid add, edit and delete nodes through the view. New rows reach the
				// table and are claimed later by the timer tick.
				dv.AllowNew = dv.AllowEdit = dv.AllowDelete = true;
				// Any change in this view schedules a delayed redraw through dv_ListChanged.
				dv.ListChanged += new ListChangedEventHandler(dv_ListChanged);
				// check MtfChar table
				if (dv.Count > 0)
				{
					// The grid's table style maps the MtfChar columns SpatialFreq and MtfValue, so
					// binding the view shows the frequency and MTF columns.
					dgrMtfData.DataSource = dv;
					Approximate();
				}
				else
				{
					// fill 0
					dsConfig.Tables["MtfChar"].Rows.Add(new object[] { DBNull.Value, 0f, 1f, true});
					// fill 40
					dsConfig.Tables["MtfChar"].Rows.Add(new object[] { DBNull.Value, 40f, 0f, true});

					// The two new nodes are Added rows, so the view can now find them. Running the
					// click again binds the grid and draws the curve.
					btnDefaultDevice.PerformClick();
				}
			}
			else
			{
				// No default row exists yet, so one is seeded.
				DataRowCollection drc = dsConfig.Tables["DefaultDevice"].Rows;
				// Values follow the DefaultDevice column order. After AcceptChanges the row counts
				// as unchanged, and the click is repeated so the new row is displayed.
				drc.Add(new object[] {200L, 5, 5u, 0.0, 0.0, 0.0, 0.12, 65535L, false, (byte)130, (byte)135});
				dsConfig.Tables["DefaultDevice"].AcceptChanges();
				// This second pass finds the seeded row and takes the loading branch above.
				btnDefaultDevice.PerformClick();
			}
		}

		/// <summary>
		/// Loads the selected device, or falls back to the default profile when the selection is
		/// cleared. The outgoing profile is always stored before anything is overwritten.
		/// </summary>
		private void lviDevices_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Detached so that filling the name box from the table does not write it back as a
			// rename.
			tbxDeviceName.TextChanged -= new EventHandler(tbxDeviceName_TextChanged);
			
			if (lviDevices.SelectedItems.Count > 0)
			{
				// store current device first
				StoreCurrentDevice();
				
				// The Window colour marks device mode for StoreCurrentDevice. Invalidate repaints
				// the caption with the non-focused brush.
				btnDefaultDevice.BackColor = SystemColors.Window;
				btnDefaultDevice.Invalidate();
				tbxDeviceName.Enabled =
				tbxManufacturer.Enabled =
				tbxDescription.Enabled = true;

				// The list index equals the DeviceSettings row index, because LoadDeviceSettings
				// adds items in row order.
				rowIndex = lviDevices.SelectedItems[0].Index;

				// The guards are detached for the same reason as in the default loader: each new
				// min is otherwise compared against the previous profile's max.
				nudAgcMin.ValueChanged -= new EventHandler(nudAgcMin_ValueChanged);
				nudAgcMax.ValueChanged -= new EventHandler(nudAgcMax_ValueChanged);
				nudGainMin.ValueChanged -= new EventHandler(nudGainMin_ValueChanged);
				nudGainMax.ValueChanged -= new EventHandler(nudGainMax_ValueChanged);

				// The Tag is the boxed int Id, which is used both for the stored selection and for
				// the MTF filter.
				int id = (int)lviDevices.SelectedItems[0].Tag;

				// Load reads this id back on the next opening to reselect the same device.
				MainForm.TryStoring(dsConfig, id, "General", 0, "SelectedDeviceSettings");

				// TryGetting's result is turned into text, so each box shows that result's
				// ToString form.
				tbxDeviceName.Text = MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "Name").ToString();
				tbxManufacturer.Text = MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "Manufacturer").ToString();
				tbxDescription.Text = MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "Description").ToString();

				nudPhotonAverage.Value = (long)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "PhotonAverage");
				nudPhotonStd.Value = (int)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "PhotonStd");
				nudMicroSize.Value = (uint)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "MicroSize");
				// Same fraction-to-percent scaling as the default profile. For example, 0.05 shows
				// as 5.
				nudGainCoeff.Value = (decimal)((double)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "GainCoeff") * 100);
				nudSpatialNoise.Value = (decimal)((double)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "SpatialNoise") * 100);
				nudEbi.Value = (decimal)(double)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "Ebi");
				nudPhotonEfficiency.Value = (decimal)((double)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "PhotonEfficiency") * 100);
				nudPhotonThreshold.Value = (long)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "PhotonThreshold");
				chkAgc.Checked = (bool)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "EnableAgc");
				nudAgcMin.Value = (byte)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "AgcMin");
				nudAgcMax.Value = (byte)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "AgcMax");
				nudGainMin.Value = (uint)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "GainMin");
				nudGainMax.Value = (uint)MainForm.TryGetting(dsConfig, "DeviceSettings", rowIndex, "GainMax");

				nudAgcMin.ValueChanged += new EventHandler(nudAgcMin_ValueChanged);
				nudAgcMax.ValueChanged += new EventHandler(nudAgcMax_ValueChanged);
				nudGainMin.ValueChanged += new EventHandler(nudGainMin_ValueChanged);
				nudGainMax.ValueChanged += new EventHandler(nudGainMax_ValueChanged);

				// For id 3 the filter reads "DeviceId=3 AND Attached = True". Only this device's
				// attached nodes are shown, sorted by frequency.
				DataView dv = new DataView(dsConfig.Tables["MtfChar"],
					string.Concat("DeviceId=", id.ToString(), " AND Attached = True"),
					"SpatialFreq ASC", DataViewRowState.Added | DataViewRowState.CurrentRows);
				dv.AllowNew = dv.AllowEdit = dv.AllowDelete = true;
				dv.ListChanged += new ListChangedEventHandler(dv_ListChanged);
				// check MtfChar table
				if (dv.Count > 0)
				{
					// Binding the view makes the grid edit this device's nodes directly in
					// MtfChar.
					dgrMtfData.DataSource = dv;
					Approximate();
				}
				else
				{
					// start x = 0, value 1
					dsConfig.Tables["MtfChar"].Rows.Add(new object[] {id, 0f, 1f, true});
					// x = 40, value 0
					dsConfig.Tables["MtfChar"].Rows.Add(new object[] {id, 40f, 0f, true});

					// Re-entering after seeding the two nodes lets the view, now non-empty, bind
					// the grid and draw. StoreCurrentDevice runs again here, but rowIndex already
					// points at this device.
					lviDevices_SelectedIndexChanged(lviDevices, new EventArgs());
				}
			}
			else
			{
				// On deselection BackColor is still Window and rowIndex still names the old row,
				// so the device that was being edited is saved before the switch.
				StoreCurrentDevice();
				// Clears the stored selection, so the next Load opens on the default profile.
				MainForm.TryStoring(dsConfig, DBNull.Value, "General", 0, "SelectedDeviceSettings");
				rowIndex = -1;
				btnDefaultDevice.PerformClick();
				btnDefaultDevice.Select();
			}
			// Reattached only after every field has been filled, so typing from here on renames
			// the selected device.
			tbxDeviceName.TextChanged += new EventHandler(tbxDeviceName_TextChanged);
		}

		/// <summary>
		/// Reads the nodes from the view bound to the grid, which is already sorted by SpatialFreq.
		/// It samples the span from 0 to the last node and draws one blue curve. With fewer than
		/// two nodes only the clear takes effect and the graph is left empty.
		/// </summary>
		private void Approximate()
		{
			try
			{
				// Clearing first means any failure below leaves an empty graph rather than a stale
				// curve.
				graphCtl.Functions.Clear();
				DataView MtfData = (DataView)dgrMtfData.DataSource;
				// The (float) unboxing needs both columns to hold float values, as the seeded rows
				// do. A new grid row with an empty cell fails the cast, and the catch leaves the
				// graph cleared.
				if (MtfData.Count > 1)
				{// collect origin points
					aflOriginalX = new float[MtfData.Count];
					aflOriginalY = new float[MtfData.Count];
					for (int i = 0; i < aflOriginalX.Length; i++)
					{
						aflOriginalX[i] = (float)MtfData[i]["SpatialFreq"];
						aflOriginalY[i] = (float)MtfData[i]["MtfValue"];
					}
					// evolute approximated points
					float step = Math.Abs(aflOriginalX[aflOriginalX.Length - 1] - aflOriginalX[0]) / 50;
					// The sample count is not known in advance because of float accumulation, so
					// the samples are gathered in a list first.
					ArrayList alGraphXs = new ArrayList(0);
					// Sampling starts at 0, not at the first node, and stops at the last node. For
					// 0..40 this gives about 51 points, depending on float accumulation. Nodes all
					// at one frequency give step 0: no points are taken and no curve is drawn.
					for (float x = 0; step > 0 && x <= aflOriginalX[aflOriginalX.Length - 1]; x += step)
					{
						alGraphXs.Add(x);
					}
					// The list is turned into a typed float array because the curve's XValues and
					// YValues take float arrays.
					graphXs = (float[])alGraphXs.ToArray(typeof(float));
					// create curve
					graphYs = new float[graphXs.Length];
					for (int i = 0; i < graphXs.Length; i++)
					{
						// Each sample is interpolated against the node arrays just filled. Approx
						// reads those fields, so they must be set before this loop.
						graphYs[i] = Approx(graphXs[i]);
					}
					// When step is 0 the sample array is empty, so indexing it throws into the
					// catch and no curve is added. Otherwise the X axis spans from 0 to the last
					// sample.
					graphCtl.XMin = graphXs[0];
					graphCtl.XMax = graphXs[graphXs.Length - 1];
					Function mtf = new Function();
					mtf.name = "MTF graph";
					mtf.pen = Pens.Blue;
					mtf.XValues = graphXs;
					mtf.YValues = graphYs;
					graphCtl.Functions.Add(mtf);
				}
			}
			catch
			{
			}
			finally
			{
				// Runs on every path, so the graph repaints whether a curve was added, cleared or
				// the build failed.
				graphCtl.Invalidate();
			}
		}
		/// <summary>
		/// Linear interpolation between the sorted MTF nodes. The x value is first rounded to 0.1
		/// so that it can hit a node exactly. Example with nodes (0,1) and (40,0) at x=10: a=10,
		/// kx=-0.025, dy=-0.25, result 0.75. If no node or segment matches, the input x is returned
		/// unchanged.
		/// A rounded x is kept at or below the last node, which has no segment after it.
		/// </summary>
		private float Approx(float fl)
		{
			// Kept as the fallback, so a sample below the first node returns its own x value.
			float result = fl;
			// Math.Round(float, 1) uses the double overload. Capping at the last node keeps a
			// sample just past it, after rounding, on that node.
			fl = (float)Math.Min(Math.Round(fl, 1), aflOriginalX[aflOriginalX.Length - 1]);
			// iterate points
			for (int j = 0; j < aflOriginalY.Length; j++)
			{
				// On an exact node hit the node's value is taken. At the last node this branch
				// matches, so the segment test below, which reads j + 1, is never reached for that
				// index.
				if (aflOriginalX[j] == fl)
				{
					result = aflOriginalY[j];
				}
				else if (fl > aflOriginalX[j] && fl < aflOriginalX[j + 1])
				{
					float a = (fl - aflOriginalX[j]);
					// Two nodes at the same frequency cannot pass the strict segment test above,
					// so this division never sees a zero width.
					float kx = (aflOriginalY[j + 1] - aflOriginalY[j]) / (aflOriginalX[j + 1] - aflOriginalX[j]);
					float dy = kx * a;
					result = dy + aflOriginalY[j];
				}
			}
			// If several tests matched, the last assignment in the loop wins.
			return result;
		}

		/// <summary>
		/// The node arrays are filled by Approximate and read by Approx. The graph arrays are
		/// handed to the curve object.
		/// </summary>
		float[] aflOriginalX, aflOriginalY, graphXs, graphYs;
		/// <summary>
		/// A non-null timer means a redraw is already pending.
		/// </summary>
		System.Windows.Forms.Timer tmrRefreshDelay = null;

		/// <summary>
		/// Grid edits can raise many ListChanged events in a row. Only the first one starts a 100
		/// ms timer, and later events are absorbed until it fires, so the curve is rebuilt once per
		/// burst.
		/// </summary>
		private void dv_ListChanged(object sender, ListChangedEventArgs e)
		{// apply changes with delay
			// Later events in the same burst find the timer set and do nothing.
			if (tmrRefreshDelay == null)
			{
				tmrRefreshDelay = new System.Windows.Forms.Timer();
				tmrRefreshDelay.Tick += new EventHandler(tmrRefreshDelay_Tick);
				tmrRefreshDelay.Interval = 100;
				tmrRefreshDelay.Start();
			}
		}

		private void tmrRefreshDelay_Tick(object sender, EventArgs e)
		{
			// The timer is dropped and nulled first, so the next change after this tick starts a
			// fresh delay.
			tmrRefreshDelay.Stop();
			tmrRefreshDelay.Dispose();
			tmrRefreshDelay = null;

			// Rows typed into the grid arrive with Attached false. They are claimed here for the
			// selected device, or with DeviceId null for the default profile, so that the filtered
			// views keep showing them.
			foreach (DataRow dr in dsConfig.Tables["MtfChar"].Rows)
			{
				try
				{
					// A row with a null Attached fails the bool cast, and a deleted row throws on
					// access. The catch skips both.
					if ((bool)dr["Attached"] == false)
					{
						// The Tag is the boxed Id. DBNull is used when no item is selected, which
						// ties the row to the default profile.
						dr["DeviceId"] = lviDevices.SelectedItems.Count > 0 ? lviDevices.SelectedItems[0].Tag : DBNull.Value;
						dr["Attached"] = true;
					}
				}
				catch {}
			}
			// Redraws from the view currently bound to the grid, after the claimed rows have been
			// added.
			Approximate();
		}

		/// <summary>
		/// Writes the editor controls back to the profile that is shown, using the inverse of the
		/// conversions in the loaders. It is called before a profile switch, on OK and on Apply.
		/// </summary>
		private void StoreCurrentDevice()
		{
			// The button colour doubles as the mode flag. Window means a listed device is being
			// edited, and any other colour means the default profile is shown.
			if (btnDefaultDevice.BackColor == SystemColors.Window)
			{
				// rowIndex is -1 when no device row is current, so nothing is written.
				if (rowIndex > -1)
				{
					// Writes the name again, even though the rename handler has already written it
					// while typing.
					MainForm.TryStoring(dsConfig, tbxDeviceName.Text, "DeviceSettings", rowIndex, "Name");
					MainForm.TryStoring(dsConfig, tbxManufacturer.Text, "DeviceSettings", rowIndex, "Manufacturer");
					MainForm.TryStoring(dsConfig, tbxDescription.Text, "DeviceSettings", rowIndex, "Description");
					MainForm.TryStoring(dsConfig, (long)nudPhotonAverage.Value, "DeviceSettings", rowIndex, "PhotonAverage");
					MainForm.TryStoring(dsConfig, (int)nudPhotonStd.Value, "DeviceSettings", rowIndex, "PhotonStd");
					MainForm.TryStoring(dsConfig, (uint)nudMicroSize.Value, "DeviceSettings", rowIndex, "MicroSize");
					// The control shows percent and the table holds a fraction. For example, 12 is
					// stored as 0.12.
					MainForm.TryStoring(dsConfig, (double)nudGainCoeff.Value * 0.01, "DeviceSettings", rowIndex, "GainCoeff");
					MainForm.TryStoring(dsConfig, (double)nudSpatialNoise.Value * 0.01, "DeviceSettings", rowIndex, "SpatialNoise");
					// EBI is stored as entered, with no percent scaling.
					MainForm.TryStoring(dsConfig, (double)nudEbi.Value, "DeviceSettings", rowIndex, "Ebi");
					MainForm.TryStoring(dsConfig, (double)nudPhotonEfficiency.Value * 0.01, "DeviceSettings", rowIndex, "PhotonEfficiency");
					MainForm.TryStoring(dsConfig, (long)nudPhotonThreshold.Value, "DeviceSettings", rowIndex, "PhotonThreshold");
					MainForm.TryStoring(dsConfig, chkAgc.Checked, "DeviceSettings", rowIndex, "EnableAgc");
					// The byte casts cannot overflow because the AGC controls are limited to
					// 0..255.
					MainForm.TryStoring(dsConfig, (byte)nudAgcMin.Value, "DeviceSettings", rowIndex, "AgcMin");
					MainForm.TryStoring(dsConfig, (byte)nudAgcMax.Value, "DeviceSettings", rowIndex, "AgcMax");
					MainForm.TryStoring(dsConfig, (uint)nudGainMin.Value, "DeviceSettings", rowIndex, "GainMin");
					MainForm.TryStoring(dsConfig, (uint)nudGainMax.Value, "DeviceSettings", rowIndex, "GainMax");
				}
			}
			else
			{
				// In default mode row 0 of DefaultDevice is written, whatever rowIndex holds.
				MainForm.TryStoring(dsConfig, (long)nudPhotonAverage.Value, "DefaultDevice", 0, "PhotonAverage");
				MainForm.TryStoring(dsConfig, (int)nudPhotonStd.Value, "DefaultDevice", 0, "PhotonStd");
				MainForm.TryStoring(dsConfig, (uint)nudMicroSize.Value, "DefaultDevice", 0, "MicroSize");
				MainForm.TryStoring(dsConfig, (double)nudGainCoeff.Value * 0.01, "DefaultDevice", 0, "GainCoeff");
				MainForm.TryStoring(dsConfig, (double)nudSpatialNoise.Value * 0.01, "DefaultDevice", 0, "SpatialNoise");
				MainForm.TryStoring(dsConfig, (double)nudEbi.Value, "DefaultDevice", 0, "Ebi");
				MainForm.TryStoring(dsConfig, (double)nudPhotonEfficiency.Value * 0.01, "DefaultDevice", 0, "PhotonEfficiency");
				MainForm.TryStoring(dsConfig, (long)nudPhotonThreshold.Value, "DefaultDevice", 0, "PhotonThreshold");
				MainForm.TryStoring(dsConfig, chkAgc.Checked, "DefaultDevice", 0, "EnableAgc");
				MainForm.TryStoring(dsConfig, (byte)nudAgcMin.Value, "DefaultDevice", 0, "AgcMin");
				MainForm.TryStoring(dsConfig, (byte)nudAgcMax.Value, "DefaultDevice", 0, "AgcMax");
				MainForm.TryStoring(dsConfig, (uint)nudGainMin.Value, "DefaultDevice", 0, "GainMin");
				MainForm.TryStoring(dsConfig, (uint)nudGainMax.Value, "DefaultDevice", 0, "GainMax");
			}
		}
		
		/// <summary>
		/// The selection id is stored before the profile values. The button's DialogResult already
		/// closes a modal dialog, so the explicit close is needed only for a modeless one.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{// store changes
			MainForm.TryStoring(dsConfig, lviDevices.SelectedItems.Count > 0 ? lviDevices.SelectedItems[0].Tag : DBNull.Value, "General", 0, "SelectedDeviceSettings");

			StoreCurrentDevice();
			// close
			if (!Modal)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// Add builds a device from the default profile and selects it. Delete asks first and then
		/// selects the last remaining device, or the default profile if none remains.
		/// </summary>
		private void toolBar_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button.Equals(tbbAddNew))
			{
				try
				{
					// The MTF copies below use dr["Id"] as it stands after NewRow, before the row
					// joins the table.
					DataRow dr = dsConfig.Tables["DeviceSettings"].NewRow();
					dr["Name"] = "New device";
					try
					{
						dr["PhotonAverage"] = dsConfig.Tables["DefaultDevice"].Rows[0]["PhotonAverage"];
						dr["PhotonStd"] = dsConfig.Tables["DefaultDevice"].Rows[0]["PhotonStd"];
						dr["MicroSize"] = dsConfig.Tables["DefaultDevice"].Rows[0]["MicroSize"];
						dr["GainCoeff"] = dsConfig.Tables["DefaultDevice"].Rows[0]["GainCoeff"];
						dr["SpatialNoise"] = dsConfig.Tables["DefaultDevice"].Rows[0]["SpatialNoise"];
						dr["Ebi"] = dsConfig.Tables["DefaultDevice"].Rows[0]["Ebi"];
						dr["PhotonEfficiency"] = dsConfig.Tables["DefaultDevice"].Rows[0]["PhotonEfficiency"];
						dr["PhotonThreshold"] = dsConfig.Tables["DefaultDevice"].Rows[0]["PhotonThreshold"];
						dr["EnableAgc"] = dsConfig.Tables["DefaultDevice"].Rows[0]["EnableAgc"];
						// AutoGain is copied even though no control on this form edits it.
						dr["AutoGain"] = dsConfig.Tables["DefaultDevice"].Rows[0]["AutoGain"];
						dr["AgcMin"] = dsConfig.Tables["DefaultDevice"].Rows[0]["AgcMin"];
						dr["AgcMax"] = dsConfig.Tables["DefaultDevice"].Rows[0]["AgcMax"];
						dr["GainMin"] = dsConfig.Tables["DefaultDevice"].Rows[0]["GainMin"];
						dr["GainMax"] = dsConfig.Tables["DefaultDevice"].Rows[0]["GainMax"];
					}
					catch {}
					try
					{// copy MTF from default device
						// Takes every default-profile node in frequency order, whether or not it
						// is attached.
						DataRow[] drs = dsConfig.Tables["MtfChar"].Select(
							"DeviceId IS Null", "SpatialFreq ASC");
						foreach (DataRow dr1 in drs)
						{
							// The copied nodes take the new row's Id and are marked attached, so
							// they belong to the new device only.
							dsConfig.Tables["MtfChar"].Rows.Add(
								new object[] {dr["Id"], dr1["SpatialFreq"], dr1["MtfValue"], true});
						}
					}
					catch {}
					// Adding the row is the step that can fail on a table constraint, and the
					// outer catch reports that failure.
					dsConfig.Tables["DeviceSettings"].Rows.Add(dr);
					LoadDeviceSettings();
					// Select added device
					foreach (ListViewItem lvi in lviDevices.Items)
					{
						if ((int)dr["Id"] == (int)lvi.Tag)
						{
							// Selecting the new item raises SelectedIndexChanged, which stores the
							// previous profile and loads the new one.
							lvi.Selected = true;
							break;
						}
					}
					if (lviDevices.SelectedItems.Count > 0)
					{
						lviDevices.Select();
					}
					btnDefaultDevice.Invalidate();
					// Preselecting the name lets the first keystroke replace "New device". The
					// rename handler then writes it through.
					tbxDeviceName.SelectAll();
					tbxDeviceName.Focus();
				}
				catch
				{
					// Any failure while adding a device is reported as a duplicate "New device"
					// name.
					MessageBox.Show(this, "Device settings with 'New device' name already defined", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			if (e.Button.Equals(tbbDelete) && lviDevices.SelectedItems.Count > 0)
			{// delete device
				if (MessageBox.Show(this,
					"Proceed deleting device settings?", Text,
					MessageBoxButtons.YesNo, MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					try
					{
						// Works only while list order matches row order, which LoadDeviceSettings
						// keeps.
						dsConfig.Tables["DeviceSettings"].Rows.RemoveAt(lviDevices.SelectedItems[0].Index);
						LoadDeviceSettings();
						rowIndex = -1;
						if (lviDevices.Items.Count > 0)
						{
							// Selecting the last remaining item fires SelectedIndexChanged, which
							// loads it. rowIndex was reset first so the deleted row is not
							// written.
							lviDevices.Items[lviDevices.Items.Count - 1].Selected = true;
						}
						else
						{
							btnDefaultDevice.PerformClick();
							btnDefaultDevice.Select();
						}
					}
					catch {}
				}
			}
		}

		/// <summary>
		/// Keeps the list caption and the row's Name in step on every keystroke. The loader
		/// detaches this handler while it fills the box.
		/// </summary>
		private void tbxDeviceName_TextChanged(object sender, System.EventArgs e)
		{// rename to
			if (lviDevices.SelectedItems.Count > 0)
			{
				lviDevices.SelectedItems[0].Text = tbxDeviceName.Text;
				try
				{
					// Item index equals row index, as in delete.
					dsConfig.Tables["DeviceSettings"].Rows[lviDevices.SelectedItems[0].Index]["Name"] = tbxDeviceName.Text;
				}
				catch {}
			}
		}

		private void chkHoldPreview_CheckedChanged(object sender, System.EventArgs e)
		{
			try
			{
				// The sender is the boxed checkbox state, not the control. The catch covers the
				// case where no handler is attached.
				HoldPreview(chkHoldPreview.Checked, new EventArgs());
			}
			catch {}
		}

		/// <summary>
		/// The current profile is stored first, so the values on screen are part of what gets
		/// committed and applied.
		/// </summary>
		private void btnApply_Click(object sender, System.EventArgs e)
		{// apply device settings
			StoreCurrentDevice();
			// Commits all pending edits in the shared dataset before the parent is told to apply
			// them.
			dsConfig.AcceptChanges();
			// inform parent
			Apply(this, new EventArgs());
		}

		/// <summary>
		/// Bound text boxes. For example, with max "10", typing "5" then "0" into min gives "50",
		/// which is not below 10, so the edit is undone and min returns to "5".
		/// </summary>
		private void tbxLightMin_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				double d1 = Double.Parse(tbxLightMin.Text);
				double d2 = Double.Parse(tbxLightMax.Text);
				if (d1 >= d2)
				{
					// Rejects a minimum at or above the maximum by undoing the last edit. Text
					// that does not parse is left as typed.
					tbxLightMin.Undo();
				}
			}
			catch {}
		}

		private void tbxLightMax_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				double d1 = Double.Parse(tbxLightMin.Text);
				double d2 = Double.Parse(tbxLightMax.Text);
				if (d1 >= d2)
				{
					// Same rule as for the minimum: the maximum must stay strictly above it.
					tbxLightMax.Undo();
				}
			}
			catch {}
		}

		/// <summary>
		/// For example, with max 10, setting min to 12 steps 12 to 11, then 10, then 9, and stops
		/// once it is below max.
		/// </summary>
		private void nudGainMin_ValueChanged(object sender, System.EventArgs e)
		{// min - max
			if (nudGainMin.Value >= nudGainMax.Value)
			{
				// Setting Value raises ValueChanged again, and that repeats until min is one below
				// max. At the control's lower bound the decrement cannot go further.
				nudGainMin.Value--;
			}
		}

		/// <summary>
		/// For example, with min 5, setting max to 3 steps it to 4, then 5, then 6, and stops once
		/// it is above min.
		/// </summary>
		private void nudGainMax_ValueChanged(object sender, System.EventArgs e)
		{// max - min
			if (nudGainMax.Value <= nudGainMin.Value)
			{
				// The mirror step pushes max up until it exceeds min.
				nudGainMax.Value++;
			}
		}

		/// <summary>
		/// The same strict ordering for the AGC output range, within the controls' 0..255 limits.
		/// </summary>
		private void nudAgcMin_ValueChanged(object sender, System.EventArgs e)
		{// min - max
			if (nudAgcMin.Value >= nudAgcMax.Value)
			{
				nudAgcMin.Value--;
			}
		}

		private void nudAgcMax_ValueChanged(object sender, System.EventArgs e)
		{// max - min
			if (nudAgcMax.Value <= nudAgcMin.Value)
			{
				nudAgcMax.Value++;
			}
		}

		/// <summary>
		/// Nothing is stored here, but edits already written to the shared dataset remain. These
		/// include bound options, renames, grid nodes and anything stored by an earlier profile
		/// switch or Apply.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// close
			if (!Modal)
			{
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		private void chkTopMost_CheckedChanged(object sender, System.EventArgs e)
		{
			// Runs also for the double toggle in Load, which is how TopMost picks up the bound
			// value.
			TopMost = chkTopMost.Checked;
		}

		/// <summary>
		/// Only the file reference is saved to General.PaletteFile. The palette file itself is not
		/// read here.
		/// </summary>
		private void btnChangePalette_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.Filter = "Microsoft color palette (*.pal)|*.pal";
			if (ofd.ShowDialog(this) == DialogResult.OK)
			{
				try
				{
					FileInfo fi = new FileInfo(ofd.FileName);
					// A palette in the program folder is stored by file name only, and any other
					// palette by its full path.
					if (fi.DirectoryName.Equals(Application.StartupPath))
					{
						// The folder check is an exact, case-sensitive string comparison with the
						// startup path.
						dsConfig.Tables["General"].Rows[0]["PaletteFile"] = fi.Name;
					}
					else
					{
						dsConfig.Tables["General"].Rows[0]["PaletteFile"] = ofd.FileName;
					}
				}
				catch {}
			}
		}
	}
}
