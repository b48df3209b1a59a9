using System.Drawing;

namespace Utilities
{
	/// <summary>
	/// One curve that GraphCtl plots: its legend name, its pen and its points.
	/// </summary>
	public class Function
	{
		public string name;
		public Pen pen;
		public float[] XValues;
		public float[] YValues;
	}
}
