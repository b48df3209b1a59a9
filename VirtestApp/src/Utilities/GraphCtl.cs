using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Utilities {
	/// <summary>
	/// Plots every Function in Functions as a polyline, with axes, gridlines, axis titles and a
	/// legend docked on the side given by LegendDock. OnPaint, GetImage and DrawImage each hold
	/// their own copy of the layout for the four docks.
	/// </summary>
	public class GraphCtl : System.Windows.Forms.UserControl {
		//Remember all margins include all sides

		//General margin information
		private int leftMargin;//Left Margin Width - between Canvas edge and Bounding Rectangle
		private int rightMargin;//Right Margin Width - between Canvas edge and Bounding Rectangle
		private int topMargin;//Top Margin Width - between Canvas edge and Bounding Rectangle
		private int bottomMargin;//Bottom Margin Width - between Canvas edge and Bounding Rectangle

		//Just extra info, no come public variables
		private int drawWidth;
		private int drawHeight;

		//Variables for legend
		private int legendSize;//Size of one side of the legend - width if horizontal, height if vertical
		/// <summary>
		/// Only Left, Top, Right and Bottom produce a graph. Any other value draws nothing.
		/// </summary>
		private DockStyle legendDock;//Used to determine if the legend should be located left, right, up or down
		//Pens for legend/main bounding boxes
		private Pen penDrawBound;//Pen for bounding box on main Rectangle
		private Pen penDrawShadow;//Pen for shadow on main Rectangle
		/// <summary>
		/// A non-null value here is what switches on all drawing. penLegendShadow and bruLegendFill
		/// are then used unchecked, so they must be set as well.
		/// </summary>
		private Pen penLegendBound;//Pen for bounding box on Legend
		private Pen penLegendShadow;//Pen for shadow on legend
		//Pen for the intervals
		private Pen penIntervals;
		//Brushes
		private Brush bruDrawFill;//Brush for filling main Rectangle
		private Brush bruLegendFill;//Brush for filling Legend Rectangle

		//Contains seperate values for sub axis
		public float[] SubXValues;

		//Values for axis info
		private double x_min, x_max, y_min, y_max, x_step, y_step;

		//Fonts
		private Font fntLabels;

		//String Formats
		private StringFormat sfXlabels1, sfXlabels2;
		private StringFormat sfYlabels1, sfYlabels2;

		//Names of the labels
		private string xlabelName;
		private string ylabelName;

		//The list of functions that you want to graph
		public ArrayList Functions;

		//Antialiasing for lines
		public bool AntiAlias = true;

		//The number of decimal places shown on a graph
		private int decimalPlaces = 2;

		private System.ComponentModel.Container components = null;

		//Default Constructor
		public GraphCtl() {
			InitializeComponent();
			// ResizeRedraw repaints the whole control on resize, because every position below
			// depends on Width and Height.
			this.ResizeRedraw = true;

			// The "1" formats are top-aligned and the "2" formats bottom-aligned. Both are centred
			// horizontally on the label's x.
			sfXlabels1 = new StringFormat();
			sfXlabels2 = new StringFormat();
			sfXlabels1.LineAlignment = StringAlignment.Near;
			sfXlabels1.Alignment = StringAlignment.Center;
			sfXlabels2.LineAlignment = StringAlignment.Far;
			sfXlabels2.Alignment = StringAlignment.Center;

			sfYlabels1 = new StringFormat();
			sfYlabels2 = new StringFormat();
			// The Y formats centre text on its row. sfYlabels1 starts at the point given and
			// sfYlabels2 ends at it.
			sfYlabels1.LineAlignment = StringAlignment.Center;
			sfYlabels1.Alignment = StringAlignment.Near;
			sfYlabels2.LineAlignment = StringAlignment.Center;
			sfYlabels2.Alignment = StringAlignment.Far;

			// The list starts empty, so the "No graphs to display" message shows until a series is
			// added.
			Functions = new ArrayList(0);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing && components != null ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}
 
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			// 
			// GraphCtl
			// 
			this.Name = "GraphCtl";
			this.Size = new System.Drawing.Size(384, 320);

		}

		//Visual properties that you can customize

		public int RightMargin {
			get { return rightMargin; }
			set { SetMargins(leftMargin, value, topMargin, bottomMargin); }
		}
		public int LeftMargin {
			get { return leftMargin; }
			set { SetMargins(value, rightMargin, topMargin, bottomMargin); }
		}
		public int TopMargin {
			get { return topMargin; }
			set { SetMargins(leftMargin, rightMargin, value, bottomMargin); }
		}
		public int BottomMargin {
			get { return bottomMargin; }
			set { SetMargins(leftMargin, rightMargin, topMargin, value); }
		}
		
		public Pen GraphBounds {
			get { return penDrawBound; }
			set { penDrawBound = value; Invalidate(); }
		}
		public Pen GraphShadow {
			get { return penDrawShadow; }
			set { penDrawShadow = value; Invalidate(); }
		}
		public Brush GraphFill {
			get { return bruDrawFill; }
			set { bruDrawFill = value; Invalidate(); }
		}

		public Pen LegendBounds {
			get { return penLegendBound; }
			set { penLegendBound = value; Invalidate(); }
		}
		public Pen LegendShadow {
			get { return penLegendShadow; }
			set { penLegendShadow = value; Invalidate(); }
		}
		public Brush LegendFill {
			get { return bruLegendFill; }
			set { bruLegendFill = value; Invalidate(); }
		}
		public int LegendSize {
			get { return legendSize; }
			set { legendSize = value; Invalidate(); }
		}
		public DockStyle LegendDock {
			get { return legendDock; }
			set { legendDock = value; Invalidate(); }
		}
		
		public Pen IntervalPen {
			get { return penIntervals; }
			set { penIntervals = value; Invalidate(); }
		}

		public double XMax {
			get { return x_max; }
			set { x_max = value; Invalidate(); }
		}
		public double XMin {
			get { return x_min; }
			set { x_min = value; Invalidate(); }
		}
		public double YMax {
			get { return y_max; }
			set { y_max = value; Invalidate(); }
		}
		public double YMin {
			get { return y_min; }
			set { y_min = value; Invalidate(); }
		}
		public double XStep {
			get { return x_step; }
			set { x_step = value; Invalidate(); }
		}
		public double YStep {
			get { return y_step; }
			set { y_step = value; Invalidate(); }
		}
		
		public Font LabelsFont {
			get { return fntLabels; }
			set { fntLabels = value; Invalidate(); }
		}

		public string XLabelName {
			get { return xlabelName; }
			set { xlabelName = value; Invalidate(); }
		}
		public string YLabelName {
			get { return ylabelName; }
			set { ylabelName = value; Invalidate(); }
		}
		public int DecimalPlaces {
			get { return decimalPlaces; }
			// Unlike the other setters, this one does not call Invalidate, so the new value shows
			// at the next repaint.
			set { decimalPlaces = value; }
		}

		//Use for quick changes of margins
		public void SetMargins(int l, int r, int t, int b) {
			// The four fields are assigned together so there is a single repaint. drawWidth and
			// drawHeight follow them at once, as OnResize computes them.
			leftMargin = l;
			rightMargin = r;
			topMargin = t;
			bottomMargin = b;
			drawWidth = Width - leftMargin - rightMargin;
			drawHeight = Height - topMargin - bottomMargin;
			Invalidate();
		}

		//Used to maintain proper ratios for the main rectangle as well as the margins
		protected override void OnResize(EventArgs e) {
			// drawWidth and drawHeight are recomputed here and when the margins change. Example:
			// Width 384 with left 40 and right 20 gives drawWidth 324.
			drawWidth = Width - leftMargin - rightMargin;
			drawHeight = Height - topMargin - bottomMargin;
			base.OnResize (e);
		}

		//Draw the Graph from scratch every time - Thss takes up the most memory
		protected override void OnPaint(PaintEventArgs e) {

			if(Functions.Count > 0) {
				Graphics g = e.Graphics;
				if (AntiAlias) {
					g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				}

				if (AntiAlias) {
					g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				}

				//Convenient variables
				int x = leftMargin, y = topMargin;
				// xSpan and ySpan are the data ranges that every mapping below divides by.
				// Example: x_min -5 and x_max 5 give xSpan 10, so one data unit spans drawWidth /
				// 10 pixels. Equal min and max give a span of 0.
				double xSpan = Math.Abs(x_max - x_min), ySpan = Math.Abs(y_max - y_min);
				//Used to check if the legend is drawn
				if(penLegendBound != null) {

					switch(legendDock) {

						#region Left
						case (System.Windows.Forms.DockStyle.Left):

							//Draws the two boundong boxes, one for the graph, and one for the legend

							//Draw Shadows First (if there is one)
							if(penDrawShadow != null) g.DrawRectangle(penDrawShadow, leftMargin + legendSize + 1, topMargin + 1, drawWidth - legendSize, drawHeight);//Main Shadow
							
							//Fill Bounding boxes	
							if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin + legendSize, topMargin, drawWidth - legendSize, drawHeight);//Main Box fill

							//Outline Boxes
							if(penDrawBound != null) g.DrawRectangle(penDrawBound, leftMargin + legendSize, topMargin, drawWidth - legendSize, drawHeight);//Main Outline
						
							//Draw shadow, fill, and outline for legend
							if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin / 2 + 1, topMargin + 1, legendSize, drawHeight);//Legend Shadow
							if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin / 2, topMargin, legendSize, drawHeight);//Legend fill
							if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin / 2, topMargin, legendSize, drawHeight);//Legend Outline

							//Draw X axis labels
							// A step that is not positive draws no labels, as the loop could never
							// end.
							for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
								// This maps a data value to a pixel column in the area right of
								// the legend. Example: leftMargin 40, legendSize 30, drawWidth
								// 330, xSpan 10 and xLabel 5 give 40 + 30 + 150 = 220.
								x = leftMargin + legendSize + (int)(xLabel / xSpan * (drawWidth - legendSize));
								g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
								// Gridlines are skipped at x_min and x_max because the box outline
								// already draws those edges.
								if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight);

								// The loop also stops once a label falls past the right edge of
								// the plot box.
								if(x > drawWidth + leftMargin + legendSize)break;
							}

							//Draw Y axis labels
							for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
								// y is measured upward from the top margin. Subtracting it from
								// Height below turns it into a screen row, which grows downward.
								y = topMargin + (int)(yLabel / ySpan * drawHeight);
								// When y_min is negative, the whole scale is lifted so that y_min
								// sits on the bottom edge. Example: y_min -5, ySpan 10 and
								// drawHeight 200 add 100 pixels.
								if(y_min < 0) y -= (int)((y_min) / ySpan * drawHeight);
								// In the Left layout the Y values are written at the right side of
								// the control, because the legend occupies the left side.
								g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, Width - rightMargin + 1, Height - y, sfYlabels1);
								if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + legendSize + 1, Height - y, leftMargin + drawWidth, Height - y);

								if(y > drawHeight + topMargin)break;
							}

							//Draw X and Y labels
							//X-LABEL
							g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + legendSize + (drawWidth - legendSize) / 2, Height, sfXlabels2);
							
							//Y-LABEL
							g.TranslateTransform(Width - fntLabels.Height, Height / 2);
							g.RotateTransform(90);
							g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
							g.ResetTransform();

							//Now to draw the functions
							foreach(Function f in Functions) {
								// A series needs both arrays. If YValues is shorter than XValues,
								// the index error is caught below and the line stops at the last
								// point both arrays share.
								if(f.XValues != null && f.YValues != null) {

									//Initialize the function value
									Point draw;
									// When x_min is positive, values are offset by x_min so that
									// x_min lands on the left edge. Otherwise the raw value is
									// scaled and then shifted by the x_min < 0 correction.
									draw = x_min > 0 ? 
										new Point((int)((f.XValues[0] - x_min) / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize + 1, 
										Height - bottomMargin - (int)(f.YValues[0] / ySpan * drawHeight) + 1) : 
										new Point((int)((f.XValues[0]) / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize + 1, 
										Height - bottomMargin - (int)(f.YValues[0] / ySpan * drawHeight) + 1);
									// This moves the origin right by the width of the negative
									// part. Example: x_min -5, xSpan 10 and a plot box 300 wide shift by
									// 150.
									if(x_min < 0) draw.X -= (int)(x_min / xSpan * (drawWidth - legendSize));
									if(y_min < 0) draw.Y += (int)(y_min / ySpan * drawHeight);

									for(int i = 1; i < f.XValues.Length; i++) {
										Point drawAhead;// Draw a line between point i-1 and point i
										// Any exception while building or drawing a segment, such
										// as an index past the end of YValues, ends this series.
										// The other series still draw.
										try{
											drawAhead = x_min > 0 ?
												new Point((int)((f.XValues[i] - x_min) / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize,
												Height - bottomMargin - (int)(f.YValues[i] / ySpan * drawHeight) + 1) :
												new Point((int)((f.XValues[i]) / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize,
												Height - bottomMargin - (int)(f.YValues[i] / ySpan * drawHeight) + 1);
											if(x_min < 0) drawAhead.X -= (int)(x_min / xSpan * (drawWidth - legendSize));
											if(y_min < 0)	drawAhead.Y += (int)(y_min / ySpan * drawHeight);
											
											g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

											// Each segment begins where the previous one ended, so
											// the series draws as one connected polyline.
											draw = drawAhead;//Set for next iteration
										}catch{break;}
									}
								}
							}
							//Draw names of functions
							for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
								Function f = (Function)Functions[i];
								g.TranslateTransform(legendSize / 2 + leftMargin / 2, Height - bottomMargin - 10 - i * (drawHeight / Functions.Count));
								g.RotateTransform(-90);
								// The font size is legendSize / 3 in integer arithmetic. Example:
								// 30 gives 10. A legendSize below 3 gives size 0, which the Font
								// constructor rejects, so no names are drawn then.
								g.DrawString(f.name, new Font("Arial", (legendSize / 3)), new SolidBrush(f.pen.Color), 0, 0, sfYlabels1);
								g.ResetTransform();
							}
							break;
						#endregion
	
						#region Top
						case (System.Windows.Forms.DockStyle.Top):

							//Draws the two boundong boxes, one for the graph, and one for the legend

							//Draw Shadows First (if there is one)
							if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + legendSize + 1, drawWidth, drawHeight - legendSize);//Main Shadow
							
							//Fill Bounding boxes	
							if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin + legendSize, drawWidth, drawHeight - legendSize);//Main Box fill

							//Outline Boxes
							if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin + legendSize, drawWidth, drawHeight - legendSize);//Main Outline
							
							//Draw shadow, fill, and outline for legend
							if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin + 1, topMargin / 2 + 1, drawWidth, legendSize);//Legend Shadow
							if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin, topMargin / 2, drawWidth, legendSize);//Legend fill
							if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin, topMargin / 2, drawWidth, legendSize);//Legend Outline

							//Draw X axis labels
							double maxXlabels = x_max + x_step / 2;
							// xIndex counts labels so that entry n of SubXValues replaces the nth
							// numeric label.
							int xIndex = 0;
							for(double xLabel = x_min; x_step > 0 && xLabel <= maxXlabels; xLabel += x_step, xIndex++){
								if(x_min > 0)
									x = leftMargin + (int)((xLabel - x_min) / xSpan * drawWidth);
								else
									x = leftMargin + (int)((xLabel) / xSpan * drawWidth);

								if(x_min < 0) x -= (int)(x_min / xSpan * drawWidth);

								if(SubXValues != null) {
									// When SubXValues has fewer entries than there are labels, the
									// index error falls through to the numeric label.
									try {g.DrawString(SubXValues[xIndex].ToString(), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);}
									catch {g.DrawString(Math.IEEERemainder(xLabel, 1) == 0 ? string.Format("{0:F0}", xLabel) : string.Format("{0:F" + decimalPlaces.ToString() + "}", xLabel) ,
										fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);}
								}
								else {
									g.DrawString(Math.IEEERemainder(xLabel, 1) == 0 ? string.Format("{0:F0}", xLabel) : string.Format("{0:F" + decimalPlaces.ToString() + "}", xLabel) ,
										fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
								}
								if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + legendSize + 1, x, topMargin + drawHeight);

								if(x > drawWidth + leftMargin)break;
							}

							//Draw Y axis labels
							double maxYLabel =  y_step / 2 + y_max;
							for(double yLabel = y_min; y_step > 0 && yLabel <= maxYLabel; yLabel += y_step){
								y = topMargin + (int)(yLabel / ySpan * (drawHeight - legendSize));
								// This subtraction is applied for any y_min, positive or negative,
								// so y_min always maps to the bottom of the plot box.
								y -= (int)(y_min / ySpan * (drawHeight - legendSize));
								// Integral values are printed plainly, and others with
								// DecimalPlaces digits. Far alignment ends the text at leftMargin,
								// so it sits just outside the box.
								g.DrawString(yLabel == (int) yLabel ? string.Format("{0}", yLabel) : string.Format("{0:F" + decimalPlaces.ToString() + "}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - y, sfYlabels2);
								if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - y, leftMargin + drawWidth, Height - y);
								if(y > drawHeight + legendSize + topMargin)break;
							}

							g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + drawWidth / 2, Height, sfXlabels2);
							// The Y title is rotated -90 degrees so it reads bottom to top, one
							// font height in from the left edge.
							g.TranslateTransform(fntLabels.Height + 2, Height / 2);
							g.RotateTransform(-90);
							g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
							g.ResetTransform();

							//Now to draw the functions
							foreach(Function f in Functions) {
								if(f.XValues != null && f.YValues != null) {
									// A series with a single point has no segment to draw, so it
									// is shown as a small circle in the else branch.
									if(f.XValues.Length > 1) {
										//Initialize the function value
										Point draw;
										draw = x_min > 0 ? 
											new Point((int)((f.XValues[0] - x_min) / xSpan * drawWidth) + leftMargin + 1,
											Height - bottomMargin - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1) : 
											new Point((int)((f.XValues[0]) / xSpan * drawWidth) + leftMargin + 1,
											Height - bottomMargin - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1);
										// This shift is applied whatever the sign of y_min and
										// matches the one used for the Y labels above.
										draw.Y += (int)(y_min / ySpan * (drawHeight - legendSize));//Draw only from X-axis
										
										for(int i = 1; i < f.XValues.Length; i++){
											Point drawAhead;// Draw a line between point i-1 and point i 
											try{
												drawAhead = x_min > 0 ?
													new Point((int)((f.XValues[i] - x_min) / xSpan * drawWidth) + leftMargin,
													Height - bottomMargin - (int)(f.YValues[i] / ySpan * (drawHeight - legendSize)) + 1) :
													new Point((int)((f.XValues[i]) / xSpan * drawWidth) + leftMargin,
													Height - bottomMargin - (int)(f.YValues[i] / ySpan * (drawHeight - legendSize)) + 1);
												drawAhead.Y += (int)(y_min / ySpan * (drawHeight - legendSize));//Draw only from Y-axis

												g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next
												
												draw = drawAhead;//Set for next iteration
											}catch(Exception){break;}
										}
									}
									else {
										//Draws a point with method
										Point drawAt;
										drawAt = x_min > 0 ? 
											new Point((int)((f.XValues[0] - x_min) / xSpan * drawWidth) + leftMargin + 1,
											Height - bottomMargin - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1) :
											new Point((int)((f.XValues[0]) / xSpan * drawWidth) + leftMargin + 1,
											Height - bottomMargin - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1);
										// The same shift as for a line series, so the point sits on the Y scale.
										drawAt.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

										// The fill uses the series color at alpha 100 out of 255,
										// so the gridlines stay visible through the marker.
										g.FillEllipse(new SolidBrush(Color.FromArgb(100, f.pen.Color)), drawAt.X - 3, drawAt.Y - 3, 4, 4);
										g.DrawEllipse(f.pen, drawAt.X - 3, drawAt.Y - 3, 4, 4);
									}
									
								}
							}

							//Draw legend names
							try{
								for(int i = 0; i < Functions.Count; i++) {
									Function f = (Function)Functions[i];
									// The font size here is legendSize / 2.5 in float arithmetic.
									// Example: 25 gives 10.
									g.DrawString(f.name, new Font("Arial", (legendSize / 2.5f)), 
										new SolidBrush(f.pen.Color), 
										leftMargin + 10 + i * (drawWidth / Functions.Count), topMargin / 2 + legendSize / 2, 
										sfYlabels1);
								}
							}catch(Exception){}

							break;
						#endregion

						#region Right
						case (System.Windows.Forms.DockStyle.Right):

							//Draws the two boundong boxes, one for the graph, and one for the legend

							//Draw Shadows First (if there is one)
							if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + 1, drawWidth - legendSize, drawHeight);//Main Shadow
							
							//Fill Bounding boxes	
							if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin, drawWidth - legendSize, drawHeight);//Main Box fill

							//Outline Boxes
							if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin, drawWidth - legendSize, drawHeight);//Main Outline
							
							//Draw shadow, fill, and outline for legend
							if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, Width - rightMargin / 2 - legendSize + 1, topMargin + 1, legendSize, drawHeight);//Legend Shadow
							if(penLegendBound != null)		g.FillRectangle(bruLegendFill, Width - rightMargin / 2 - legendSize, topMargin, legendSize, drawHeight);//Legend fill
							if(penLegendBound != null)		g.DrawRectangle(penLegendBound, Width - rightMargin / 2 - legendSize, topMargin, legendSize, drawHeight);//Legend Outline

							//Draw X axis labels
							for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
								// In the Right layout, label columns are scaled across drawWidth
								// minus legendSize, the width of the plot box, as the series are,
								// so labels, gridlines and series line up.
								x = leftMargin + (int)(xLabel / xSpan * (drawWidth - legendSize));
								g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
								if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight);

								if(x > drawWidth - legendSize + leftMargin)break;
							}

							//Draw Y axis labels
							for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
								y = topMargin + (int)(yLabel / ySpan * drawHeight);
								if(y_min < 0) y -= (int)(y_min / ySpan * drawHeight);
								g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - y, sfYlabels2);
								if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - y, leftMargin + drawWidth - legendSize, Height - y);
								if(y > drawHeight + topMargin)break;
							}

							//Draw X and Y labels
							//X-LABEL
							g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + (drawWidth - legendSize) / 2, Height, sfXlabels2);
							
							//Y-LABEL
							g.TranslateTransform(fntLabels.Height + 2, Height / 2);
							g.RotateTransform(-90);
							g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
							g.ResetTransform();

							//Now to draw the functions
							foreach(Function f in Functions) {
								if(f.XValues != null && f.YValues != null) {

									//Initialize the function value
									Point draw;
									// Right and Bottom do not offset by x_min, so a series maps x
									// = 0 to the left edge.
									draw = new Point((int)(f.XValues[0] / xSpan * (drawWidth - legendSize)) + leftMargin + 1, 
										Height - bottomMargin - (int)(f.YValues[0] / ySpan * drawHeight) + 1);
									if(y_min < 0)draw.Y += (int)(y_min / ySpan * drawHeight);

									for(int i = 1; i < f.XValues.Length; i++) {
										Point drawAhead;// Draw a line between point i-1 and point i
										try{
											drawAhead = new Point((int)(f.XValues[i] / xSpan * (drawWidth - legendSize)) + leftMargin,
												Height - bottomMargin - (int)(f.YValues[i] / ySpan * drawHeight) + 1);
											if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * drawHeight);
											
											g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

											draw = drawAhead;//Set for next iteration
										}catch(Exception){break;}
									}
								}
							}

							//Draw names of functions
							for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
								Function f = (Function)Functions[i];
								// Right-side legend names are rotated 90 degrees so they read top
								// to bottom, starting 10 pixels below topMargin.
								g.TranslateTransform(Width - legendSize / 2 - rightMargin / 2, topMargin + 10 + i * (drawHeight / Functions.Count));
								g.RotateTransform(90);
								g.DrawString(f.name, new Font("Arial", (legendSize / 3)), new SolidBrush(f.pen.Color), 0, 0, sfYlabels1);
								g.ResetTransform();
							}
							break;
						#endregion

						#region Bottom
						case (System.Windows.Forms.DockStyle.Bottom):

							//Draws the two boundong boxes, one for the graph, and one for the legend

							//Draw Shadows First (if there is one)
							if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + 1, drawWidth, drawHeight - legendSize);//Main Shadow
							
							//Fill Bounding boxes	
							if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin, drawWidth, drawHeight - legendSize);//Main Box fill

							//Outline Boxes
							if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin, drawWidth, drawHeight - legendSize);//Main Outline
							
							//Draw shadow, fill, and outline for legend
							if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin + 1, Height - bottomMargin / 2 - legendSize + 1, drawWidth, legendSize);//Legend Shadow
							if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin, Height - bottomMargin / 2 - legendSize, drawWidth, legendSize);//Legend fill
							if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin, Height - bottomMargin / 2 - legendSize, drawWidth, legendSize);//Legend Outline

							//Draw X axis labels
							for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
								x = leftMargin + (int)(xLabel / xSpan * drawWidth);
								// With the legend at the bottom, the X labels and the X title go
								// above the plot box instead.
								g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, topMargin / 2, sfXlabels1);
								if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight - legendSize);
								if(x > drawWidth + leftMargin)break;
							}

							//Draw Y axis labels
							for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
								y = topMargin + (int)(yLabel / ySpan * (drawHeight - legendSize));
								if(y_min < 0)	y -= (int)(y_min / ySpan * (drawHeight - legendSize));
								// legendSize is subtracted so the Y scale ends at the top of the
								// legend strip rather than at the bottom margin.
								g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - legendSize - y, sfYlabels2);
								if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - legendSize - y, leftMargin + drawWidth, Height - legendSize - y);
								if(y > drawHeight + legendSize + topMargin)break;
							}

							//Draw X and Y labels
							//X-LABEL
							g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + drawWidth / 2, 0, sfXlabels1);
							
							//Y-LABEL
							g.TranslateTransform(fntLabels.Height + 2, Height / 2);
							g.RotateTransform(-90);
							g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
							g.ResetTransform();

							//Now to draw the functions
							foreach(Function f in Functions) {
								if(f.XValues != null && f.YValues != null) {


									//Initialize the function value
									Point draw;
									// Rows are lifted by legendSize so the series sits above the
									// legend strip.
									draw = new Point((int)(f.XValues[0] / xSpan * drawWidth) + leftMargin + 1, 
										Height - bottomMargin - legendSize - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1);
									if(y_min < 0)draw.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

									for(int i = 1; i < f.XValues.Length; i++) {
										Point drawAhead;// Draw a line between point i-1 and point i
										try{
											drawAhead = new Point((int)(f.XValues[i] / xSpan * drawWidth) + leftMargin,
												Height - bottomMargin - legendSize - (int)(f.YValues[i] / ySpan * (drawHeight - legendSize)) + 1);
											if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

											g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

											draw = drawAhead;//Set for next iteration
										}catch(Exception){break;}
									}
								}
							}

							//Draw names of functions
							for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
								Function f = (Function)Functions[i];
								g.DrawString(f.name, new Font("Arial", (legendSize / 3)), 
									new SolidBrush(f.pen.Color), 
									leftMargin + 10 + i * (drawWidth / Functions.Count), Height - legendSize / 2 - bottomMargin / 2, 
									sfYlabels1);
							}
							break;
						#endregion

						default:
							break;
					}
				}

			}
			else {//Error message
				StringFormat sfCenter = new StringFormat();
				sfCenter.LineAlignment = StringAlignment.Center;
				sfCenter.Alignment = StringAlignment.Center;
				e.Graphics.DrawString("No graphs to display", Font, Brushes.Black, ClientRectangle, sfCenter);
			}		

			// base.OnPaint is called after drawing, so any Paint event handlers draw on top of the
			// graph.
			base.OnPaint(e);
		}

		//Use this for to save or print a graph
		public Bitmap GetImage() {
			
			// The bitmap is the same size as the control, and the caller owns and must dispose it.
			// It is filled with BackColor first because a new bitmap starts out transparent.
			Bitmap image = new Bitmap(Width, Height);
			Graphics g = Graphics.FromImage(image);
			g.FillRectangle(new SolidBrush(this.BackColor), ClientRectangle);
			// Text always uses AntiAlias here, whatever the AntiAlias field says, because
			// ClearType hints suit a screen rather than a saved picture.
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			//Convenient variables
			int x = leftMargin, y = topMargin;
			// GetImage repeats the OnPaint layout, but only the Top case of OnPaint uses
			// DecimalPlaces and SubXValues. Here Top labels always use two decimals.
			double xSpan = Math.Abs(x_max - x_min), ySpan = Math.Abs(y_max - y_min);
			//Used to check if the legend is drawn
			if(penLegendBound != null) {

				switch(legendDock) {

					#region Left
					case (System.Windows.Forms.DockStyle.Left):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null) g.DrawRectangle(penDrawShadow, leftMargin + legendSize + 1, topMargin + 1, drawWidth - legendSize, drawHeight);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin + legendSize, topMargin, drawWidth - legendSize, drawHeight);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null) g.DrawRectangle(penDrawBound, leftMargin + legendSize, topMargin, drawWidth - legendSize, drawHeight);//Main Outline
						
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin / 2 + 1, topMargin + 1, legendSize, drawHeight);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin / 2, topMargin, legendSize, drawHeight);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin / 2, topMargin, legendSize, drawHeight);//Legend Outline

						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + legendSize + (int)(xLabel / xSpan * (drawWidth - legendSize));
							g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight);

							if(x > drawWidth + leftMargin + legendSize)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * drawHeight);
							if(y_min < 0) y -= (int)((y_min) / ySpan * drawHeight);
							g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, Width - rightMargin + 1, Height - y, sfYlabels1);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + legendSize + 1, Height - y, leftMargin + drawWidth, Height - y);

							if(y > drawHeight + topMargin)break;
						}

						//Draw X and Y labels
						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + legendSize + (drawWidth - legendSize) / 2, Height, sfXlabels2);
							
						//Y-LABEL
						g.TranslateTransform(Width - fntLabels.Height, Height / 2);
						g.RotateTransform(90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						// Smoothing is turned on only after the axes and labels, so the box and
						// gridlines keep crisp one-pixel edges while the series lines are
						// smoothed.
						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {

								//Initialize the function value
								Point draw;
								// In this Left layout, series start after the legend width and
								// scale across drawWidth minus legendSize, in line with the X
								// labels.
								draw = new Point((int)(f.XValues[0] / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize + 1, 
									Height - bottomMargin - (int)(f.YValues[0] / ySpan * drawHeight) + 1);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * drawHeight);

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize,
											Height - bottomMargin - (int)(f.YValues[i] / ySpan * drawHeight) + 1);
										if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * drawHeight);

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}
						//Draw names of functions
						for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
							Function f = (Function)Functions[i];
							g.TranslateTransform(legendSize / 2 + leftMargin / 2, Height - bottomMargin - 10 - i * (drawHeight / Functions.Count));
							g.RotateTransform(-90);
							g.DrawString(f.name, new Font("Arial", (legendSize / 3)), new SolidBrush(f.pen.Color), 0, 0, sfYlabels1);
							g.ResetTransform();
						}
						break;
					#endregion
	
					#region Top
					case (System.Windows.Forms.DockStyle.Top):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + legendSize + 1, drawWidth, drawHeight - legendSize);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin + legendSize, drawWidth, drawHeight - legendSize);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin + legendSize, drawWidth, drawHeight - legendSize);//Main Outline
							
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin + 1, topMargin / 2 + 1, drawWidth, legendSize);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin, topMargin / 2, drawWidth, legendSize);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin, topMargin / 2, drawWidth, legendSize);//Legend Outline

						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + (int)(xLabel / xSpan * drawWidth);

							if(x_min < 0)x -= (int)(x_min / xSpan * drawWidth);
							// Labels in this Top case always show two decimals. Example: 3 prints
							// "3.00".
							g.DrawString(string.Format("{0:F2}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + legendSize + 1, x, topMargin + drawHeight);

							if(x > drawWidth + leftMargin)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * (drawHeight - legendSize));
							if(y_min < 0) y -= (int)((y_min) / ySpan * (drawHeight - legendSize));
							g.DrawString(yLabel == (int)yLabel ? string.Format("{0}", yLabel) : string.Format("{0:F2}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - y, sfYlabels2);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - y, leftMargin + drawWidth, Height - y);
							if(y > drawHeight + legendSize + topMargin)break;
						}

						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + drawWidth / 2, Height, sfXlabels2);
							
						//Y-LABEL
						g.TranslateTransform(fntLabels.Height + 2, Height / 2);
						g.RotateTransform(-90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {

								//Initialize the function value
								Point draw;
								draw = new Point((int)(f.XValues[0] / xSpan * drawWidth) + leftMargin + 1,
									Height - bottomMargin - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1);
								if(x_min < 0)	draw.X -= (int)(x_min / xSpan * drawWidth);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * drawWidth) + leftMargin,
											Height - bottomMargin - (int)(f.YValues[i] / ySpan * (drawHeight - legendSize)) + 1);
										if(x_min < 0)drawAhead.X -= (int)(x_min / xSpan * drawWidth);
										if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}

						//Draw legend names
						try{
							for(int i = 0; i < Functions.Count; i++) {
								Function f = (Function)Functions[i];
								g.DrawString(f.name, new Font("Arial", (legendSize / 2.5f)), 
									new SolidBrush(f.pen.Color), 
									leftMargin + 10 + i * (drawWidth / Functions.Count), topMargin / 2 + legendSize / 2, 
									sfYlabels1);
							}
						}catch(Exception){}

						break;
					#endregion

					#region Right
					case (System.Windows.Forms.DockStyle.Right):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + 1, drawWidth - legendSize, drawHeight);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin, drawWidth - legendSize, drawHeight);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin, drawWidth - legendSize, drawHeight);//Main Outline
							
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, Width - rightMargin / 2 - legendSize + 1, topMargin + 1, legendSize, drawHeight);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, Width - rightMargin / 2 - legendSize, topMargin, legendSize, drawHeight);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, Width - rightMargin / 2 - legendSize, topMargin, legendSize, drawHeight);//Legend Outline

						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + (int)(xLabel / xSpan * (drawWidth - legendSize));
							g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight);

							if(x > drawWidth - legendSize + leftMargin)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * drawHeight);
							if(y_min < 0) y -= (int)(y_min / ySpan * drawHeight);
							g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - y, sfYlabels2);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - y, leftMargin + drawWidth - legendSize, Height - y);
							if(y > drawHeight + topMargin)break;
						}

						//Draw X and Y labels
						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + (drawWidth - legendSize) / 2, Height, sfXlabels2);
							
						//Y-LABEL
						g.TranslateTransform(fntLabels.Height + 2, Height / 2);
						g.RotateTransform(-90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {

								//Initialize the function value
								Point draw;
								draw = new Point((int)(f.XValues[0] / xSpan * (drawWidth - legendSize)) + leftMargin + 1, 
									Height - bottomMargin - (int)(f.YValues[0] / ySpan * drawHeight) + 1);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * drawHeight);

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * (drawWidth - legendSize)) + leftMargin,
											Height - bottomMargin - (int)(f.YValues[i] / ySpan * drawHeight) + 1);
										if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * drawHeight);

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}

						//Draw names of functions
						for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
							Function f = (Function)Functions[i];
							g.TranslateTransform(Width - legendSize / 2 - rightMargin / 2, topMargin + 10 + i * (drawHeight / Functions.Count));
							g.RotateTransform(90);
							g.DrawString(f.name, new Font("Arial", (legendSize / 3)), new SolidBrush(f.pen.Color), 0, 0, sfYlabels1);
							g.ResetTransform();
						}
						break;
					#endregion

					#region Bottom
					case (System.Windows.Forms.DockStyle.Bottom):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + 1, drawWidth, drawHeight - legendSize);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin, drawWidth, drawHeight - legendSize);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin, drawWidth, drawHeight - legendSize);//Main Outline
							
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin + 1, Height - bottomMargin / 2 - legendSize + 1, drawWidth, legendSize);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin, Height - bottomMargin / 2 - legendSize, drawWidth, legendSize);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin, Height - bottomMargin / 2 - legendSize, drawWidth, legendSize);//Legend Outline

						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + (int)(xLabel / xSpan * drawWidth);
							g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, topMargin / 2, sfXlabels1);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight - legendSize);
							if(x > drawWidth + leftMargin)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * (drawHeight - legendSize));
							if(y_min < 0)	y -= (int)(y_min / ySpan * (drawHeight - legendSize));
							g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - legendSize - y, sfYlabels2);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - legendSize - y, leftMargin + drawWidth, Height - legendSize - y);
							if(y > drawHeight + legendSize + topMargin)break;
						}

						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + drawWidth / 2, 0, sfXlabels1);
							
						//Y-LABEL
						g.TranslateTransform(fntLabels.Height + 2, Height / 2);
						g.RotateTransform(-90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {


								//Initialize the function value
								Point draw;
								draw = new Point((int)(f.XValues[0] / xSpan * drawWidth) + leftMargin + 1, 
									Height - bottomMargin - legendSize - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * drawWidth) + leftMargin,
											Height - bottomMargin - legendSize - (int)(f.YValues[i] / ySpan * (drawHeight - legendSize)) + 1);
										if(y_min < 0)	drawAhead.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}

						//Draw names of functions
						for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
							Function f = (Function)Functions[i];
							g.DrawString(f.name, new Font("Arial", (legendSize / 3)), 
								new SolidBrush(f.pen.Color), 
								leftMargin + 10 + i * (drawWidth / Functions.Count), Height - legendSize / 2 - bottomMargin / 2, 
								sfYlabels1);
						}
						break;
					#endregion

					default:
						break;
				}
			}
			// The Graphics is disposed before returning so the bitmap is no longer locked for
			// drawing.
			g.Dispose();
			g = null;
			return image;
		}

		//Use to draw the image on another graphics object
		public void DrawImage(Graphics g) {
			
			// The BackColor fill covers only ClientRectangle, starting at 0,0 in the target's
			// current coordinates.
			g.FillRectangle(new SolidBrush(this.BackColor), ClientRectangle);
			// The hint and, later, SmoothingMode are left changed on the caller's Graphics after
			// this returns.
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

			//Convenient variables
			int x = leftMargin, y = topMargin;
			double xSpan = Math.Abs(x_max - x_min), ySpan = Math.Abs(y_max - y_min);
			//Used to check if the legend is drawn
			if(penLegendBound != null) {

				switch(legendDock) {

					#region Left
					case (System.Windows.Forms.DockStyle.Left):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null) g.DrawRectangle(penDrawShadow, leftMargin + legendSize + 1, topMargin + 1, drawWidth - legendSize, drawHeight);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin + legendSize, topMargin, drawWidth - legendSize, drawHeight);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null) g.DrawRectangle(penDrawBound, leftMargin + legendSize, topMargin, drawWidth - legendSize, drawHeight);//Main Outline
						
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin / 2 + 1, topMargin + 1, legendSize, drawHeight);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin / 2, topMargin, legendSize, drawHeight);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin / 2, topMargin, legendSize, drawHeight);//Legend Outline

						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + legendSize + (int)(xLabel / xSpan * (drawWidth - legendSize));
							g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight);

							if(x > drawWidth + leftMargin + legendSize)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * drawHeight);
							if(y_min < 0) y -= (int)((y_min) / ySpan * drawHeight);
							g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, Width - rightMargin + 1, Height - y, sfYlabels1);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + legendSize + 1, Height - y, leftMargin + drawWidth, Height - y);

							if(y > drawHeight + topMargin)break;
						}

						//Draw X and Y labels
						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + legendSize + (drawWidth - legendSize) / 2, Height, sfXlabels2);
							
						//Y-LABEL
						g.TranslateTransform(Width - fntLabels.Height, Height / 2);
						g.RotateTransform(90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {

								//Initialize the function value
								Point draw;
								draw = new Point((int)(f.XValues[0] / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize + 1, 
									Height - bottomMargin - (int)(f.YValues[0] / ySpan * drawHeight) + 1);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * drawHeight);

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * (drawWidth - legendSize)) + leftMargin + legendSize,
											Height - bottomMargin - (int)(f.YValues[i] / ySpan * drawHeight) + 1);
										if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * drawHeight);

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}
						//Draw names of functions
						for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
							Function f = (Function)Functions[i];
							g.TranslateTransform(legendSize / 2 + leftMargin / 2, Height - bottomMargin - 10 - i * (drawHeight / Functions.Count));
							g.RotateTransform(-90);
							g.DrawString(f.name, new Font("Arial", (legendSize / 3)), new SolidBrush(f.pen.Color), 0, 0, sfYlabels1);
							g.ResetTransform();
						}
						break;
					#endregion
	
					#region Top
					case (System.Windows.Forms.DockStyle.Top):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + legendSize + 1, drawWidth, drawHeight - legendSize);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin + legendSize, drawWidth, drawHeight - legendSize);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin + legendSize, drawWidth, drawHeight - legendSize);//Main Outline
							
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin + 1, topMargin / 2 + 1, drawWidth, legendSize);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin, topMargin / 2, drawWidth, legendSize);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin, topMargin / 2, drawWidth, legendSize);//Legend Outline


						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + (int)(xLabel / xSpan * drawWidth);
							
							if(x_min < 0)x -= (int)(x_min / xSpan * drawWidth);
							// Two decimals are always used here, as in GetImage.
							g.DrawString(string.Format("{0:F2}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + legendSize + 1, x, topMargin + drawHeight);

							if(x > drawWidth + leftMargin)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * (drawHeight - legendSize));
							if(y_min < 0) y -= (int)((y_min) / ySpan * (drawHeight - legendSize));
							g.DrawString(yLabel == (int)yLabel ? string.Format("{0}", yLabel) : string.Format("{0:F2}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - y, sfYlabels2);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - y, leftMargin + drawWidth, Height - y);
							if(y > drawHeight + legendSize + topMargin)break;
						}

						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + drawWidth / 2, Height, sfXlabels2);
							
						//Y-LABEL
						g.TranslateTransform(fntLabels.Height + 2, Height / 2);
						g.RotateTransform(-90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {

								//Initialize the function value
								Point draw;
								draw = new Point((int)(f.XValues[0] / xSpan * drawWidth) + leftMargin + 1,
									Height - bottomMargin - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1);
								if(x_min < 0)	draw.X -= (int)(x_min / xSpan * drawWidth);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * drawWidth) + leftMargin,
											Height - bottomMargin - (int)(f.YValues[i] / ySpan * (drawHeight - legendSize)) + 1);
										if(x_min < 0)drawAhead.X -= (int)(x_min / xSpan * drawWidth);
										if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}

						//Draw legend names
						try{
							for(int i = 0; i < Functions.Count; i++) {
								Function f = (Function)Functions[i];
								g.DrawString(f.name, new Font("Arial", (legendSize / 2.5f)), 
									new SolidBrush(f.pen.Color), 
									leftMargin + 10 + i * (drawWidth / Functions.Count), topMargin / 2 + legendSize / 2, 
									sfYlabels1);
							}
						}catch(Exception){}

						break;
					#endregion

					#region Right
					case (System.Windows.Forms.DockStyle.Right):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + 1, drawWidth - legendSize, drawHeight);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin, drawWidth - legendSize, drawHeight);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin, drawWidth - legendSize, drawHeight);//Main Outline
							
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, Width - rightMargin / 2 - legendSize + 1, topMargin + 1, legendSize, drawHeight);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, Width - rightMargin / 2 - legendSize, topMargin, legendSize, drawHeight);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, Width - rightMargin / 2 - legendSize, topMargin, legendSize, drawHeight);//Legend Outline

						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + (int)(xLabel / xSpan * (drawWidth - legendSize));
							g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, Height - bottomMargin / 2 + 3, sfXlabels2);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight);

							if(x > drawWidth - legendSize + leftMargin)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * drawHeight);
							if(y_min < 0) y -= (int)(y_min / ySpan * drawHeight);
							g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - y, sfYlabels2);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - y, leftMargin + drawWidth - legendSize, Height - y);
							if(y > drawHeight + topMargin)break;
						}

						//Draw X and Y labels
						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + (drawWidth - legendSize) / 2, Height, sfXlabels2);
							
						//Y-LABEL
						g.TranslateTransform(fntLabels.Height + 2, Height / 2);
						g.RotateTransform(-90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {

								//Initialize the function value
								Point draw;
								draw = new Point((int)(f.XValues[0] / xSpan * (drawWidth - legendSize)) + leftMargin + 1, 
									Height - bottomMargin - (int)(f.YValues[0] / ySpan * drawHeight) + 1);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * drawHeight);

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * (drawWidth - legendSize)) + leftMargin,
											Height - bottomMargin - (int)(f.YValues[i] / ySpan * drawHeight) + 1);
										if(y_min < 0)drawAhead.Y += (int)(y_min / ySpan * drawHeight);

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}

						//Draw names of functions
						for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
							Function f = (Function)Functions[i];
							g.TranslateTransform(Width - legendSize / 2 - rightMargin / 2, topMargin + 10 + i * (drawHeight / Functions.Count));
							g.RotateTransform(90);
							g.DrawString(f.name, new Font("Arial", (legendSize / 3)), new SolidBrush(f.pen.Color), 0, 0, sfYlabels1);
							g.ResetTransform();
						}
						break;
					#endregion

					#region Bottom
					case (System.Windows.Forms.DockStyle.Bottom):

						//Draws the two boundong boxes, one for the graph, and one for the legend

						//Draw Shadows First (if there is one)
						if(penDrawShadow != null)	g.DrawRectangle(penDrawShadow, leftMargin + 1, topMargin + 1, drawWidth, drawHeight - legendSize);//Main Shadow
							
						//Fill Bounding boxes	
						if(bruDrawFill != null)		g.FillRectangle(bruDrawFill, leftMargin, topMargin, drawWidth, drawHeight - legendSize);//Main Box fill

						//Outline Boxes
						if(penDrawBound != null)		g.DrawRectangle(penDrawBound, leftMargin, topMargin, drawWidth, drawHeight - legendSize);//Main Outline
							
						//Draw shadow, fill, and outline for legend
						if(penLegendBound != null)		g.DrawRectangle(penLegendShadow, leftMargin + 1, Height - bottomMargin / 2 - legendSize + 1, drawWidth, legendSize);//Legend Shadow
						if(penLegendBound != null)		g.FillRectangle(bruLegendFill, leftMargin, Height - bottomMargin / 2 - legendSize, drawWidth, legendSize);//Legend fill
						if(penLegendBound != null)		g.DrawRectangle(penLegendBound, leftMargin, Height - bottomMargin / 2 - legendSize, drawWidth, legendSize);//Legend Outline

						//Draw X axis labels
						for(double xLabel = x_min; x_step > 0 && xLabel <= x_max; xLabel += x_step){
							x = leftMargin + (int)(xLabel / xSpan * drawWidth);
							g.DrawString(string.Format("{0}", xLabel), fntLabels, Brushes.Black, x, topMargin / 2, sfXlabels1);
							if(penIntervals != null && xLabel > x_min && xLabel < x_max) g.DrawLine(penIntervals, x, topMargin + 1, x, topMargin + drawHeight - legendSize);
							if(x > drawWidth + leftMargin)break;
						}

						//Draw Y axis labels
						for(double yLabel = y_min; y_step > 0 && yLabel <= y_max; yLabel += y_step){
							y = topMargin + (int)(yLabel / ySpan * (drawHeight - legendSize));
							if(y_min < 0)	y -= (int)(y_min / ySpan * (drawHeight - legendSize));
							g.DrawString(string.Format("{0}", yLabel), fntLabels, Brushes.Black, leftMargin, Height - legendSize - y, sfYlabels2);
							if(penIntervals != null && yLabel > y_min && yLabel < y_max) g.DrawLine(penIntervals, leftMargin + 1, Height - legendSize - y, leftMargin + drawWidth, Height - legendSize - y);
							if(y > drawHeight + legendSize + topMargin)break;
						}

						//X-LABEL
						g.DrawString(xlabelName, fntLabels, Brushes.Black, leftMargin + drawWidth / 2, 0, sfXlabels1);
							
						//Y-LABEL
						g.TranslateTransform(fntLabels.Height + 2, Height / 2);
						g.RotateTransform(-90);
						g.DrawString(ylabelName, fntLabels, Brushes.Black, 0, 0, sfXlabels2);
						g.ResetTransform();

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

						//Now to draw the functions
						foreach(Function f in Functions) {
							if(f.XValues != null && f.YValues != null) {


								//Initialize the function value
								Point draw;
								draw = new Point((int)(f.XValues[0] / xSpan * drawWidth) + leftMargin + 1, 
									Height - bottomMargin - legendSize - (int)(f.YValues[0] / ySpan * (drawHeight - legendSize)) + 1);
								if(y_min < 0)	draw.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

								for(int i = 1; i < f.XValues.Length; i++) {
									Point drawAhead;// Draw a line between point i-1 and point i
									try{
										drawAhead = new Point((int)(f.XValues[i] / xSpan * drawWidth) + leftMargin,
											Height - bottomMargin - legendSize - (int)(f.YValues[i] / ySpan * (drawHeight - legendSize)) + 1);
										if(y_min < 0)	drawAhead.Y += (int)(y_min / ySpan * (drawHeight - legendSize));

										g.DrawLine(f.pen, draw, drawAhead);//Draw line from previous to next

										draw = drawAhead;//Set for next iteration
									}catch(Exception){break;}
								}
							}
						}

						//Draw names of functions
						for(int i = 0; legendSize / 3 > 0 && i < Functions.Count; i++) {
							Function f = (Function)Functions[i];
							g.DrawString(f.name, new Font("Arial", (legendSize / 3)), 
								new SolidBrush(f.pen.Color), 
								leftMargin + 10 + i * (drawWidth / Functions.Count), Height - legendSize / 2 - bottomMargin / 2, 
								sfYlabels1);
						}
						break;
					#endregion

					default:
						break;
				}
			}
		
		}
	}
}
