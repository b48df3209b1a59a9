namespace MathRoutines
{
	/// <summary>
	/// Single-precision complex number.
	/// </summary>
	public struct ComplexF
	{
		public float Re;
		public float Im;

		public ComplexF(float re, float im)
		{
			Re = re;
			Im = im;
		}
	}
}
