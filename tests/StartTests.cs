/*
 * Integration tests start the main form through helpers inherited from Program, look up its
 * controls by name with Get, and close the form in finally. One test checks the startup control
 * values and that the live tube preview yields frames that change. Another changes settings,
 * closes the form to write the file at Config, reads it back, and starts again to see the settings
 * restored. The third puts a stub directory first on PATH so the logo's browser launch is logged
 * to a temp file.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Windows.Forms;
using TubePreview;
using VirtestApp;
using Xunit;

namespace Tests
{
	public class StartTests : Program
	{
		[Fact]
		public void StartReadsConfigFillsDeviceListsAndRunsLiveView()
		{
			MainForm form = Start();
			try
			{
				ComboBox devices = Get<ComboBox>(form, "cbxDevice");
				Assert.Equal(new object[] {"Sharp tube", "Soft tube"}, new object[] {devices.Items[0], devices.Items[1]});
				// The device list is filled, but nothing is selected in it at startup.
				Assert.Equal(-1, devices.SelectedIndex);
				Assert.Equal(3, Get<ComboBox>(form, "cbxDevice1").Items.Count);
				Assert.Equal("None", Get<ComboBox>(form, "cbxDevice4").SelectedItem);
				Assert.True(Get<bool>(form, "realTarget"));
				Assert.Equal(700, Get<TrackBar>(form, "trkLightIntensity").Value);
				Assert.Equal(1000, form.Width);

				TubePreviewCtl tube = Tube(form);
				Assert.True(tube.ApplyTarget);
				Bitmap first = NextFrame(tube), second = NextFrame(tube);
				// The scene's lit windows and the dark house around them show through the noise.
				Rectangle windows = new Rectangle(55, 140, 56, 20), house = new Rectangle(40, 170, 80, 30);
				Assert.True(Mean(second, windows) > Mean(second, house) + 10);
				// The whole-frame means differ between consecutive frames, so each frame gets
				// fresh noise.
				Assert.NotEqual(Mean(first, new Rectangle(0, 0, 256, 256)), Mean(second, new Rectangle(0, 0, 256, 256)));
				// Pump reports whether the condition came true, and the frame rate only becomes
				// positive after frames have been timed.
				Assert.True(Pump(() => tube.FrameRate > 0));
			}
			finally { Close(form); }
		}

		[Fact]
		public void CloseSavesSettingsWithSchemaAndTheNextStartRestoresThem()
		{
			MainForm form = Start();
			form.Size = new Size(900, 640);
			Get<Panel>(form, "panControl").Width = 230;
			Get<TrackBar>(form, "trkLightIntensity").Value = 420;
			Get<TrackBar>(form, "trkLuminanceGain").Value = 610;
			Get<ComboBox>(form, "cbxDevice").SelectedIndex = 1;
			Get<MenuItem>(form, "miMultiView").PerformClick();
			ComboBox second = Get<ComboBox>(form, "cbxDevice2");
			second.Focus();
			second.SelectedIndex = 2;
			Get<ComboBox>(form, "cbxDevice3").Focus();
			Close(form);

			DataSet saved = new DataSet();
			saved.ReadXml(Config);
			// Without a saved schema, ReadXml would infer every column as string, so a uint column
			// shows that the schema was written.
			Assert.Equal(typeof(uint), saved.Tables["General"].Columns["LightMin"].DataType);

			form = Start();
			try
			{
				Assert.Equal(new Size(900, 640), form.Size);
				Assert.Equal(230, Get<Panel>(form, "panControl").Width);
				Assert.Equal(420, Get<TrackBar>(form, "trkLightIntensity").Value);
				Assert.Equal(610, Get<TrackBar>(form, "trkLuminanceGain").Value);
				Assert.Equal("Soft tube", Get<ComboBox>(form, "cbxDevice").SelectedItem);
				Assert.Equal(2, Get<ComboBox>(form, "cbxDevice2").SelectedIndex);
			}
			finally { Close(form); }
		}
	
		[Fact]
		public void LogoClickOpensTheMakersAddressInTheBrowser()
		{
			string log = Path.GetTempFileName();
			// The stubs folder sits four levels above the test binaries' directory.
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
			string path = Environment.GetEnvironmentVariable("PATH");
			// Putting the stubs first on PATH makes them resolve before any real program, and
			// IEXPLORE_LOG tells the stub where to write.
			Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + path);
			Environment.SetEnvironmentVariable("IEXPLORE_LOG", log);
			MainForm form = Start();
			try
			{
				// OnClick is protected, so reflection raises Click without a real mouse.
				typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
					.Invoke(Get<PictureBox>(form, "pbxInfraLogo2"), new object[] {EventArgs.Empty});
				Assert.True(Pump(() => File.ReadAllText(log).Trim() == "www.obtarix.com"));
			}
			finally
			{
				Close(form);
				// PATH and IEXPLORE_LOG are restored so later tests see the usual environment.
				Environment.SetEnvironmentVariable("PATH", path);
				Environment.SetEnvironmentVariable("IEXPLORE_LOG", null);
				File.Delete(log);
			}
		}
	}
}
