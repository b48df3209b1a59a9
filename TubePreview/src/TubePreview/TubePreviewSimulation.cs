using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading;
using System.Windows.Forms;
using MathRoutines;

namespace TubePreview
{
	public partial class TubePreviewCtl
	{
		#region CLASS METHODS

		/// <summary>
		/// Запускает модель видения.
		/// </summary>
		public void StartPreview()
		{
			if(enPreviewState == PreviewStates.Stopped)
			{
				// A stopped loop may still be finishing its last frame. It hands frames over with
				// BeginInvoke and never waits for this thread, so waiting for it cannot block.
				if(thMainLoop != null)
					thMainLoop.Join();

				bmCurrentFrame = new Bitmap(iScreenWidth, iScreenHeight, PixelFormat.Format8bppIndexed);
				ColorPalette palette = bmCurrentFrame.Palette;
				for(int i=0; i<palette.Entries.Length; i++)
					palette.Entries[i] = acolPalette != null && i < acolPalette.Length ? acolPalette[i] : Color.FromArgb(i, i, i);
				bmCurrentFrame.Palette = palette;
				rcBitmapRect = new Rectangle(0, 0, iScreenWidth, iScreenHeight);

				aflMicrochannels = new float[iScreenWidth*iScreenHeight];
				acfSignals = new ComplexF[iScreenWidth*iScreenHeight];

				enPreviewState = PreviewStates.Running;
				thMainLoop = new Thread(new ThreadStart(MainLoop));
				thMainLoop.IsBackground = true;
				thMainLoop.Start();
			}
		}

		#endregion

		#region INTERNAL

		/// <summary>
		/// Моделирует один кадр: фотоны, усиление, EBI, шум, MTF, АРУ.
		/// </summary>
		private unsafe void GenerateFrame()
		{
			int length = aflMicrochannels.Length;

			// Only a correction armed before this frame's photons are drawn judges this frame; one
			// armed while it is computed (a new light) stays for the next frame.
			bool bJudgeGain = bGainCorrect;
			if(bJudgeGain)
				bGainCorrect = false;

			// Photons of this frame
			lnPhotonGlobal = (long)(obRandomGen.RandomNormal(lnPhotonAverage, iPhotonStd) * flPhotonEfficiency);
			if(lnPhotonGlobal < 0)
				lnPhotonGlobal = 0;

			Array.Clear(aflMicrochannels, 0, length);
			if(lnPhotonGlobal <= lnPhotonThreshold)
			{
				// Photon by photon: each lands on a random channel and passes the target there with
				// the target's transmission as probability.
				for(long photon=0; photon<lnPhotonGlobal; photon++)
				{
					int channel = obRandom.Next(length);
					if(bApplyTarget && obRandom.NextDouble() >= aflTargetMatrix[channel])
						continue;
					flLuminanceGain = (float)Math.Max(0, obRandomGen.RandomNormal(flLuminanceGainAverage, flLuminanceGainDeviation));
					aflMicrochannels[channel] += flLuminanceGain;
				}
			}
			else
			{
				// Too many photons to place one by one: every channel takes the normal
				// approximation of its share.
				double share = (double)lnPhotonGlobal / length;
				for(int channel=0; channel<length; channel++)
				{
					double mean = bApplyTarget ? share * aflTargetMatrix[channel] : share;
					double photons = Math.Max(0, obRandomGen.RandomNormal(mean, Math.Sqrt(mean)));
					flLuminanceGain = (float)Math.Max(0, obRandomGen.RandomNormal(flLuminanceGainAverage, flLuminanceGainDeviation));
					aflMicrochannels[channel] = (float)photons * flLuminanceGain;
				}
			}

			// Background brightness and the fixed pattern of the channels
			for(int channel=0; channel<length; channel++)
			{
				aflMicrochannels[channel] += flEbiTerm;
				if(aflSpatialNoise != null)
					aflMicrochannels[channel] *= 1 + aflSpatialNoise[channel];
			}

			// Modulation transfer function
			if(bApplyMtf && aflMtfs != null)
			{
				for(int i=0; i<length; i++)
					acfSignals[i] = new ComplexF(aflMicrochannels[i], 0);
				Fourier.FFT2(acfSignals, iScreenWidth, iScreenHeight, FourierDirection.Forward);
				for(int i=0; i<length; i++)
				{
					acfSignals[i].Re *= aflMtfData[i];
					acfSignals[i].Im *= aflMtfData[i];
				}
				Fourier.FFT2(acfSignals, iScreenWidth, iScreenHeight, FourierDirection.Backward);
				for(int i=0; i<length; i++)
					aflMicrochannels[i] = acfSignals[i].Re * fInverseMatrixLength;
			}

			// Into the frame, one byte a pixel
			BitmapData bmd = bmCurrentFrame.LockBits(rcBitmapRect, ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
			byte* pixels = (byte*)bmd.Scan0;
			for(int y=0; y<iScreenHeight; y++)
				for(int x=0; x<iScreenWidth; x++)
				{
					float value = aflMicrochannels[y*iScreenWidth + x];
					pixels[y*bmd.Stride + x] = (byte)(value < 0 ? 0 : value > 255 ? 255 : value);
				}
			bmCurrentFrame.UnlockBits(bmd);

			// Automatic gain control: move the gain towards the middle of the AGC range
			if(bAutoGain && bJudgeGain)
			{
				byte average = GrayAverage();
				bool settled = true;
				if(average < byAgcMin || average > byAgcMax)
				{
					float factor = (byAgcMin + byAgcMax) / 2f / Math.Max((int)average, 1);
					float gain = flLuminanceGainAverage * Math.Max(0.5f, Math.Min(2f, factor));
					gain = Math.Max(flMinimumLuminanceGain, Math.Min(flMaximumLuminanceGain, gain));
					settled = gain == flLuminanceGainAverage;
					LuminanceGainAverage = gain;
				}
				if(settled)
					RaiseOnUiThread(new MethodInvoker(RaiseGainAutoChanged), null);
				else
					bGainCorrect = true;
			}

			if(grabFrames)
				RaiseOnUiThread(new FrameGenerate(RaiseFrameGenerated), new Bitmap(bmCurrentFrame));
		}

		/// <summary>
		/// Hands a call to the thread that owns the control, without waiting for it.
		/// </summary>
		private void RaiseOnUiThread(Delegate method, Bitmap bm)
		{
			try
			{
				BeginInvoke(method, bm == null ? null : new object[] {bm});
			}
			catch
			{}
		}

		private void ShowFrame(Bitmap bm)
		{
			this.Image = bm;
		}

		private void RaiseFrameGenerated(Bitmap bm)
		{
			if(FrameGenerated != null)
				FrameGenerated(bm);
		}

		private void RaiseGainAutoChanged()
		{
			if(GainAutoChanged != null)
				GainAutoChanged(this, EventArgs.Empty);
		}

		#endregion
	}
}
