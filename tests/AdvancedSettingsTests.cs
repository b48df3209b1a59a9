/*
 * Drives the advanced settings dialog as a user would, through MainForm: it opens the dialog from
 * its menu item, edits devices, MTF nodes, the light range, the palette and the preview hold, then
 * closes with OK or Cancel. Each test then checks MainForm's configuration DataSet, its device
 * combo boxes and the live TubePreviewCtl. Private fields and handlers are reached by reflection
 * through the inherited helpers. Each test that starts MainForm closes it in a finally block, so a
 * failed assertion does not leave the form open for the next test.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TubePreview;
using VirtestApp;
using Xunit;

namespace Tests
{
	/// <summary>The advanced settings dialog as Ctrl+Shift+A opens it from MainForm.</summary>
	public class AdvancedSettingsTests : Program
	{
		static AdvancedSettings Open(MainForm form)
		{
			// The click does not hand back the dialog, so it is looked up among the open forms;
			// the assertion fails if none is both present and visible within Pump's default 8
			// seconds.
			Get<MenuItem>(form, "miAdvanced").PerformClick();
			AdvancedSettings ads = null;
			Assert.True(Pump(() => (ads = Find<AdvancedSettings>()) != null && ads.Visible));
			return ads;
		}

		static T Find<T>() where T : Form
		{
			// Returns the first open form of type T in OpenForms order, or null when there is
			// none.
			foreach (Form open in Application.OpenForms)
				if (open is T) return (T)open;
			return null;
		}

		static void Toolbar(AdvancedSettings ads, string button)
		{
			// The handler is called by reflection with the toolbar as sender and event args naming
			// the button, which is what a click on that button would deliver.
			Call(ads, "toolBar_ButtonClick", Get<ToolBar>(ads, "toolBar"), new ToolBarButtonClickEventArgs(Get<ToolBarButton>(ads, button)));
		}

		static void Press(AdvancedSettings ads, string button)
		{
			Get<Button>(ads, button).PerformClick();
			// Pump's result is ignored here, so a dialog that stays open does not fail at this
			// point; tests that care assert Visible afterwards.
			Pump(() => !ads.Visible);
		}

		static string[] Names(ComboBox devices)
		{
			string[] names = new string[devices.Items.Count];
			// CopyTo into a string array expects every item to be a string, so the lists can be
			// compared whole with Assert.Equal.
			devices.Items.CopyTo(names, 0);
			return names;
		}

		[Fact]
		public void AddedAndRenamedDeviceShowsInTheMainListAfterOk()
		{
			MainForm form = Start();
			try
			{
				AdvancedSettings ads = Open(form);
				Toolbar(ads, "tbbAddNew");
				ListView devices = Get<ListView>(ads, "lviDevices");
				Assert.Equal("New device", devices.SelectedItems[0].Text);
				Get<TextBox>(ads, "tbxDeviceName").Text = "Test tube";
				// The list item follows the name box at once, before OK.
				Assert.Equal("Test tube", devices.SelectedItems[0].Text);
				Press(ads, "btnOk");

				Assert.False(ads.Visible);
				Assert.Equal(new string[] {"Sharp tube", "Soft tube", "Test tube"}, Names(Get<ComboBox>(form, "cbxDevice")));
				// Four items: the three devices plus a leading "None", the same layout that
				// cbxDevice1 shows in the delete test.
				Assert.Equal(4, Get<ComboBox>(form, "cbxDevice3").Items.Count);
				DataTable mtf = Get<DataSet>(form, "dsConfig").Tables["MtfChar"];
				Assert.Equal(6, mtf.Select("DeviceId = 2").Length);
			}
			finally { Close(form); }
		}

		[Fact]
		public void ModelDataAndMtfNodesApplyToTheLiveView()
		{
			MainForm form = Start();
			try
			{
				TubePreviewCtl tube = Tube(form);
				AdvancedSettings ads = Open(form);
				Get<NumericUpDown>(ads, "nudPhotonEfficiency").Value = 50;

				Utilities.GraphCtl graph = Get<Utilities.GraphCtl>(ads, "graphCtl");
				float[] before = ((Utilities.Function)graph.Functions[0]).YValues;
				DataView nodes = (DataView)Get<DataGrid>(ads, "dgrMtfData").DataSource;
				// Only a new YValues array counts as a redrawn curve, because the check compares
				// references; the test then expects the curve's 11th sample to pass through the
				// edited value.
				nodes[1]["MtfValue"] = 0.2f;
				Assert.True(Pump(() => ((Utilities.Function)graph.Functions[0]).YValues != before));
				Assert.Equal(0.2f, ((Utilities.Function)graph.Functions[0]).YValues[10], 3);

				Get<Button>(ads, "btnApply").PerformClick();
				// The dialog shows efficiency as a percentage, so 50 arrives at the tube as 0.5.
				Assert.Equal(0.5f, tube.PhotonEfficiency);
				Assert.Equal(0.2f, Get<float[]>(tube, "aflOriginalY")[1]);
				Assert.True(Pump(() => tube.PreviewState == PreviewStates.Running));
				Press(ads, "btnOk");
			}
			finally { Close(form); }
		}

		[Fact]
		public void MtfNodesAllAtOneFrequencyLeaveTheGraphEmptyInsteadOfHanging()
		{
			DataSet config = new DataSet();
			config.ReadXml(Config);
			foreach (DataRow node in config.Tables["MtfChar"].Select("DeviceId = 1"))
				node["SpatialFreq"] = 20f;
			AdvancedSettings ads = new AdvancedSettings(ref config);
			Get<DataGrid>(ads, "dgrMtfData").DataSource = new DataView(config.Tables["MtfChar"], "DeviceId = 1", "SpatialFreq ASC", DataViewRowState.CurrentRows);

			// Approximate runs on its own background thread so that a hang fails the 10-second
			// Join instead of blocking the run, and a stuck thread does not keep the process
			// alive.
			System.Threading.Thread approximate = new System.Threading.Thread(delegate() { Call(ads, "Approximate"); });
			approximate.IsBackground = true;
			approximate.Start();
			Assert.True(approximate.Join(10000), "the curve is never finished");
			Assert.Empty(Get<Utilities.GraphCtl>(ads, "graphCtl").Functions);
			ads.Dispose();
		}

		[Fact]
		public void CancelAfterEditsLeavesTheConfigurationAsItWas()
		{
			MainForm form = Start();
			try
			{
				DataSet config = Get<DataSet>(form, "dsConfig");
				AdvancedSettings ads = Open(form);
				Get<ListView>(ads, "lviDevices").Items[0].Selected = true;
				Get<TextBox>(ads, "tbxDeviceName").Text = "Renamed";
				Toolbar(ads, "tbbAddNew");
				// The new row is already in the live DataSet while the dialog is open; Cancel must
				// take it out again.
				Assert.Equal(3, config.Tables["DeviceSettings"].Rows.Count);
				Press(ads, "btnCancel");

				Assert.Equal(2, config.Tables["DeviceSettings"].Rows.Count);
				Assert.Equal("Sharp tube", config.Tables["DeviceSettings"].Rows[0]["Name"]);
				Assert.Equal(16, config.Tables["MtfChar"].Rows.Count);
				// GetChanges returns null when no row is added, deleted or modified, so this also
				// checks that the rename was rolled back.
				Assert.Null(config.GetChanges());
				Assert.Equal(PreviewStates.Running, Tube(form).PreviewState);
			}
			finally { Close(form); }
		}

		[Fact]
		public void DeletedDeviceLeavesBothLists()
		{
			MainForm form = Start();
			try
			{
				AdvancedSettings ads = Open(form);
				ListView devices = Get<ListView>(ads, "lviDevices");
				devices.Items[0].Selected = true;

				// Answer the confirmation box with Yes from inside its own message loop.
				Timer answer = new Timer();
				// Toolbar does not return until the confirmation box is answered, so a WinForms
				// timer, which ticks inside that box's message loop, finds its Yes button and
				// clicks it. The ampersand is stripped because it marks a mnemonic.
				answer.Interval = 200;
				answer.Tick += delegate
				{
					foreach (Form open in Application.OpenForms)
						foreach (Control control in open.Controls)
							if (control is Button && control.Text.Replace("&", "") == "Yes")
							{
								// Stopped before clicking, so a later tick cannot press another
								// Yes button.
								answer.Stop();
								((Button)control).PerformClick();
								return;
							}
				};
				answer.Start();
				Toolbar(ads, "tbbDelete");
				answer.Dispose();

				Assert.Equal(1, devices.Items.Count);
				Assert.Equal("Soft tube", devices.SelectedItems[0].Text);
				Press(ads, "btnOk");
				Assert.Equal(new string[] {"Soft tube"}, Names(Get<ComboBox>(form, "cbxDevice")));
				Assert.Equal(new string[] {"None", "Soft tube"}, Names(Get<ComboBox>(form, "cbxDevice1")));
			}
			finally { Close(form); }
		}

		[Fact]
		public void HoldPreviewStopsAndRestartsTheLiveView()
		{
			MainForm form = Start();
			try
			{
				AdvancedSettings ads = Open(form);
				CheckBox hold = Get<CheckBox>(ads, "chkHoldPreview");
				hold.Checked = true;
				// Checked without Pump, so stopping and restarting must happen during the
				// CheckedChanged handling itself.
				Assert.Equal(PreviewStates.Stopped, Tube(form).PreviewState);
				hold.Checked = false;
				Assert.Equal(PreviewStates.Running, Tube(form).PreviewState);
				Press(ads, "btnOk");
			}
			finally { Close(form); }
		}

		[Fact]
		public void ChangedLightRangeRescalesTheLightSlider()
		{
			MainForm form = Start();
			try
			{
				AdvancedSettings ads = Open(form);
				TextBox max = Get<TextBox>(ads, "tbxLightMax");
				// Focusing the box and then the OK button copies a user leaving the box after
				// typing, so any leave or validation handling runs before OK.
				max.Focus();
				max.Text = "100000";
				Get<Button>(ads, "btnOk").Focus();
				Press(ads, "btnOk");

				Get<TrackBar>(form, "trkLightIntensity").Value = 1000;
				// The test expects slider position 1000 to map to the new maximum of 100000.
				Assert.Equal(100000u, Tube(form).InputIntensity);
				Assert.Equal("mlx", Get<Label>(form, "lblLightUnit").Text);
			}
			finally { Close(form); }
		}

		[Fact]
		public void ChosenPaletteRecoloursTheLiveViewAfterOk()
		{
			// A RIFF palette whose entry i is (0, i, 0)
			string palette = Path.Combine(Path.GetTempPath(), "green.pal");
			using (BinaryWriter writer = new BinaryWriter(File.Create(palette)))
			{
				writer.Write(new char[] {'R', 'I', 'F', 'F'}); writer.Write(1044);
				// The data chunk is 1028 bytes: the version and the entry count, two bytes each,
				// then 256 entries of four bytes (red, green, blue, flags). BinaryWriter's default
				// UTF-8 encoding writes each of these ASCII chars as one byte.
				writer.Write(new char[] {'P', 'A', 'L', ' ', 'd', 'a', 't', 'a'}); writer.Write(1028);
				writer.Write((short)0x300); writer.Write((short)256);
				for (int i = 0; i < 256; i++) writer.Write(new byte[] {0, (byte)i, 0, 0});
			}
			MainForm form = Start();
			try
			{
				AdvancedSettings ads = Open(form);
				// What Change palette stores for a file outside the program's folder
				Get<DataSet>(form, "dsConfig").Tables["General"].Rows[0]["PaletteFile"] = palette;
				Press(ads, "btnOk");

				Bitmap frame = NextFrame(Tube(form), 5);
				bool green = false;
				for (int x = 0; x < 256; x++)
				{
					// Row 60, across columns 0 to 255: every pixel must have no red or blue, and
					// at least one must be green.
					Color pixel = frame.GetPixel(x, 60);
					Assert.Equal(0, pixel.R + pixel.B);
					green |= pixel.G > 0;
				}
				Assert.True(green);
			}
			finally { Close(form); File.Delete(palette); }
		}

		[Fact]
		public void ReopenedDialogShowsTheDeviceThatWasSelected()
		{
			MainForm form = Start();
			try
			{
				AdvancedSettings ads = Open(form);
				Get<ListView>(ads, "lviDevices").Items[1].Selected = true;
				Press(ads, "btnOk");
				// The index of the selected list item, not a DeviceId, is what the test expects to
				// be stored.
				Assert.Equal(1, Get<DataSet>(form, "dsConfig").Tables["General"].Rows[0]["SelectedDeviceSettings"]);

				ads = Open(form);
				Assert.Equal("Soft tube", Get<ListView>(ads, "lviDevices").SelectedItems[0].Text);
				Assert.Equal("Soft tube", Get<TextBox>(ads, "tbxDeviceName").Text);
				Press(ads, "btnCancel");
			}
			finally { Close(form); }
		}
	}
}
