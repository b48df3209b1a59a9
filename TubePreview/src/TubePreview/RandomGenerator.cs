using System;

namespace TubePreview
{
	/// <summary>
	/// Normal sampler using a 128-layer ziggurat table over an xorshift integer source; one
	/// instance per seed, not thread-safe since state lives in fields.
	/// </summary>
	public class RandomGenerator
	{
		private int hz;
		private int jz;
		private int iz;
		private double[] wn = new double[128];
		private double[] fn = new double[128];
		private int jsr = 123456789;
		private int[] kn = new int[128];

		public RandomGenerator(int seed)
		{
			SetGenerator(seed);
		}

		/// <summary>
		/// Seeds the generator and builds the tables for normal sampling.
		/// </summary>
		private void SetGenerator(int seed)
		{
			double dn = 3.442619855899;
			double tn = 3.442619855899;
			double vn = .00991256303526217;
			double q = 0F;

			jsr ^= seed;
			// A zero state would stay zero, so the seed that clears it takes seed 0's state.
			if(jsr == 0)
				jsr = 123456789;

			q = vn / Math.Exp(-.5*dn*dn);
			// kn[0] compares against the base strip, whose width q includes the tail area beyond
			// dn.
			kn[0] = (int) (dn/q*2147483648F);
			kn[1] = 0;
			wn[0] = q/2147483648F;
			wn[127] = dn/2147483648F;

			fn[0] = 1;
			fn[127] = Math.Exp(-.5*dn*dn);

			for(int i=126;i>=1;i--)
			{
				// Each step walks one layer inward keeping equal area vn per layer, so kn[i+1] is
				// the ratio of adjacent layer edges scaled to the int range.
				dn = Math.Sqrt(-2*Math.Log(vn/dn+Math.Exp(-.5*dn*dn)));
				kn[i+1] = (int) (dn / tn * 2147483648F);
				tn = dn;
				fn[i] = Math.Exp(-.5*dn*dn);
				wn[i] = dn/2147483648F;
			}
		}

		/// <summary>
		/// Generates a normal random value.
		/// </summary>
		public double RandomNormal(double ave, double std)
		{
			hz = SHR3();
			iz = hz & 127;

			// Fast path: the sample lies inside the rectangle of layer iz and is accepted without
			// any exponential. The magnitude is taken as a long, since int.MinValue has none in an
			// int.
			double normal_value = Math.Abs((long)hz) < kn[iz] ? hz*wn[iz] : Nfix();

			return normal_value * std + ave;
		}

		private double Nfix ()
		{
			do
			{
				double x = hz * wn[iz];
				if (iz == 0)
				{
					// Pull a sample from the tail of the normal distribution
					double y = 0;

					do
					{
						// Generate a sample according to an exponential distribution
						// scaled so that the value is greater than 3.442619855899.
						x = -Math.Log( UNI() ) * 0.2904764;
						y = -Math.Log( UNI() );
					}
					while ((y + y) < x * x);

					if (hz <= 0) 
					{
						// if the sample is negative then change its sign
						return -3.44262 - x;
					}
					else 
					{
						return 3.44262 + x;
					}
				}
				// Wedge test: accept x only if a uniform height under the layer lies below the
				// density at x.
				if (fn[iz] + UNI () * (fn[iz - 1] - fn[iz]) < Math.Exp(-.5 * x * x))
				{
					return x;
				}

				hz = SHR3();
				iz = (hz & 127);
			}
			while (Math.Abs((long)hz) >= kn[iz]);

			return (hz * wn[iz]);
		}

		private int SHR3 ()
		{
			jz = jsr;
			// Shifts of 13, 17 and 5 form a full-period xorshift; a zero state would stay zero
			// forever. The right shift is unsigned, as an arithmetic one would always clear the
			// top bit.
			jsr ^= jsr << 13;
			jsr ^= (int)((uint)jsr >> 17);
			jsr ^= jsr << 5;

			return jz + jsr;
		}

		private double UNI()
		{
			// Maps the signed 32-bit value to roughly (0,1), e.g. 0 gives 0.5.
			return 0.5 + SHR3() * .0000000002328306;
		}
	}
}
