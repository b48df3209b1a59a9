/*
 * Names the two Fourier transform directions: forward as 1, backward as -1.
 */
namespace MathRoutines
{
	public enum FourierDirection : int
	{
		Forward = 1,
		Backward = -1
	}
}
