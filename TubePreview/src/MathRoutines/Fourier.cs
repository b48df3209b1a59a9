using System;

namespace MathRoutines
{
	/// <summary>
	/// Radix-2 fast Fourier transforms. The direction's sign is the sign of the exponent, and
	/// neither direction scales, so Backward after Forward returns the input times its length.
	/// </summary>
	public class Fourier
	{
		/// <summary>
		/// Transforms a row-major matrix in place: every row, then every column. Both lengths
		/// must be powers of two.
		/// </summary>
		public static void FFT2(ComplexF[] data, int xLength, int yLength, FourierDirection direction)
		{
			ComplexF[] row = new ComplexF[xLength];
			for(int y = 0; y < yLength; y++)
			{
				Array.Copy(data, y * xLength, row, 0, xLength);
				FFT(row, direction);
				Array.Copy(row, 0, data, y * xLength, xLength);
			}

			ComplexF[] column = new ComplexF[yLength];
			for(int x = 0; x < xLength; x++)
			{
				for(int y = 0; y < yLength; y++)
					column[y] = data[y * xLength + x];
				FFT(column, direction);
				for(int y = 0; y < yLength; y++)
					data[y * xLength + x] = column[y];
			}
		}

		private static void FFT(ComplexF[] data, FourierDirection direction)
		{
			int length = data.Length;

			// Bit-reversed order first, so the butterflies can work in place.
			for(int i = 1, j = 0; i < length; i++)
			{
				int bit = length >> 1;
				for(; (j & bit) != 0; bit >>= 1)
					j ^= bit;
				j ^= bit;
				if(i < j)
				{
					ComplexF swap = data[i];
					data[i] = data[j];
					data[j] = swap;
				}
			}

			for(int size = 2; size <= length; size <<= 1)
			{
				int half = size / 2;
				double angle = (int)direction * 2 * Math.PI / size;
				for(int k = 0; k < half; k++)
				{
					float wRe = (float)Math.Cos(angle * k);
					float wIm = (float)Math.Sin(angle * k);
					for(int start = k; start < length; start += size)
					{
						ComplexF a = data[start];
						ComplexF b = data[start + half];
						float tRe = b.Re * wRe - b.Im * wIm;
						float tIm = b.Re * wIm + b.Im * wRe;
						data[start] = new ComplexF(a.Re + tRe, a.Im + tIm);
						data[start + half] = new ComplexF(a.Re - tRe, a.Im - tIm);
					}
				}
			}
		}
	}
}
