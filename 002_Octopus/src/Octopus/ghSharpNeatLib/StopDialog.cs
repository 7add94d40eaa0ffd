/*
 * Shows a top-most WinForms window that lets the user stop a running evolutionary training loop
 * and plots its progress as line charts on a WPF canvas hosted inside the form. Loading the form
 * sets the owner's running flag to true and the Stop button sets it to false before closing, so
 * the owner's loop can poll that flag. Callers start a chart with setGraph, which clears the
 * canvas, draws frame and grid and plots the first series, then layer more series with addGraph;
 * the shared noOfGraphsAdded counter picks each series' colour. Each series is trimmed to its
 * latest 250 values and scaled to its own min and max, and its min, max and last values are
 * written in matching colours into six rich text boxes beside the chart. The two-list overloads
 * draw a filled band between an upper and a lower series instead of a single line.
 */
using System;
using System.Windows.Forms;
using Grasshopper.Kernel;
using System.Collections.Generic;
using Rhino;
using System.Windows.Controls;
using System.Drawing;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Linq;


namespace Octopus.ghSharpNeatLib
{
	/// <summary>
	/// The chart methods touch WinForms and WPF controls directly, so they must be called on the
	/// thread that created this form.
	/// </summary>
	public class StopDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Breeder whose public running flag is set to true on Load and to false by the Stop
		/// button.
		/// </summary>
		private Octopus_ANN_Breeder owner; 
		/// <summary>
		/// WPF user control placed inside elementHost1; its FitnessGraphCanvas receives every
		/// frame, grid and series shape.
		/// </summary>
		private FitnessGraphUC fitnessGraph1;
		/// <summary>
		/// Index of the colour for the next series; setGraph resets it and leaves it at 1, and each
		/// addGraph call advances it by one.
		/// </summary>
		private int noOfGraphsAdded;
		/// <summary>
		/// Ten WPF colours filled in by the constructor, Black first; setGraph uses entry 0 and
		/// addGraph picks entry noOfGraphsAdded % 9.
		/// </summary>
		private List<System.Windows.Media.Color> graphColorLst;
		/// <summary>
		/// Cap on plotted points per series; longer lists are cut to their last entries, so the
		/// chart shows a sliding window of the newest 250 values.
		/// </summary>
		private int maxNoOfValues;
		/// <summary>
		/// Significant digits for the "G" number format of the side labels, giving the format
		/// string "G8".
		/// </summary>
		private int digitDisplay;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button StopButton;
		private System.Windows.Forms.TextBox parWindowStatusTextBox;
		/// <summary>
		/// WinForms host that lets the WPF chart control sit inside this form to the right of the
		/// status box.
		/// </summary>
		private System.Windows.Forms.Integration.ElementHost elementHost1;
		/// <summary>
		/// Label boxes: rtxt3, rtxt2, rtxt1 and rtxt0 stack from top to bottom at x 325 beside the
		/// chart, and rtxt5 sits above rtxt4 at x 910 on the chart's right.
		/// </summary>
		private System.Windows.Forms.RichTextBox rtxt3;
		private System.Windows.Forms.RichTextBox rtxt0;
		private System.Windows.Forms.RichTextBox rtxt1;
		private System.Windows.Forms.RichTextBox rtxt2;
		private System.Windows.Forms.RichTextBox rtxt5;
		private System.Windows.Forms.RichTextBox rtxt4;
		

		/// <summary>
		/// Any exception while building the controls is written to the Rhino command line with
		/// message, source, inner exception and stack trace, so construction does not throw to the
		/// caller but the form can be left partly set up.
		/// </summary>
		public StopDialog(Octopus_ANN_Breeder owner_)
		{
			try
			{
				owner = owner_; 
				InitializeComponent();

                // Must follow InitializeComponent, because elementHost1 only exists once the
                // designer code has run.
                fitnessGraph1 = new FitnessGraphUC();
                elementHost1.Child = fitnessGraph1;
				maxNoOfValues = 250;

				// adding galapagos colors
				this.graphColorLst = new List<System.Windows.Media.Color>()
                {
					System.Windows.Media.Colors.Black,
					System.Windows.Media.Colors.DarkBlue,
					System.Windows.Media.Colors.DarkGreen,
					System.Windows.Media.Colors.DarkMagenta,
					System.Windows.Media.Colors.DarkOrange,
					System.Windows.Media.Colors.DarkRed,
					System.Windows.Media.Colors.DarkTurquoise,
					System.Windows.Media.Colors.DarkViolet,
					System.Windows.Media.Colors.DarkCyan,
					System.Windows.Media.Colors.DarkKhaki
				};

				this.digitDisplay = 8;


			}
			catch (Exception ex)
			{
				RhinoApp.WriteLine("Error: " + ex.Message);
				RhinoApp.WriteLine("Source: " + ex.Source);
				RhinoApp.WriteLine("InnerExc: " + ex.InnerException);
				RhinoApp.WriteLine("StackTrace: " + ex.StackTrace);

			}
		}

		/// <summary>
		/// Invoke from the button's own UI thread runs the delegate synchronously, so the owner's
		/// flag is already false when Close runs; any exception from the update is swallowed and
		/// the form closes regardless.
		/// </summary>
		private void StopButton_Click(object sender, EventArgs e)
		{
			try
			{
				StopButton.Text = "Stopping ...";
				this.Invoke((MethodInvoker)delegate {
					this.owner.running = false;
				});
			}
			catch (Exception)
			{
			}
			this.Close();
		}

		/// <summary>
		/// Runs when the form first loads, so the owner's flag reads true from the moment the
		/// dialog appears; exceptions are ignored.
		/// </summary>
		private void StopDialog_Load(object sender, EventArgs e)
		{
			try
			{
				this.Invoke((MethodInvoker)delegate {
					this.owner.running = true;
				});
			}
			catch (Exception)
			{
			}
		}

		private void parWindowStatusTextBox_TextChanged(object sender, EventArgs e)
		{

		}

        /// <summary>
        /// Moves the caret to the end with an empty selection so SelectionColor applies only to the
        /// inserted text, then restores the box's ForeColor so later text that bypasses this method
        /// is not tinted.
        /// </summary>
        private void AppendText(System.Windows.Forms.RichTextBox box, string text, System.Drawing.Color color, bool rightAlign)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;

            box.SelectionColor = color;
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
            // SelectionAlignment applies to the paragraph holding the caret, which after the
            // append is the line just written; false leaves that paragraph's alignment unchanged.
            if (rightAlign == true)
            {
                box.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Right; ;
            }
        }

        /// <summary>
        /// Starts a fresh chart: trims the series, clears the canvas, draws frame and grid, and
        /// plots values as one line in the first colour. The side labels are cleared and refilled
        /// only when values is not empty.
        /// </summary>
        public void setGraph(List<double> values)
		{
			// Keeps the last maxNoOfValues entries in order: with 300 values and a cap of 250, i
			// runs 250 down to 1 and picks indices 50 to 299. The trimmed copy replaces only the
			// local reference, so the caller's list is not shortened.
			if (values.Count > this.maxNoOfValues)
            {
				List<double> valuesEnd = new List<double>();
				for (int i = maxNoOfValues; i > 0; i-- )
                {
					valuesEnd.Add(values[values.Count - i]);
                }
				values = valuesEnd;
            }

			// Trimming happens before this guard, but nothing is drawn or reset when the hosted
			// control or its canvas is missing.
			if (this.fitnessGraph1 == null) return; 
			if (this.fitnessGraph1.FitnessGraphCanvas == null) return;
			this.fitnessGraph1.FitnessGraphCanvas.Children.Clear();
			noOfGraphsAdded = 0;
			// For a canvas 204 wide and 104 high the frame is 200 by 100, starting at (2, 2).
			int frameMargin = 2;
			double frameWidth = this.fitnessGraph1.FitnessGraphCanvas.Width - 2 * frameMargin;
			double frameHeight = this.fitnessGraph1.FitnessGraphCanvas.Height - 2 * frameMargin;

			// Five points trace the rectangle and return to the start, so the open Polyline reads
			// as a closed border.
			PointCollection myPointCollection = new PointCollection();
			myPointCollection.Add(new System.Windows.Point(frameMargin, frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameMargin, frameHeight + frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameWidth + frameMargin, frameHeight + frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameWidth + frameMargin, frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameMargin, frameMargin));

			Polyline framePolyline = new Polyline();
			framePolyline.Points = myPointCollection;
			framePolyline.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGray);
			framePolyline.Opacity = 0.4;
			framePolyline.StrokeThickness = 1;
			this.fitnessGraph1.FitnessGraphCanvas.Children.Add(framePolyline);

			// This count drives both loops: the first draws five vertical lines at x = 2 +
			// k*frameWidth/5 for k = 0..4, the second five horizontal ones; k = 0 lies on the
			// frame edge.
			int horGridLines = 5;
			for (int loop = 0; loop < horGridLines; loop++)
			{
				PointCollection myPointCollection2 = new PointCollection();
				myPointCollection2.Add(new System.Windows.Point((frameWidth / horGridLines) * loop + frameMargin, frameMargin));
				myPointCollection2.Add(new System.Windows.Point((frameWidth / horGridLines) * loop + frameMargin, frameHeight - frameMargin));

				Polyline framePolyline2 = new Polyline();
				framePolyline2.Points = myPointCollection2;
				framePolyline2.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
				framePolyline2.Opacity = 0.4;
				framePolyline2.StrokeThickness = 0.5;
				this.fitnessGraph1.FitnessGraphCanvas.Children.Add(framePolyline2);
			}

			for (int loop = 0; loop < horGridLines; loop++)
			{
				PointCollection myPointCollection2 = new PointCollection();
				myPointCollection2.Add(new System.Windows.Point(frameMargin, (frameHeight / horGridLines) * loop + frameMargin));
				myPointCollection2.Add(new System.Windows.Point(frameWidth - frameMargin, (frameHeight / horGridLines) * loop + frameMargin));


				Polyline framePolyline2 = new Polyline();
				framePolyline2.Points = myPointCollection2;
				framePolyline2.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
				framePolyline2.Opacity = 0.4;
				framePolyline2.StrokeThickness = 0.5;
				this.fitnessGraph1.FitnessGraphCanvas.Children.Add(framePolyline2);
			}

			// An empty series leaves only frame and grid, and the previous label text stays. A
			// single value is duplicated so there are two points and the X factor below does not
			// divide by zero; when the list was not trimmed, the element is added to the caller's
			// list.
			if (values.Count == 0 ) return; 
			if (values.Count == 1) values.Add(values[0]);
			// mapping Y
			List<double> valuesMappedY = new List<double>();
			List<double> valuesMappedX = new List<double>();
			double maxValue = values.Max<double>();
			double minValue = values.Min<double>();
			// Larger values map higher on screen: y = (max - val)/(max - min)*frameHeight + 2, so
			// for max 10, min 0, val 7.5 and frameHeight 100, y = 27. A spread of at most 1e-12 is
			// drawn as a flat line at mid-height instead.
			if (maxValue - minValue > 0.000000000001)
			{
				foreach (double val in values)
				{
					valuesMappedY.Add((maxValue - val) / (maxValue - minValue) * frameHeight + frameMargin);
				}
			}
			else
            {
				foreach (double val in values)
				{
					valuesMappedY.Add(0.5 * frameHeight + frameMargin);
				}
			}

			// mapping X
			int noOfValues = values.Count;
			// Spreads points evenly over the full width: with 5 values factor is 0.25 and, for
			// frameWidth 200, x = 2, 52, 102, 152, 202.
			double factor = 1.0 / (noOfValues - 1);
			for (int loop = 0; loop < noOfValues; loop++)
			{
				valuesMappedX.Add(factor * frameWidth * loop + frameMargin);
			}


			// Draw line chart
			PointCollection myPointCollection3 = new PointCollection();
			for (int loop = 0; loop < values.Count; loop++)
			{
				myPointCollection3.Add(new System.Windows.Point(valuesMappedX[loop], valuesMappedY[loop]));
			}
	
			Polyline linePolyline = new Polyline();
			linePolyline.Points = myPointCollection3;
			// noOfGraphsAdded is 0 here, so the first series uses the first list colour.
			linePolyline.Stroke = new System.Windows.Media.SolidColorBrush(this.graphColorLst[noOfGraphsAdded]);
			linePolyline.Opacity = 0.5;
			linePolyline.StrokeThickness = 1.5;
			this.fitnessGraph1.FitnessGraphCanvas.Children.Add(linePolyline);

			// Converts the WPF colour to a System.Drawing colour for the WinForms label text.
			System.Drawing.Color textColor = System.Drawing.Color.FromArgb(this.graphColorLst[noOfGraphsAdded].A, this.graphColorLst[noOfGraphsAdded].R, this.graphColorLst[noOfGraphsAdded].G, this.graphColorLst[noOfGraphsAdded].B);

			this.rtxt0.Text = "";
			this.rtxt1.Text = "";
			this.rtxt2.Text = "";
			this.rtxt3.Text = "";
			this.rtxt4.Text = "";
			this.rtxt5.Text = "";

			// rtxt0 at the bottom gets the minimum and rtxt3 at the top the maximum, matching
			// where those values sit on the chart; rtxt5 shows the most recent value.
			this.AppendText(this.rtxt0, minValue.ToString("G"+this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt3, maxValue.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt5, values[values.Count-1].ToString("G" + this.digitDisplay.ToString()), textColor, false);



			// The next addGraph call uses colour index 1.
			noOfGraphsAdded = 1; 
		}

		/// <summary>
		/// Overlays another series without clearing the canvas or redrawing the grid, scaled to its
		/// own min and max, so overlaid lines do not share a vertical scale. Each call appends one
		/// coloured line to the min, max and last label boxes, and the canvas is read without a
		/// null check.
		/// </summary>
		public void addGraph(List<double> values)
		{
			// Empty and single-value handling comes before trimming here; the outcome matches
			// setGraph because a one-element list is never trimmed.
			if (values.Count == 0) return;
			if (values.Count == 1) values.Add(values[0]);


			if (values.Count > this.maxNoOfValues)
			{
				List<double> valuesEnd = new List<double>();
				for (int i = maxNoOfValues; i > 0; i--)
				{
					valuesEnd.Add(values[values.Count - i]);
				}
				values = valuesEnd;
			}
			int frameMargin = 2;
			double frameWidth = this.fitnessGraph1.FitnessGraphCanvas.Width - 2 * frameMargin;
			double frameHeight = this.fitnessGraph1.FitnessGraphCanvas.Height - 2 * frameMargin;
	

			// mapping Y
			List<double> valuesMappedY = new List<double>();
			List<double> valuesMappedX = new List<double>();
			double maxValue = values.Max<double>();
			double minValue = values.Min<double>();
			if (maxValue - minValue > 0.000000000001)
			{
				foreach (double val in values)
				{
					valuesMappedY.Add((maxValue - val) / (maxValue - minValue) * frameHeight + frameMargin);
				}
			}
			else
			{
				foreach (double val in values)
				{
					valuesMappedY.Add(0.5 * frameHeight + frameMargin);
				}
			}

			// mapping X
			int noOfValues = values.Count;
			double factor = 1.0 / (noOfValues - 1);
			for (int loop = 0; loop < noOfValues; loop++)
			{
				valuesMappedX.Add(factor * frameWidth * loop + frameMargin);
			}


			// Draw line chart
			PointCollection myPointCollection3 = new PointCollection();
			for (int loop = 0; loop < values.Count; loop++)
			{
				myPointCollection3.Add(new System.Windows.Point(valuesMappedX[loop], valuesMappedY[loop]));
			}

			Polyline linePolyline = new Polyline();
			linePolyline.Points = myPointCollection3;
			// Modulo 9 wraps the colour index: after setGraph the calls use 1 to 8, then 0, 1 and
			// so on, so the ninth overlay reuses the colour of the setGraph line.
			linePolyline.Stroke = new System.Windows.Media.SolidColorBrush(this.graphColorLst[noOfGraphsAdded % 9]);
			linePolyline.Opacity = 0.5;
			linePolyline.StrokeThickness = 1.5;
			this.fitnessGraph1.FitnessGraphCanvas.Children.Add(linePolyline);

			System.Drawing.Color textColor = System.Drawing.Color.FromArgb(this.graphColorLst[noOfGraphsAdded % 9].A, this.graphColorLst[noOfGraphsAdded % 9].R, this.graphColorLst[noOfGraphsAdded % 9].G, this.graphColorLst[noOfGraphsAdded % 9].B);

			// The leading line break puts each series' value on its own line below the previous
			// ones, in that series' colour.
			this.AppendText(this.rtxt0, "\r\n"+minValue.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt3, "\r\n" + maxValue.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt5, "\r\n" + values[values.Count - 1].ToString("G" + this.digitDisplay.ToString()), textColor, false);

			noOfGraphsAdded += 1;

		}

		/// <summary>
		/// Starts a fresh band chart: values is scaled into the top half of the frame, valuesLower
		/// into the bottom half, and both are joined into one filled outline. Each half uses its
		/// own min and max, so the band's thickness on screen is not a difference in data units.
		/// </summary>
		public void setGraph(List<double> values, List<double> valuesLower)
		{
			if (values.Count > this.maxNoOfValues)
			{
				List<double> valuesEnd = new List<double>();
				for (int i = maxNoOfValues; i > 0; i--)
				{
					valuesEnd.Add(values[values.Count - i]);
				}
				values = valuesEnd;
			}

            // Trimmed separately, so the two series may differ in length; each still spans the
            // full width because X is mapped per series.
            if (valuesLower.Count > this.maxNoOfValues)
            {
                List<double> valuesEnd = new List<double>();
                for (int i = maxNoOfValues; i > 0; i--)
                {
                    valuesEnd.Add(valuesLower[valuesLower.Count - i]);
                }
                valuesLower = valuesEnd;
            }


            if (this.fitnessGraph1 == null) return;
            if (this.fitnessGraph1.FitnessGraphCanvas == null) return;
            this.fitnessGraph1.FitnessGraphCanvas.Children.Clear();
			noOfGraphsAdded = 0;


			int frameMargin = 2;
			double frameWidth = this.fitnessGraph1.FitnessGraphCanvas.Width - 2 * frameMargin;
			double frameHeight = this.fitnessGraph1.FitnessGraphCanvas.Height - 2 * frameMargin;

			PointCollection myPointCollection = new PointCollection();
			myPointCollection.Add(new System.Windows.Point(frameMargin, frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameMargin, frameHeight + frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameWidth + frameMargin, frameHeight + frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameWidth + frameMargin, frameMargin));
			myPointCollection.Add(new System.Windows.Point(frameMargin, frameMargin));

			Polyline framePolyline = new Polyline();
			framePolyline.Points = myPointCollection;
			framePolyline.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.DarkGray);
			framePolyline.Opacity = 0.4;
			framePolyline.StrokeThickness = 1;
			this.fitnessGraph1.FitnessGraphCanvas.Children.Add(framePolyline);

			int horGridLines = 5;
			for (int loop = 0; loop < horGridLines; loop++)
			{
				PointCollection myPointCollection2 = new PointCollection();
				myPointCollection2.Add(new System.Windows.Point((frameWidth / horGridLines) * loop + frameMargin, frameMargin));
				myPointCollection2.Add(new System.Windows.Point((frameWidth / horGridLines) * loop + frameMargin, frameHeight - frameMargin));


				Polyline framePolyline2 = new Polyline();
				framePolyline2.Points = myPointCollection2;
				framePolyline2.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
				framePolyline2.Opacity = 0.4;
				framePolyline2.StrokeThickness = 0.5;
				this.fitnessGraph1.FitnessGraphCanvas.Children.Add(framePolyline2);
			}


			// Ten horizontal lines spaced frameHeight/10 apart, so the line at k = 5 marks the
			// border between the two halves.
			for (int loop = 0; loop < horGridLines*2; loop++)
			{
				PointCollection myPointCollection2 = new PointCollection();
				myPointCollection2.Add(new System.Windows.Point(frameMargin, (frameHeight / horGridLines / 2) * loop + frameMargin));
				myPointCollection2.Add(new System.Windows.Point(frameWidth - frameMargin, (frameHeight / horGridLines / 2) * loop + frameMargin));


				Polyline framePolyline2 = new Polyline();
				framePolyline2.Points = myPointCollection2;
				framePolyline2.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);
				framePolyline2.Opacity = 0.4;
				framePolyline2.StrokeThickness = 0.5;
				this.fitnessGraph1.FitnessGraphCanvas.Children.Add(framePolyline2);
			}

			// Either list being empty stops after the grid; if values holds one element and
			// valuesLower is empty, values is duplicated before the return.
			if (values.Count == 0) return;
			if (values.Count == 1) values.Add(values[0]);

			if (valuesLower.Count == 0)  return;
			if (valuesLower.Count == 1) valuesLower.Add(valuesLower[0]);

			// mapping Y 0-1/2
			List<double> valuesMappedY = new List<double>();
			List<double> valuesMappedX = new List<double>();
			double maxValue = values.Max<double>();
			double minValue = values.Min<double>();
			// The upper series maps into y from 2 to frameHeight/2 + 2, and a flat series sits at
			// a quarter of the height. For frameHeight 100, max 10, min 0 and val 5, y = 0.5*50 +
			// 2 = 27.
			if (maxValue - minValue > 0.000000000001)
			{
				foreach (double val in values)
				{
					valuesMappedY.Add((maxValue - val) / (maxValue - minValue) * frameHeight/2 + frameMargin);
				}
			}
			else
			{
				foreach (double val in values)
				{
					valuesMappedY.Add(0.25 * (frameHeight) + frameMargin);
				}
			}

			// mapping X 
			int noOfValues = values.Count;
			double factor = 1.0 / (noOfValues - 1);
			for (int loop = 0; loop < noOfValues; loop++)
			{
				valuesMappedX.Add(factor * frameWidth * loop + frameMargin);
			}

			// mapping Y 1/2 - 1
			List<double> valuesMappedYLower = new List<double>();
			List<double> valuesMappedXLower = new List<double>();
			double maxValueLower = valuesLower.Max<double>();
			double minValueLower = valuesLower.Min<double>();
			// Same scaling shifted down by frameHeight/2, covering y from frameHeight/2 + 2 to
			// frameHeight + 2; a flat series sits at three quarters, and with the numbers above a
			// middle value lands at 77.
			if (maxValueLower - minValueLower > 0.000000000001)
			{
				foreach (double val in valuesLower)
				{
					valuesMappedYLower.Add((maxValueLower - val) / (maxValueLower - minValueLower) * (frameHeight / 2) + frameMargin + frameHeight / 2);
				}
			}
			else
			{
				foreach (double val in valuesLower)
				{
					valuesMappedYLower.Add(0.25 * (frameHeight)+ (frameHeight / 2)  + frameMargin);
				}
			}

			// mapping X 
			int noOfValuesLower = valuesLower.Count;
			double factorLower = 1.0 / (noOfValuesLower - 1);
			for (int loop = 0; loop < noOfValuesLower; loop++)
			{
				valuesMappedXLower.Add(factorLower * frameWidth * loop + frameMargin);
			}

			// Draw line chart
			PointCollection myPointCollection3 = new PointCollection();
			for (int loop = 0; loop < values.Count; loop++)
			{
				myPointCollection3.Add(new System.Windows.Point(valuesMappedX[loop], valuesMappedY[loop]));
			}
			// Upper points run left to right, lower points are added right to left, and the first
			// upper point closes the loop, so the polyline outlines the area between the series
			// and the Fill shades it.
			for (int loop = valuesLower.Count-1; loop >= 0; loop--)
			{
				myPointCollection3.Add(new System.Windows.Point(valuesMappedXLower[loop], valuesMappedYLower[loop]));
			}
			myPointCollection3.Add(new System.Windows.Point(valuesMappedX[0], valuesMappedY[0]));

			Polyline linePolyline = new Polyline();
			linePolyline.Points = myPointCollection3;
			linePolyline.Stroke = new System.Windows.Media.SolidColorBrush(this.graphColorLst[noOfGraphsAdded]);
			linePolyline.Opacity = 0.5;
			linePolyline.StrokeThickness = 1.5;

			// A separate brush at opacity 0.1 fills the band faintly while the outline keeps
			// opacity 0.5.
			var myCol = new System.Windows.Media.SolidColorBrush(this.graphColorLst[noOfGraphsAdded % 9]);
			myCol.Opacity = 0.1;
			linePolyline.Fill = myCol;
			this.fitnessGraph1.FitnessGraphCanvas.Children.Add(linePolyline);


			System.Drawing.Color textColor = System.Drawing.Color.FromArgb(this.graphColorLst[noOfGraphsAdded].A, this.graphColorLst[noOfGraphsAdded].R, this.graphColorLst[noOfGraphsAdded].G, this.graphColorLst[noOfGraphsAdded].B);

			this.rtxt0.Text = "";
			this.rtxt1.Text = "";
			this.rtxt2.Text = "";
			this.rtxt3.Text = "";
			this.rtxt4.Text = "";
			this.rtxt5.Text = "";

			// The first line of each box is a caption and the value follows on a second line; max
			// upper, min upper, max lower and min lower stack from top to bottom beside the chart,
			// with current upper above current lower on the right.
			this.AppendText(this.rtxt0, "Min Lower Bound", textColor, true);
			this.AppendText(this.rtxt1, "Max Lower Bound", textColor, true);
			this.AppendText(this.rtxt2, "Min Upper Bound", textColor, true);
			this.AppendText(this.rtxt3, "Max Upper Bound", textColor, true);
			this.AppendText(this.rtxt4, "Current Lower Bound", textColor, false);
			this.AppendText(this.rtxt5, "Current Upper Bound", textColor, false);

			this.AppendText(this.rtxt0, "\r\n" + minValueLower.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt1, "\r\n" + maxValueLower.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt2, "\r\n" + minValue.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt3, "\r\n" + maxValue.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt4, "\r\n" + valuesLower[valuesLower.Count - 1].ToString("G" + this.digitDisplay.ToString()), textColor, false);
			this.AppendText(this.rtxt5, "\r\n" + values[values.Count - 1].ToString("G" + this.digitDisplay.ToString()), textColor, false);

			// The next band added with addGraph uses colour index 1.
			noOfGraphsAdded = 1;
		}

		/// <summary>
		/// Adds another band over the existing chart with the same half-height mapping, clearing
		/// nothing, and appends one coloured value line to each of the six label boxes; the canvas
		/// is read without a null check.
		/// </summary>
		public void addGraph(List<double> values, List<double> valuesLower)
		{

			if (values.Count == 0) return;
			if (values.Count == 1) values.Add(values[0]);

			if (valuesLower.Count == 0) return;
			if (valuesLower.Count == 1) valuesLower.Add(valuesLower[0]);

			if (values.Count > this.maxNoOfValues)
			{
				List<double> valuesEnd = new List<double>();
				for (int i = maxNoOfValues; i > 0; i--)
				{
					valuesEnd.Add(values[values.Count - i]);
				}
				values = valuesEnd;
			}

			if (valuesLower.Count > this.maxNoOfValues)
			{
				List<double> valuesEnd = new List<double>();
				for (int i = maxNoOfValues; i > 0; i--)
				{
					valuesEnd.Add(valuesLower[valuesLower.Count - i]);
				}
				valuesLower = valuesEnd;
			}


			int frameMargin = 2;
			double frameWidth = this.fitnessGraph1.FitnessGraphCanvas.Width - 2 * frameMargin;
			double frameHeight = this.fitnessGraph1.FitnessGraphCanvas.Height - 2 * frameMargin;


			// mapping Y 0-1/2
			List<double> valuesMappedY = new List<double>();
			List<double> valuesMappedX = new List<double>();
			double maxValue = values.Max<double>();
			double minValue = values.Min<double>();
			if (maxValue - minValue > 0.000000000001)
			{
				foreach (double val in values)
				{
					valuesMappedY.Add((maxValue - val) / (maxValue - minValue) * frameHeight / 2 + frameMargin);
				}
			}
			else
			{
				foreach (double val in values)
				{
					valuesMappedY.Add(0.25 * (frameHeight) + frameMargin);
				}
			}

			// mapping X 
			int noOfValues = values.Count;
			double factor = 1.0 / (noOfValues - 1);
			for (int loop = 0; loop < noOfValues; loop++)
			{
				valuesMappedX.Add(factor * frameWidth * loop + frameMargin);
			}

			// mapping Y 1/2 - 1
			List<double> valuesMappedYLower = new List<double>();
			List<double> valuesMappedXLower = new List<double>();
			double maxValueLower = valuesLower.Max<double>();
			double minValueLower = valuesLower.Min<double>();
			if (maxValueLower - minValueLower > 0.000000000001)
			{
				foreach (double val in valuesLower)
				{
					valuesMappedYLower.Add((maxValueLower - val) / (maxValueLower - minValueLower) * (frameHeight / 2) + frameMargin + frameHeight / 2);
				}
			}
			else
			{
				foreach (double val in valuesLower)
				{
					valuesMappedYLower.Add(0.25 * (frameHeight) + (frameHeight / 2) + frameMargin);
				}
			}

			// mapping X 
			int noOfValuesLower = valuesLower.Count;
			double factorLower = 1.0 / (noOfValuesLower - 1);
			for (int loop = 0; loop < noOfValuesLower; loop++)
			{
				valuesMappedXLower.Add(factorLower * frameWidth * loop + frameMargin);
			}

			// Draw line chart
			PointCollection myPointCollection3 = new PointCollection();
			for (int loop = 0; loop < values.Count; loop++)
			{
				myPointCollection3.Add(new System.Windows.Point(valuesMappedX[loop], valuesMappedY[loop]));
			}
			for (int loop = valuesLower.Count - 1; loop >= 0; loop--)
			{
				myPointCollection3.Add(new System.Windows.Point(valuesMappedXLower[loop], valuesMappedYLower[loop]));
			}
			myPointCollection3.Add(new System.Windows.Point(valuesMappedX[0], valuesMappedY[0]));


			Polyline linePolyline = new Polyline();
			linePolyline.Points = myPointCollection3;
			// Outline and fill both use index noOfGraphsAdded % 9, so overlay colours cycle as in
			// the single-series addGraph.
			linePolyline.Stroke = new System.Windows.Media.SolidColorBrush(this.graphColorLst[noOfGraphsAdded % 9]);
			linePolyline.Opacity = 0.5;
			linePolyline.StrokeThickness = 1.5;

			var myCol = new System.Windows.Media.SolidColorBrush(this.graphColorLst[noOfGraphsAdded % 9]);
			myCol.Opacity = 0.1;
			linePolyline.Fill = myCol;
			this.fitnessGraph1.FitnessGraphCanvas.Children.Add(linePolyline);

			System.Drawing.Color textColor = System.Drawing.Color.FromArgb(this.graphColorLst[noOfGraphsAdded % 9].A, this.graphColorLst[noOfGraphsAdded % 9].R, this.graphColorLst[noOfGraphsAdded % 9].G, this.graphColorLst[noOfGraphsAdded % 9].B);

			this.AppendText(this.rtxt0, "\r\n" + minValueLower.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt1, "\r\n" + maxValueLower.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt2, "\r\n" + minValue.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt3, "\r\n" + maxValue.ToString("G" + this.digitDisplay.ToString()), textColor, true);
			this.AppendText(this.rtxt4, "\r\n" + valuesLower[valuesLower.Count - 1].ToString("G" + this.digitDisplay.ToString()), textColor, false);
			this.AppendText(this.rtxt5, "\r\n" + values[values.Count - 1].ToString("G" + this.digitDisplay.ToString()), textColor, false);


			noOfGraphsAdded += 1;
		}

		/// <summary>
		/// Disposes the designer container when disposing managed resources, then lets the base
		/// Form release the window and its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out the Stop button and a disabled multiline status box on the left, the label
		/// boxes at x 325 and x 910, and the chart host between them. ControlBox false removes the
		/// title-bar buttons, TopMost keeps the window above others, and Load is wired to
		/// StopDialog_Load here.
		/// </summary>
		private void InitializeComponent()
		{
			this.StopButton = new System.Windows.Forms.Button();
			this.parWindowStatusTextBox = new System.Windows.Forms.TextBox();
			this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
			this.rtxt3 = new System.Windows.Forms.RichTextBox();
			this.rtxt0 = new System.Windows.Forms.RichTextBox();
			this.rtxt1 = new System.Windows.Forms.RichTextBox();
			this.rtxt2 = new System.Windows.Forms.RichTextBox();
			this.rtxt5 = new System.Windows.Forms.RichTextBox();
			this.rtxt4 = new System.Windows.Forms.RichTextBox();
			this.SuspendLayout();
			// 
			// StopButton
			// 
			this.StopButton.BackColor = System.Drawing.Color.White;
			this.StopButton.FlatAppearance.BorderColor = System.Drawing.Color.Black;
			this.StopButton.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.StopButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.StopButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(224, 224, 224);
			this.StopButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.StopButton.Location = new System.Drawing.Point(15, 12);
			this.StopButton.Name = "StopButton";
			this.StopButton.Size = new System.Drawing.Size(304, 35);
			this.StopButton.TabIndex = 2;
			this.StopButton.Text = "Stop";
			this.StopButton.UseVisualStyleBackColor = false;
			this.StopButton.UseWaitCursor = true;
			this.StopButton.Click += new System.EventHandler(this.StopButton_Click);
			// 
			// parWindowStatusTextBox
			// 
			this.parWindowStatusTextBox.AcceptsReturn = true;
			this.parWindowStatusTextBox.BackColor = System.Drawing.Color.White;
			this.parWindowStatusTextBox.Enabled = false;
			this.parWindowStatusTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.parWindowStatusTextBox.Location = new System.Drawing.Point(15, 53);
			this.parWindowStatusTextBox.Multiline = true;
			this.parWindowStatusTextBox.Name = "parWindowStatusTextBox";
			this.parWindowStatusTextBox.Size = new System.Drawing.Size(304, 371);
			this.parWindowStatusTextBox.TabIndex = 3;
			this.parWindowStatusTextBox.Text = "Evolutionary Learning: Initializing first population";
			this.parWindowStatusTextBox.UseWaitCursor = true;
			this.parWindowStatusTextBox.TextChanged += new System.EventHandler(this.parWindowStatusTextBox_TextChanged);
			// 
			// elementHost1
			// 
			this.elementHost1.Location = new System.Drawing.Point(425, 53);
			this.elementHost1.Name = "elementHost1";
			this.elementHost1.Size = new System.Drawing.Size(479, 371);
			this.elementHost1.TabIndex = 9;
			this.elementHost1.Text = "elementHost1";
			this.elementHost1.UseWaitCursor = true;
			this.elementHost1.Child = null;
			// 
			// rtxt3
			// 
			this.rtxt3.BackColor = System.Drawing.Color.White;
			this.rtxt3.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtxt3.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtxt3.Location = new System.Drawing.Point(325, 53);
			this.rtxt3.Name = "rtxt3";
			this.rtxt3.Size = new System.Drawing.Size(94, 92);
			this.rtxt3.TabIndex = 23;
			this.rtxt3.Text = "";
			// 
			// rtxt0
			// 
			this.rtxt0.BackColor = System.Drawing.Color.White;
			this.rtxt0.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtxt0.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtxt0.Location = new System.Drawing.Point(325, 332);
			this.rtxt0.Name = "rtxt0";
			this.rtxt0.Size = new System.Drawing.Size(94, 92);
			this.rtxt0.TabIndex = 24;
			this.rtxt0.Text = "";
			// 
			// rtxt1
			// 
			this.rtxt1.BackColor = System.Drawing.Color.White;
			this.rtxt1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtxt1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtxt1.Location = new System.Drawing.Point(325, 239);
			this.rtxt1.Name = "rtxt1";
			this.rtxt1.Size = new System.Drawing.Size(94, 92);
			this.rtxt1.TabIndex = 25;
			this.rtxt1.Text = "";
			// 
			// rtxt2
			// 
			this.rtxt2.BackColor = System.Drawing.Color.White;
			this.rtxt2.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtxt2.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtxt2.Location = new System.Drawing.Point(325, 146);
			this.rtxt2.Name = "rtxt2";
			this.rtxt2.Size = new System.Drawing.Size(94, 92);
			this.rtxt2.TabIndex = 26;
			this.rtxt2.Text = "";
			// 
			// rtxt5
			// 
			this.rtxt5.BackColor = System.Drawing.Color.White;
			this.rtxt5.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtxt5.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtxt5.Location = new System.Drawing.Point(910, 132);
			this.rtxt5.Name = "rtxt5";
			this.rtxt5.Size = new System.Drawing.Size(94, 92);
			this.rtxt5.TabIndex = 27;
			this.rtxt5.Text = "";
			// 
			// rtxt4
			// 
			this.rtxt4.BackColor = System.Drawing.Color.White;
			this.rtxt4.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.rtxt4.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.rtxt4.Location = new System.Drawing.Point(910, 280);
			this.rtxt4.Name = "rtxt4";
			this.rtxt4.Size = new System.Drawing.Size(94, 92);
			this.rtxt4.TabIndex = 28;
			this.rtxt4.Text = "";
			// 
			// StopDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(1010, 442);
			this.ControlBox = false;
			this.Controls.Add(this.rtxt4);
			this.Controls.Add(this.rtxt5);
			this.Controls.Add(this.rtxt2);
			this.Controls.Add(this.rtxt1);
			this.Controls.Add(this.rtxt0);
			this.Controls.Add(this.rtxt3);
			this.Controls.Add(this.parWindowStatusTextBox);
			this.Controls.Add(this.StopButton);
			this.Controls.Add(this.elementHost1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StopDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Octopus StopDialog";
			this.TopMost = true;
			this.UseWaitCursor = true;
			this.Load += new System.EventHandler(this.StopDialog_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
