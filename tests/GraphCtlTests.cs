using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Utilities;
using Xunit;

namespace Tests
{
	/// <summary>The graph that draws the MTF curve, painted on a bitmap as the control paints itself.</summary>
	public class GraphCtlTests : Program
	{
		/// <summary>A 300x200 graph of 0..10 on both axes inside margins 30, 30, 20, 20.</summary>
		static GraphCtl Graph(DockStyle dock, int legendSize, double step)
		{
			GraphCtl graph = new GraphCtl();
			graph.SetMargins(30, 30, 20, 20);
			graph.Size = new Size(300, 200);
			graph.AntiAlias = false;
			graph.GraphBounds = Pens.Gray;
			graph.LegendBounds = graph.LegendShadow = Pens.SteelBlue;
			graph.LegendFill = Brushes.LightSteelBlue;
			graph.LegendDock = dock;
			graph.LegendSize = legendSize;
			graph.LabelsFont = new Font("Arial", 6.5f);
			graph.IntervalPen = Pens.Red;
			graph.XMax = graph.YMax = 10;
			graph.XStep = graph.YStep = step;
			// A level series at 6 across the whole axis
			Function level = new Function();
			level.name = "";
			level.pen = Pens.Blue;
			level.XValues = new float[] {0, 10};
			level.YValues = new float[] {6, 6};
			graph.Functions.Add(level);
			return graph;
		}

		static Bitmap Paint(GraphCtl graph)
		{
			Bitmap bm = new Bitmap(graph.Width, graph.Height);
			using (Graphics g = Graphics.FromImage(bm))
			{
				g.Clear(Color.White);
				Call(graph, "OnPaint", new PaintEventArgs(g, graph.ClientRectangle));
			}
			return bm;
		}

		static bool Is(Bitmap bm, int x, int y, Color color)
		{
			Color pixel = bm.GetPixel(x, y);
			return Math.Abs(pixel.R - color.R) + Math.Abs(pixel.G - color.G) + Math.Abs(pixel.B - color.B) < 60;
		}

		/// <summary>Columns (or rows) within one pixel of where a colour is found.</summary>
		static bool Near(Bitmap bm, int x, int y, bool alongX, Color color)
		{
			for (int d = -1; d <= 1; d++)
				if (Is(bm, alongX ? x + d : x, alongX ? y : y + d, color)) return true;
			return false;
		}

		[Theory]
		[InlineData(DockStyle.Top, 0)]		// no steps set: the label loops must still end
		[InlineData(DockStyle.Left, 5)]		// legend size 0 below: no legend names, no exception
		[InlineData(DockStyle.Right, 5)]
		[InlineData(DockStyle.Bottom, 5)]
		public void UnsetStepsOrNoLegendStillPaintTheSeries(DockStyle dock, double step)
		{
			GraphCtl graph = Graph(dock, 0, step);
			Bitmap bm = null;
			Exception error = null;
			Thread paint = new Thread(delegate()
			{
				try { bm = Paint(graph); }
				catch (Exception e) { error = e; }
			});
			paint.IsBackground = true;
			paint.Start();
			Assert.True(paint.Join(10000), "painting does not end");
			Assert.Null(error);
			Assert.True(Is(bm, 150, 85, Color.Blue));
		}

		[Theory]
		[InlineData(DockStyle.Left)]
		[InlineData(DockStyle.Right)]
		public void SideLegendKeepsSeriesGridlinesAndLabelsOnOnePlotBox(DockStyle dock)
		{
			GraphCtl graph = Graph(dock, 40, 5);
			graph.YStep = 3;
			Bitmap bm = Paint(graph);

			int row = -1, left = int.MaxValue, right = -1;
			for (int y = 0; y < bm.Height; y++)
				for (int x = 0; x < bm.Width; x++)
					if (Is(bm, x, y, Color.Blue))
					{
						row = y;
						left = Math.Min(left, x);
						right = Math.Max(right, x);
					}
			// The series starts at the plot box's left edge, the box right of a left legend.
			Assert.True(Near(bm, left - 1, 50, true, Color.Gray), "series starts at " + left);
			// The gridline of 5 stands halfway along the series from 0 to 10, the one of 6 along it.
			Assert.True(Near(bm, (left + right) / 2, 50, true, Color.Red), "series " + left + ".." + right);
			Assert.True(Near(bm, left + 10, row, false, Color.Red), "series at row " + row);
		}

		[Fact]
		public void MarginsChangedAfterTheSizeLayOutThePlotBoxAgain()
		{
			GraphCtl graph = Graph(DockStyle.Top, 0, 5);
			graph.SetMargins(30, 60, 20, 20);
			graph.BottomMargin = 40;
			Bitmap bm = Paint(graph);
			Assert.True(Is(bm, 240, 100, Color.Gray));
			Assert.True(Is(bm, 100, 160, Color.Gray));
		}
	}
}
