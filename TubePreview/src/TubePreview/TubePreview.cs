/*
 * Holds the settings of a 256 × 256 photon-count preview on a picture box and runs its frame loop.
 * Property setters derive the per-frame photon mean, its deviation and flEbiTerm from intensity,
 * microchannel size and the reference values. CalculateMtf turns a response curve into a 256 × 256
 * matrix. MainLoop calls GenerateFrame and hands a copy of bmCurrentFrame to ShowFrame on the UI
 * thread until the state leaves Running, which StopPreview brings about. A one-second timer turns
 * the loop's frame count into FrameRate.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using MathRoutines;

namespace TubePreview
{
	#region GLOBAL ENUMS

	public enum PreviewStates {Stopped, Running}

	#endregion

	#region GLOBAL DELEGATES

	public delegate void FrameGenerate(Bitmap bm);

	#endregion

	public partial class TubePreviewCtl : PictureBox
	{
		#region GLOBAL CONSTANTS

		/// <summary>
		/// Every per-pixel array is 256 × 256 = 65536 long, and CalculateMtf's quadrant copy relies
		/// on its 128 half-size being half this width.
		/// </summary>
		private const int iScreenWidth = 256;
		private const int iScreenHeight = 256;

		#endregion

		#region GLOBAL DELEGATES

		public event EventHandler GainAutoChanged;
		public event FrameGenerate FrameGenerated;

		#endregion

		#region GLOBAL VARIABLES

		#region OBLIGATORY

		/// <summary>
		/// Written by StopPreview and Dispose and read by MainLoop on each pass; setting it to
		/// Stopped is how the loop is ended.
		/// </summary>
		private PreviewStates enPreviewState = PreviewStates.Stopped;				// степень готовности

		private Thread thMainLoop;
		private int iFrameCount;
		private Bitmap bmCurrentFrame;
		private Rectangle rcBitmapRect;

		private int xCounter;
		private int iFrameRate;			// фактический FPS

		/// <summary>
		/// Derived rather than set: the setters for intensity, size and the two model values
		/// recompute it and iPhotonStd from the 100/5 reference pair.
		/// </summary>
		private long lnPhotonAverage;	// число фотонов типа 100/5
		private int iPhotonStd;			// Отклонение для lnPhotonAverage
		private long lnPhotonNumber_100_5_av=200;
		private int iPhotonNumber_100_5_std=5;
		private long lnPhotonGlobal;	// Среднее число фотонов на кадр

		private uint uiMicrochannelSize = 5;		 // размер микроканала
		private uint uiIntensityLevel = 100;	// уровень интенсивности

		private RandomGenerator obRandomGen;		//	Генератор шума
		private Random obRandom;
		float[] aflSpatialNoise;
		private float flSpatialNoiseStd = 0;

		private float flLuminanceGain = 1;					// реализация коэфициента яркости
		private float flLuminanceGainAverage = 1;				// средний коэффициент яркости
		private float flLuminanceGainDeviation = 0;			// Отклонение коэффициента яркости
		private float flLuminanceCoefficient = 0;
		private float flEbi = 1;								// Значение показателя концентрации (0...1)
		private float flEbiTerm = 0;							// Член элементарного яркостного включения

		private float[] aflMicrochannels;							//	Внутреннее представление модели
		private System.Windows.Forms.Timer tmFrameCounter;
		private long lnCounter;

		#endregion

		#region OTHER

		private ComplexF[] acfSignals;

		private float fInverseMatrixLength = 1f/(iScreenWidth*iScreenHeight);
		private float[] aflMtfData = new float[iScreenWidth * iScreenHeight];

		private bool bApplyMtf = false;
		private bool bApplyTarget = false;
		private float[] aflTargetMatrix;

		/// <summary>
		/// MicrochannelSize sets this to size × 0.001, so the default 0.005 matches size 5;
		/// CalculateMtf uses it to scale frequency.
		/// </summary>
		private double dbDistCoeff = 0.005;

		private bool bAutoGain = false;
		private bool bGainCorrect = false;
		private float flPhotonEfficiency = 1F;
		private bool grabFrames = false;
		private long lnPhotonThreshold = 65536;

		private byte byAgcMin=120;
		private byte byAgcMax=140;
		private float flMinimumLuminanceGain = 1;
		private float flMaximumLuminanceGain = 10000;

		private Color[] acolPalette = null;

		private float[] aflMtfs;
		private float[] aflOriginalX;
		private float[] aflOriginalY;

		#endregion

		#endregion

		/// <summary>
		/// The counter timer starts at once, so FrameRate is refreshed every second even while the
		/// preview is stopped.
		/// </summary>
		public TubePreviewCtl()
		{
			InitializeComponent();	// 		Инициализируем главный экран

			tmFrameCounter = new System.Windows.Forms.Timer();
			tmFrameCounter.Interval = 1000;
			tmFrameCounter.Tick += new System.EventHandler(tmFrameCounter_Tick);
			tmFrameCounter.Start();

			// Both generators share this seed, which is 0 whenever the hour, second or millisecond
			// is 0.
			int seed = DateTime.Now.Hour * DateTime.Now.Second * DateTime.Now.Millisecond;
			obRandomGen = new RandomGenerator(seed);
			obRandom = new Random(seed);

			aflTargetMatrix = new float[iScreenWidth*iScreenHeight];
			for(int i=0; i<aflTargetMatrix.Length; i++)
				aflTargetMatrix[i] = 1;
			// Going through the setters computes the derived fields from the defaults:
			// lnPhotonAverage 200, iPhotonStd 5, flEbiTerm about 3.05e-5 and dbDistCoeff 0.005.
			InputIntensity = 100;
			MicrochannelSize = 5;
		}

		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{   if(components != null)
					components.Dispose();
				tmFrameCounter.Dispose();}
			base.Dispose(disposing);
			if(enPreviewState != PreviewStates.Stopped)
				enPreviewState = PreviewStates.Stopped;
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;


		#region CLASS INITIALIZATION

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.BackColor = System.Drawing.Color.Black;
			this.Size = new System.Drawing.Size(256, 256);
		}

		#endregion

		#region CLASS PROPERTIES

		/// <summary>
		/// Показывает текущее состояние класса.
		/// </summary>
		public PreviewStates PreviewState
		{	get{return enPreviewState;}}

		/// <summary>
		/// Показывает текущий фактический FPS.
		/// </summary>
		public int FrameRate
		{	get{return iFrameRate;}}

		/// <summary>
		/// Входная интенсивность фотонов.
		/// </summary>
		public uint InputIntensity
		{	
			get{return uiIntensityLevel;}
			set{
				uiIntensityLevel = value;
				// Mean = reference mean × (size/5)² × intensity/100, and deviation = reference
				// deviation × (size/5) × √(intensity/100). With references 200 and 5, size 10 and
				// intensity 400 give 200 × 4 × 4 = 3200 and 5 × 2 × 2 = 20.
				lnPhotonAverage = (long)(Math.Pow((double)(uiMicrochannelSize) / 5,2)*
					(lnPhotonNumber_100_5_av * uiIntensityLevel) / 100);
				iPhotonStd = (int)(iPhotonNumber_100_5_std * ((double)(uiMicrochannelSize) / 5) *
					Math.Sqrt((double)(uiIntensityLevel) / 100));
				bGainCorrect = bAutoGain;
			}
		}

		/// <summary>
		/// Размер микроканала.
		/// </summary>
		public uint MicrochannelSize
		{	
			get{return uiMicrochannelSize;}
			set{
				uiMicrochannelSize = value;
				lnPhotonAverage = (long)(Math.Pow((double)(uiMicrochannelSize) / 5,2)*
					(lnPhotonNumber_100_5_av * uiIntensityLevel) / 100);
				iPhotonStd = (int)(iPhotonNumber_100_5_std * ((double)(uiMicrochannelSize) / 5) *
					Math.Sqrt((double)(uiIntensityLevel) / 100));
				// flEbiTerm = reference mean × size² / (65536 × 25) × gain average × EBI / 100. At
				// the defaults this is 200 × 25 / 1638400 / 100 ≈ 3.05e-5. The setter of each of
				// its inputs repeats the expression.
				flEbiTerm = (float)((float)(lnPhotonNumber_100_5_av*
					uiMicrochannelSize*uiMicrochannelSize)/(iScreenWidth*iScreenHeight*25d))*flLuminanceGainAverage*flEbi / 100;
				dbDistCoeff = uiMicrochannelSize*0.001;
				try
				{
					// Rebuilds the MTF from the stored curve for the new frequency scale. Before
					// any curve is given the call throws, and the empty catch leaves aflMtfData as
					// it was.
					CalculateMtf(null, null);
				}
				catch 
				{}
			}
		}

		/// <summary>
		/// Общее число фотонов на кадр.
		/// </summary>
		public long PhotonGlobal
		{	get{return lnPhotonGlobal;}}

		/// <summary>
		/// This is the photon mean at intensity 100 and size 5. The deviation setter below skips
		/// flEbiTerm because that term uses only this mean.
		/// </summary>
		public long ModelPhotonsQuantity
		{
			get{return lnPhotonNumber_100_5_av;}
			set
			{
				lnPhotonNumber_100_5_av = value;
				lnPhotonAverage = (long)(Math.Pow((double)(uiMicrochannelSize) / 5,2)*
					(lnPhotonNumber_100_5_av * uiIntensityLevel) / 100);
				iPhotonStd = (int)(iPhotonNumber_100_5_std * ((double)(uiMicrochannelSize) / 5) *
					Math.Sqrt((double)(uiIntensityLevel) / 100));
				flEbiTerm = (float)((float)(lnPhotonNumber_100_5_av*
					uiMicrochannelSize*uiMicrochannelSize)/(iScreenWidth*iScreenHeight*25d))*flLuminanceGainAverage*flEbi / 100;
			}
		}

		public int ModelPhotonsDeviation
		{
			get{return iPhotonNumber_100_5_std;}
			set
			{
				iPhotonNumber_100_5_std = value;
				lnPhotonAverage = (long)(Math.Pow((double)(uiMicrochannelSize) / 5,2)*
					(lnPhotonNumber_100_5_av * uiIntensityLevel) / 100);
				iPhotonStd = (int)(iPhotonNumber_100_5_std * ((double)(uiMicrochannelSize) / 5) *
					Math.Sqrt((double)(uiIntensityLevel) / 100));
			}
		}

		public float LuminanceGainAverage
		{
			get{return flLuminanceGainAverage;}
			set
			{
				flLuminanceGainAverage = value;
				// Both setters keep the deviation at gain average × coefficient, for example 2 ×
				// 0.1 = 0.2.
				flLuminanceGainDeviation = flLuminanceGainAverage*flLuminanceCoefficient;
				flEbiTerm = (float)((float)(lnPhotonNumber_100_5_av*
					uiMicrochannelSize*uiMicrochannelSize)/(iScreenWidth*iScreenHeight*25d))*flLuminanceGainAverage*flEbi / 100;
			}
		}

		public float LuminanceGainDeviation
		{	get{return flLuminanceGainDeviation;}}

		public float LuminanceGainCoefficient
		{	get{return flLuminanceCoefficient;}
			set
			{
				flLuminanceCoefficient = value;
				flLuminanceGainDeviation = flLuminanceGainAverage*flLuminanceCoefficient;
			}
		}

		/// <summary>
		/// Текущий коэфициент затуханий яркости;
		/// </summary>
		public float LuminanceGain
		{	
			get{return flLuminanceGain;}
		}

		public float SpatialNoise
		{
			get{return flSpatialNoiseStd;}
			set
			{flSpatialNoiseStd = value;}
		}

		/// <summary>
		/// Эффективный расчет яркости
		/// </summary>
		public float EBI
		{
			get{return flEbi;}
			set
			{
				flEbi = value;
				flEbiTerm = (float)((float)(lnPhotonNumber_100_5_av*
					uiMicrochannelSize*uiMicrochannelSize)/(iScreenWidth*iScreenHeight*25d))*flLuminanceGainAverage*flEbi / 100;
			}
		}

		/// <summary>
		/// Размер поверхности для моделирования.
		/// </summary>
		public Size ScreenSize
		{	get{return new Size(iScreenWidth, iScreenHeight);}}

		public bool ApplyMtf
		{
			get{return bApplyMtf;}
			set{bApplyMtf = value;}
		}

		public bool ApplyTarget
		{
			get{return bApplyTarget;}
			set{bApplyTarget = value;}
		}

		public float PhotonEfficiency
		{
			get{return flPhotonEfficiency;}
			set{flPhotonEfficiency = value;}
		}

		public long PhotonThreshold
		{
			get{return lnPhotonThreshold;}
			set{lnPhotonThreshold = value;}
		}

		public bool AutomaticGainControl
		{
			get{return bAutoGain;}
			set{bGainCorrect = bAutoGain = value;}
		}

		public byte AgcMinLevel
		{
			get{return byAgcMin;}
			set{byAgcMin = value;}
		}

		public byte AgcMaxLevel
		{
			get{return byAgcMax;}
			set{byAgcMax = value;}
		}

		public float MinimumLuminanceGain
		{
			get{return flMinimumLuminanceGain;}
			set{flMinimumLuminanceGain = value;}
		}

		public float MaximumLuminanceGain
		{
			get{return flMaximumLuminanceGain;}
			set{flMaximumLuminanceGain = value;}
		}

		public bool GrabFrames
		{
			get{return grabFrames;}
			set{grabFrames = value;}
		}
				
		public PreviewStates PreviewActive
		{	get{return enPreviewState;}}
		#endregion

		#region CLASS METHODS

		/// <summary>
		/// Завершает работу с моделью видения.
		/// </summary>
		public void StopPreview()
		{
			// This only flags the stop. MainLoop finishes its current pass before it sees the new
			// state, and frame grabbing is switched off along with it.
			if(enPreviewState != PreviewStates.Stopped)
			{
				grabFrames = false;
				enPreviewState = PreviewStates.Stopped;
			}
		}

		/// <summary>
		/// The array is allocated on first use and then reused. Each of the 65536 entries gets a
		/// normal sample with mean 0, so a deviation of 0 gives all zeros.
		/// </summary>
		public void GenerateSpatialNoise()
		{
			if(aflSpatialNoise == null)
				aflSpatialNoise = new float[iScreenHeight*iScreenWidth];
			
			for(xCounter=0; xCounter<aflSpatialNoise.Length; xCounter++)
				aflSpatialNoise[xCounter] = 
					(float)obRandomGen.RandomNormal(0, flSpatialNoiseStd);
		}

		public void LoadTargetMatrix(float[] aflMatrix)
		{
			// The values are copied, so later changes to the caller's array have no effect; a
			// length mismatch throws.
			if(aflTargetMatrix.Length != aflMatrix.Length)
				throw new Exception("Input matrix size doesn't match the size of preview!");
			for(int i=0; i<aflTargetMatrix.Length; i++)
				aflTargetMatrix[i] = aflMatrix[i];
		}

		#endregion

		#region INTERNAL

		/// <summary>
		/// Метод порождающий ленту кадров.
		/// </summary>
		private void MainLoop()
		{
			while(enPreviewState == PreviewStates.Running)
			{
				try
				{
					GenerateFrame();

					try
					{
						// A copy is handed to the control on the UI thread so the worker can keep
						// writing its own frame; failures drop the frame.
						RaiseOnUiThread(new FrameGenerate(ShowFrame), new Bitmap(bmCurrentFrame));
					}
					catch
					{}

					Thread.Sleep(1);
					iFrameCount++;
				}
				catch
				{
					// If GenerateFrame fails, delivery and counting are skipped; the loop pauses 1
					// ms and tries again.
					Thread.Sleep(1);
				}
			}
		}

		public void LoadPalette(Color[] pal)
		{
			acolPalette = new Color[pal.Length];
			for(int i=0; i<pal.Length; i++)
				acolPalette[i] = pal[i];
		}

		/// <summary>
		/// Builds the MTF matrix from the given response curve, or from the stored one when null is passed.
		/// </summary>
		/// <param name="aflOriginalX">Spatial frequencies of the response curve.</param>
		/// <param name="aflOriginalY">Response values of the curve.</param>
		public void CalculateMtf(float[] aflOriginalX, float[] aflOriginalY)
		{
			// The stored curve is replaced only when both arrays are non-null; otherwise it is
			// reused. Approx needs X in ascending order.
			if(aflOriginalX != null && aflOriginalY != null)
			{
				this.aflOriginalX = aflOriginalX;
				this.aflOriginalY = aflOriginalY;
			}

			const int count = 128;
			// The 128 samples span frequencies 0 to 0.5 / dbDistCoeff. At size 5, maxdistance =
			// 127 × 0.005 = 0.635, so sample 127 lands at 63.5 / 0.635 = 100. Frequencies past the
			// curve's last X get 0.
			float maxdistance = (float)((count -1) * dbDistCoeff);
			aflMtfs = new float[count];

			for(int i = 0; i < count; i++)
			{
				float distance = i * 0.5f / maxdistance;

				if(distance <= this.aflOriginalX[this.aflOriginalX.Length -1])
					aflMtfs[i] = Approx(distance);
				else aflMtfs[i] = 0;
			}

			int length = aflMtfs.Length;

			float[,] matrix = new float[2*length,2*length];

			// Builds a 256 × 256 radial pattern centred at (128, 128). Each cell takes the sample
			// at its approximate distance from the centre, and cells 128 or more away get 0.
			for(int i = 0; i < 2*length; i++)
			{
				for(int j = 0; j < 2*length; j++)
				{
					int distance = FastDistance2D(j - length, i - length);

					if(distance < length)
						matrix[j, i] = aflMtfs[distance];
					else matrix[j, i] = 0;
				}
			}

			// fill data

			int half = length;
			// quarter = 128 × 256 = 32768, the first index of the lower half of the rows.
			int quarter = half * iScreenWidth;

			// Swaps the four 128 × 128 quadrants so the pattern's centre moves to index 0. At i =
			// j = 0 the last line copies matrix[128, 128], the zero-frequency sample.
			for(int i = 0; i < half; i++)
			{
				for(int j = 0; j < half; j++)
				{
					aflMtfData[quarter +   0 + iScreenWidth * i + j + half] = matrix[j, i];
					aflMtfData[quarter +   0 + iScreenWidth * i + j] = matrix[j + half, i];
					aflMtfData[        0 + iScreenWidth * i + j + half] = matrix[j, i + half];
					aflMtfData[        0 + iScreenWidth * i + j] = matrix[j + half, i + half];
				}
			}
		}

		/// <summary>
		/// Fast distance calculator
		/// </summary>
		private int FastDistance2D(int x, int y) 
		{
			// Approximates the Euclidean length as max + min × (1 − 1/2 − 1/4 + 1/16) ≈ max + 0.31
			// × min, and each shift truncates. For example, (3, 4) gives 7 − 1 = 6 against a true
			// 5, while (10, 0) is exact.
			x = Math.Abs(x);
			y = Math.Abs(y);
			int min = Math.Min(x, y);
			return x + y - (min >> 1) - (min >> 2) + (min >> 4);
		}

		/// <summary>
		/// Reads the curve by linear interpolation. With X = {0, 1, 2} and Y = {1, 0.5, 0}, input
		/// 1.23 rounds to 1.2 and gives 0.5 + (−0.5) × 0.2 = 0.4. If no point or segment matches,
		/// the unrounded input is returned.
		/// </summary>
		private float Approx(float fl)
		{
			float result = fl;
			// Rounding to one decimal means queries fall on a 0.1 grid, so measured X values
			// should lie on it. A query never rounds past the last measured X, which has no
			// segment after it.
			fl = (float)Math.Min(Math.Round(fl, 1), aflOriginalX[aflOriginalX.Length - 1]);

			// The loop has no break, so a later match overwrites an earlier one. At the last
			// index, the read of i + 1 needs fl above the last X, which the clamp rules out.
			for(int i = 0; i < aflOriginalY.Length; i++)
			{
				if(aflOriginalX[i] == fl)
				{
					result = aflOriginalY[i];
				}
				else if(fl > aflOriginalX[i] && fl < aflOriginalX[i+1])
				{
					float dX = fl - aflOriginalX[i];							// X - Xn
					float dY = (aflOriginalY[i+1] - aflOriginalY[i])/	// (Yn+1 - Yn) /
						(aflOriginalX[i+1] - aflOriginalX[i]);			// (Xn+1 - Xn)
					float d = dY * dX;
					result = d + aflOriginalY[i];
				}
			}

			return result;
		}

		#endregion

		#region EVENT HANDLERS

		/// <summary>
		/// Runs on the UI thread once a second, so FrameRate is the number of frames delivered in
		/// the last second.
		/// </summary>
		private void tmFrameCounter_Tick(object sender, EventArgs e)
		{
			iFrameRate = iFrameCount;
			iFrameCount = 0;
		}

		/// <summary>
		/// Mean grey level of the current frame, read from its own one-byte pixels.
		/// </summary>
		public unsafe byte GrayAverage()
		{
			int sum = 0;
			
			try
			{
				Bitmap bm = bmCurrentFrame;
				System.Drawing.Imaging.BitmapData bmd = bm.LockBits(new Rectangle(
					Point.Empty, bm.Size),
					System.Drawing.Imaging.ImageLockMode.ReadOnly,
					bm.PixelFormat);
				byte* pixels;
				pixels = (byte *)bmd.Scan0;

				// Reads aflMicrochannels.Length bytes in one run from Scan0. This matches the
				// pixels only when that length is the pixel count and the rows carry no padding,
				// as with 256 one-byte columns.
				for(xCounter=0; xCounter < aflMicrochannels.Length; xCounter++)
					sum += pixels[xCounter];

				bm.UnlockBits(bmd);
			}
			catch
			{}

			// A failed lock leaves the sum at 0, which returns black. The division sits outside
			// the try, so aflMicrochannels must be set.
			return (byte)(sum / aflMicrochannels.Length);
		}
		#endregion
	}
}
