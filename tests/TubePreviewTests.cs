using System;
using System.Drawing;
using MathRoutines;
using TubePreview;
using Xunit;

namespace Tests
{
	/// <summary>
	/// TubePreviewCtl on its own: frames without MTF, with the photon statistics switched off
	/// where a test needs a known picture.
	/// </summary>
	public class TubePreviewTests : Program
	{
		static TubePreviewCtl Tube(long photons, float efficiency, float gain, float ebi)
		{
			TubePreviewCtl tube = new TubePreviewCtl();
			IntPtr handle = tube.Handle;
			tube.ApplyMtf = false;
			tube.InputIntensity = 100;
			tube.ModelPhotonsQuantity = photons;
			tube.ModelPhotonsDeviation = 0;
			tube.PhotonEfficiency = efficiency;
			tube.LuminanceGainCoefficient = 0;
			tube.LuminanceGainAverage = gain;
			tube.EBI = ebi;
			return tube;
		}

		/// <summary>With no photons, every channel holds the EBI term alone.</summary>
		static TubePreviewCtl Uniform(float grey)
		{
			// EBI term = photons per channel at 100 ulx (1 here) * gain * EBI / 100
			return Tube(65536, 0, 1, grey * 100);
		}

		static Bitmap Grab(TubePreviewCtl tube)
		{
			Bitmap frame = null;
			tube.FrameGenerated += delegate(Bitmap bm) { frame = bm; };
			tube.GrabFrames = true;
			tube.StartPreview();
			Assert.True(Pump(() => frame != null));
			tube.StopPreview();
			return frame;
		}

		[Fact]
		public void FftForwardThenBackwardGivesTheInputTimesItsLength()
		{
			Random random = new Random(1);
			ComplexF[] data = new ComplexF[256 * 256];
			float[] input = new float[data.Length];
			for (int i = 0; i < data.Length; i++)
				data[i] = new ComplexF(input[i] = (float)random.NextDouble() * 255, 0);

			Fourier.FFT2(data, 256, 256, FourierDirection.Forward);
			double sum = 0;
			foreach (float v in input) sum += v;
			Assert.Equal(sum, data[0].Re, sum * 1e-5);
			Fourier.FFT2(data, 256, 256, FourierDirection.Backward);

			for (int i = 0; i < data.Length; i++)
			{
				Assert.Equal(input[i], data[i].Re / 65536, 0.01);
				Assert.Equal(0, data[i].Im / 65536, 0.01);
			}
		}

		[Theory]
		[InlineData(1000000)]	// at or below the threshold: photon by photon
		[InlineData(1000)]		// above it: the normal approximation per channel
		public void BothPhotonBranchesGiveTheMeanAndFollowTheTarget(long threshold)
		{
			// 10 photons a channel at gain 10, through a target that is open on its top half only
			TubePreviewCtl tube = Tube(655360, 1, 10, 0);
			tube.PhotonThreshold = threshold;
			float[] target = new float[256 * 256];
			for (int i = 0; i < target.Length / 2; i++) target[i] = 1;
			tube.LoadTargetMatrix(target);
			tube.ApplyTarget = true;

			Bitmap frame = Grab(tube);
			Assert.InRange(Mean(frame, new Rectangle(0, 0, 256, 128)), 95, 105);
			Assert.Equal(0, Mean(frame, new Rectangle(0, 128, 256, 128)));
			tube.Dispose();
		}

		[Fact]
		public void LoadTargetMatrixRefusesAMatrixThatIsNot256By256()
		{
			TubePreviewCtl tube = new TubePreviewCtl();
			Assert.Throws<Exception>(() => tube.LoadTargetMatrix(new float[128 * 128]));
		}

		[Fact]
		public void GrayAverageReadsTheFramesOwnPixels()
		{
			TubePreviewCtl tube = Uniform(100);
			Grab(tube);
			Pump(() => false, 300);
			Assert.Equal(100, tube.GrayAverage());
			tube.Dispose();
		}

		[Fact]
		public void SpatialNoiseIsAFixedPatternOfTheGivenDeviation()
		{
			TubePreviewCtl tube = Uniform(100);
			tube.SpatialNoise = 0.1f;
			tube.GenerateSpatialNoise();
			Bitmap first = Grab(tube), second = Grab(tube);

			double sum = 0, squares = 0;
			for (int y = 0; y < 256; y++)
				for (int x = 0; x < 256; x++)
				{
					int g = first.GetPixel(x, y).G;
					Assert.Equal(g, second.GetPixel(x, y).G);
					sum += g;
					squares += g * g;
				}
			double mean = sum / 65536;
			Assert.InRange(mean, 98, 102);
			Assert.InRange(Math.Sqrt(squares / 65536 - mean * mean), 9, 11);
			tube.Dispose();
		}

		[Fact]
		public void AgcMovesTheGainUntilTheGreyAverageIsInRangeAndReportsIt()
		{
			TubePreviewCtl tube = Uniform(20);
			int reports = 0;
			tube.GainAutoChanged += delegate { reports++; };
			tube.AutomaticGainControl = true;
			tube.StartPreview();
			Assert.True(Pump(() => reports > 0));
			tube.StopPreview();
			Pump(() => false, 300);

			Assert.InRange(tube.GrayAverage(), tube.AgcMinLevel, tube.AgcMaxLevel);
			Assert.InRange(tube.LuminanceGainAverage, 6, 7);
			tube.Dispose();
		}

		[Fact]
		public void AgcStopsAtTheGainBound()
		{
			TubePreviewCtl tube = Uniform(20);
			tube.MaximumLuminanceGain = 3;
			int reports = 0;
			tube.GainAutoChanged += delegate { reports++; };
			tube.AutomaticGainControl = true;
			tube.StartPreview();
			Assert.True(Pump(() => reports > 0));
			tube.StopPreview();
			Assert.Equal(3, tube.LuminanceGainAverage);
			tube.Dispose();
		}

		[Fact]
		public void RandomGeneratorGivesNormalSamplesOfTheMeanAndDeviation()
		{
			RandomGenerator generator = new RandomGenerator(42);
			double sum = 0, squares = 0, within = 0;
			const int n = 200000;
			for (int i = 0; i < n; i++)
			{
				double v = generator.RandomNormal(50, 4);
				sum += v;
				squares += v * v;
				if (Math.Abs(v - 50) < 4) within++;
			}
			double mean = sum / n;
			Assert.InRange(mean, 49.95, 50.05);
			Assert.InRange(Math.Sqrt(squares / n - mean * mean), 3.95, 4.05);
			Assert.InRange(within / n, 0.68, 0.69);
		}

		[Fact]
		public void RandomGeneratorNeitherOverflowsOnItsSourceNorRepeatsEarly()
		{
			// 10027 = 1 h * 37 s * 271 ms, a seed the control takes from the clock: its integer
			// source sums to int.MinValue within the 65536 samples of one spatial noise pattern.
			RandomGenerator generator = new RandomGenerator(10027);
			for (int i = 0; i < 65536; i++)
				generator.RandomNormal(0, 1);

			// The opening samples do not come back within 2^29 draws of the source.
			generator = new RandomGenerator(42);
			double first = generator.RandomNormal(0, 1), second = generator.RandomNormal(0, 1), previous = second;
			for (int i = 0; i < 530000000; i++)
			{
				double next = generator.RandomNormal(0, 1);
				if (previous == first && next == second)
					Assert.True(false, "repeats after " + i);
				previous = next;
			}
		}
	}
}
