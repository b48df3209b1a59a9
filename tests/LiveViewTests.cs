/*
 * Drives MainForm's live view: the light and gain sliders and their text boxes, automatic gain
 * control, device choice, the test and real targets with their contrast, and the multiple view's
 * recorded sequences. Results are read from TubePreviewCtl's properties and from shown frames,
 * measured through their green channel by Lit and the inherited Mean. Frames are sampled several
 * frames after a change, so the setting has reached the simulation thread before the picture is
 * judged.
 */
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using TubePreview;
using VirtestApp;
using Xunit;

namespace Tests
{
	/// <summary>The live view's controls, the devices and the multiple view, through MainForm.</summary>
	public class LiveViewTests : Program
	{
		static void Enter(MainForm form, string box, string text)
		{
			TextBox tbx = Get<TextBox>(form, box);
			tbx.Text = text;
			// The handler named after the box is invoked with a carriage return, so the typed text
			// is committed the way pressing Enter commits it.
			Call(form, box + "_KeyPress", tbx, new KeyPressEventArgs('\r'));
		}

		static double Lit(Bitmap bm)
		{
			// Counts pixels of the top-left 256x256 area whose green byte is above zero; 65536 is
			// 256 × 256.
			int lit = 0;
			for (int y = 0; y < 256; y++)
				for (int x = 0; x < 256; x++)
					if (bm.GetPixel(x, y).G > 0) lit++;
			return lit / 65536.0;
		}

		[Fact]
		public void LightSliderTakesThePictureFromSparseDotsToAFullImage()
		{
			MainForm form = Start();
			try
			{
				TrackBar light = Get<TrackBar>(form, "trkLightIntensity");
				light.Value = 1;
				Assert.Equal("10 μlx", Get<TextBox>(form, "tbxLightIntensity").Text + " " + Get<Label>(form, "lblLightUnit").Text);
				// At the lowest light most pixels stay black and only scattered photon hits show,
				// so under 1% of the area may be lit.
				Assert.True(Lit(NextFrame(Tube(form), 5)) < 0.01);

				light.Value = 1000;
				Assert.Equal("1.0 lx", Get<TextBox>(form, "tbxLightIntensity").Text + " " + Get<Label>(form, "lblLightUnit").Text);
				Assert.True(Lit(NextFrame(Tube(form), 5)) > 0.9);
			}
			finally { Close(form); }
		}

		[Fact]
		public void TypedLightAppliesInItsUnitAndOutOfRangeOrBadTextIsIgnored()
		{
			MainForm form = Start();
			try
			{
				TubePreviewCtl tube = Tube(form);
				// The test expects 5 to be stored as 5000 and shown again with two decimals.
				Enter(form, "tbxLightIntensity", "5");
				Assert.Equal(5000u, tube.InputIntensity);
				Assert.Equal("5.00", Get<TextBox>(form, "tbxLightIntensity").Text);

				// 2000 is outside the range and "dark" does not parse; both must leave the stored
				// light and the shown text unchanged.
				Enter(form, "tbxLightIntensity", "2000");
				Assert.Equal(5000u, tube.InputIntensity);
				Enter(form, "tbxLightIntensity", "dark");
				Assert.Equal(5000u, tube.InputIntensity);
				Assert.Equal("5.00", Get<TextBox>(form, "tbxLightIntensity").Text);
			}
			finally { Close(form); }
		}

		[Fact]
		public void GainSliderAndTypedGainBrightenThePicture()
		{
			MainForm form = Start();
			try
			{
				TubePreviewCtl tube = Tube(form);
				TrackBar gain = Get<TrackBar>(form, "trkLuminanceGain");
				gain.Value = 500;
				Assert.Equal(100, tube.LuminanceGainAverage, 0.01);
				double dim = Mean(NextFrame(tube, 5), new Rectangle(0, 0, 256, 256));

				Enter(form, "tbxLuminanceGain", "5000");
				// The two pairs asserted here, position 500 for gain 100 and position 924 for gain
				// 5000, fit gain = 10^(position/250): log10(5000) × 250 ≈ 924.7, kept as 924.
				Assert.Equal(924, gain.Value);
				Assert.True(Mean(NextFrame(tube, 5), new Rectangle(0, 0, 256, 256)) > dim + 30);

				Enter(form, "tbxLuminanceGain", "bright");
				Assert.Equal(924, gain.Value);
				Assert.Equal(string.Format("{0:F0}", tube.LuminanceGainAverage), Get<TextBox>(form, "tbxLuminanceGain").Text);
			}
			finally { Close(form); }
		}

		[Fact]
		public void AgcButtonMovesTheGainSliderUntilTheGreyAverageIsInRange()
		{
			MainForm form = Start();
			try
			{
				TubePreviewCtl tube = Tube(form);
				Get<TrackBar>(form, "trkLightIntensity").Value = 1000;
				TrackBar gain = Get<TrackBar>(form, "trkLuminanceGain");
				gain.Value = 100;
				Get<CheckBox>(form, "chkAutoGain").Checked = true;
				// Turning AGC on disables manual gain, so only the control loop can move this
				// slider.
				Assert.False(gain.Enabled);

				Assert.True(Pump(() => gain.Value != 100));
				// The test expects the loop to leave the mean grey within 115 to 145.
				Assert.InRange(Mean(NextFrame(tube, 3), new Rectangle(0, 0, 256, 256)), 115, 145);
				Assert.Equal(tube.LuminanceGainAverage.ToString("F0"), Get<TextBox>(form, "tbxLuminanceGain").Text);
			}
			finally { Close(form); }
		}

		[Fact]
		public void AgcCorrectsEverySingleChangeOfLightTypedOrByOneSliderStep()
		{
			MainForm form = Start();
			try
			{
				TubePreviewCtl tube = Tube(form);
				TrackBar light = Get<TrackBar>(form, "trkLightIntensity");
				light.Value = 700;
				Get<CheckBox>(form, "chkAutoGain").Checked = true;
				foreach (string change in new string[] {"850", "600", "900", "650", "800", "700", "mlx 200", "mlx 10"})
				{
					string[] typed = change.Split(' ');
					if (typed.Length == 1) light.Value = int.Parse(change);
					else
					{
						// Checks that the typed value is in the unit the label shows before it is
						// entered.
						Assert.Equal(typed[0], Get<Label>(form, "lblLightUnit").Text);
						Enter(form, "tbxLightIntensity", typed[1]);
					}
					NextFrame(tube, 3);
					double mean = 0;
					Assert.True(Pump(() =>
					{
						// Truncated to a whole grey level before it is compared with the AGC
						// levels.
						mean = (int)Mean(new Bitmap(tube.Image), new Rectangle(0, 0, 256, 256));
						// A change counts as handled when the grey is inside the range, or when it
						// is outside and the gain is already at the limit that would have pulled
						// it back.
						return mean >= tube.AgcMinLevel && mean <= tube.AgcMaxLevel
							|| mean > tube.AgcMaxLevel && tube.LuminanceGainAverage == tube.MinimumLuminanceGain
							|| mean < tube.AgcMinLevel && tube.LuminanceGainAverage == tube.MaximumLuminanceGain;
					}), "after " + change + ": grey " + mean + ", gain " + tube.LuminanceGainAverage);
				}
			}
			finally { Close(form); }
		}

		[Fact]
		public void GainControlsAreHiddenForADeviceWithoutAgc()
		{
			MainForm form = Start();
			try
			{
				Get<DataSet>(form, "dsConfig").Tables["DeviceSettings"].Rows[1]["EnableAgc"] = false;
				Get<ComboBox>(form, "cbxDevice").SelectedIndex = 1;
				Assert.False(Get<TrackBar>(form, "trkLuminanceGain").Visible);
				Assert.False(Get<CheckBox>(form, "chkAutoGain").Visible);
				Get<ComboBox>(form, "cbxDevice").SelectedIndex = 0;
				Assert.True(Get<CheckBox>(form, "chkAutoGain").Visible);
			}
			finally { Close(form); }
		}

		/// <summary>Bright minus dark columns of the 2-pixel bars (50 lp/mm) of the test target.</summary>
		static double BarModulation(Bitmap bm)
		{
			double bars = 0, gaps = 0;
			// Each column is averaged over rows 30 to 99, and the bars repeat every four columns,
			// so the result is positive when the bars are resolved and near zero when they are
			// blurred together.
			foreach (int x in new int[] {24, 25, 28, 29, 32, 33}) bars += Mean(bm, new Rectangle(x, 30, 1, 70));
			foreach (int x in new int[] {26, 27, 30, 31}) gaps += Mean(bm, new Rectangle(x, 30, 1, 70));
			return bars / 6 - gaps / 4;
		}

		[Fact]
		public void DeviceWithAShortMtfBlursTheBarsThatOneReachingFarShows()
		{
			MainForm form = Start();
			try
			{
				TubePreviewCtl tube = Tube(form);
				Get<MenuItem>(form, "miTarget").PerformClick();
				Get<TrackBar>(form, "trkLightIntensity").Value = 1000;
				// The gain is fixed by hand, so the two devices are compared at the same gain.
				Get<TrackBar>(form, "trkLuminanceGain").Value = 300;
				ComboBox device = Get<ComboBox>(form, "cbxDevice");

				device.SelectedIndex = 0;
				double sharp = BarModulation(NextFrame(tube, 5));
				device.SelectedIndex = 1;
				// Confirms that the second device's settings reached the tube before its frame is
				// sampled.
				Assert.Equal(0.3f, tube.PhotonEfficiency);
				double soft = BarModulation(NextFrame(tube, 5));

				Assert.True(sharp > 30, "sharp " + sharp);
				Assert.True(soft < sharp / 4, "soft " + soft + ", sharp " + sharp);
			}
			finally { Close(form); }
		}

		[Fact]
		public void TestTargetShowsTheBarsContrastFlattensThemAndRealTargetBringsBackTheScene()
		{
			MainForm form = Start();
			try
			{
				TubePreviewCtl tube = Tube(form);
				Get<TrackBar>(form, "trkLightIntensity").Value = 1000;
				Get<TrackBar>(form, "trkLuminanceGain").Value = 300;
				Rectangle square = new Rectangle(150, 140, 80, 80), ground = new Rectangle(150, 20, 80, 80);

				Get<MenuItem>(form, "miTarget").PerformClick();
				Assert.False(Get<bool>(form, "realTarget"));
				Assert.True(Get<ToolBarButton>(form, "tbbTargetContrast").Enabled);
				Bitmap full = NextFrame(tube, 5);
				// Against the full-contrast target the background must stay below a tenth of the
				// square's brightness.
				Assert.True(Mean(full, ground) < Mean(full, square) * 0.1);

				Get<MenuItem>(form, "miContrast20").PerformClick();
				Bitmap flat = NextFrame(tube, 5);
				Assert.InRange(Mean(flat, ground) / Mean(flat, square), 0.7, 0.9);

				Get<MenuItem>(form, "miRealTarget").PerformClick();
				Assert.True(Get<bool>(form, "realTarget"));
				Assert.False(Get<ToolBarButton>(form, "tbbTargetContrast").Enabled);
				Bitmap scene = NextFrame(tube, 5);
				// Compares two areas of the real scene; the first must be brighter by more than 10
				// grey levels.
				Assert.True(Mean(scene, new Rectangle(55, 140, 56, 20)) > Mean(scene, new Rectangle(40, 170, 80, 30)) + 10);
			}
			finally { Close(form); }
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void MultipleViewRecordsEachDeviceAndPlaysThemInALoop(bool agc)
		{
			MainForm form = Start();
			try
			{
				foreach (DataRow device in Get<DataSet>(form, "dsConfig").Tables["DeviceSettings"].Rows)
					device["AutoGain"] = agc;
				Get<MenuItem>(form, "miMultiView").PerformClick();
				// Index 0 of these lists is "None", so 1 and 2 name the two devices.
				Get<ComboBox>(form, "cbxDevice1").SelectedIndex = 1;
				Get<ComboBox>(form, "cbxDevice2").SelectedIndex = 2;
				Get<Button>(form, "btnGenerateSeqs").PerformClick();

				ProgressBar progress = Get<ProgressBar>(form, "pbrSequences");
				Assert.True(progress.Visible);
				// The test expects 72 steps for two devices, matching the next test, where a frame
				// count of 4 yields 8 frames for two slots.
				Assert.Equal(72, progress.Maximum);
				Assert.True(Pump(() => progress.Value == 72, 60000));
				Assert.True(Pump(() => !progress.Visible));

				PictureBox first = Get<PictureBox>(form, "pbxSequence1"), second = Get<PictureBox>(form, "pbxSequence2");
				Bitmap[,] frames = Get<Bitmap[,]>(form, "sequencesFrames");
				Image shown = first.Image;
				Assert.True(Pump(() => first.Image != shown && second.Image != null));
				int index = 0;
				while (frames[0, index] != first.Image) index++;
				Assert.Same(frames[1, index], second.Image);
				Assert.Null(Get<PictureBox>(form, "pbxSequence3").Image);
			}
			finally { Close(form); }
		}

		[Fact]
		public void MultipleViewRunsInARowAndOneDeviceInTwoSlotsRecordEveryFrameOnce()
		{
			MainForm form = Start();
			try
			{
				Get<DataSet>(form, "dsConfig").Tables["General"].Rows[0]["FrameCount"] = 4;
				Get<MenuItem>(form, "miMultiView").PerformClick();
				foreach (int[] run in new int[][] {new int[] {1, 2}, new int[] {1, 2}, new int[] {2, 2}})
				{
					// The last run names the device the previous one left selected, in both slots, with AGC on.
					if (run[0] == run[1]) Get<CheckBox>(form, "chkAutoGain").Checked = true;
					Get<ComboBox>(form, "cbxDevice1").SelectedIndex = run[0];
					Get<ComboBox>(form, "cbxDevice2").SelectedIndex = run[1];
					Get<Button>(form, "btnGenerateSeqs").PerformClick();

					ProgressBar progress = Get<ProgressBar>(form, "pbrSequences");
					Assert.True(Pump(() => !progress.Visible, 20000), "run " + run[0] + run[1] + " at " + progress.Value);
					Bitmap[,] frames = Get<Bitmap[,]>(form, "sequencesFrames");
					System.Collections.Generic.HashSet<Bitmap> distinct = new System.Collections.Generic.HashSet<Bitmap>();
					// Each slot must record its own non-null frames, even when both slots name the
					// same device, so no Bitmap appears twice.
					foreach (Bitmap frame in frames) Assert.True(frame != null && distinct.Add(frame));
					Assert.Equal(8, distinct.Count);
				}
			}
			finally { Close(form); }
		}
	}
}
