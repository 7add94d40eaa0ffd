/*
 * A training dialog for the RPROP learner: it lets the user stop training and shows a plot of the
 * error history. Opening the form sets the owner's running flag to true, and the Stop button sets
 * it to false and closes the form. The owner's loop is expected to read that flag. While training
 * runs, setGraph redraws a hosted WPF canvas from the full error list each time it is called,
 * along with max, min and current labels.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rhino;
using System.Windows.Shapes;
using System.Windows.Media;

namespace Octopus.ghEncog
{
    public class StopDialog : Form
    {
        /// <summary>
        /// The learner whose running flag this dialog switches on at load and off on Stop; it is
        /// the only state the two share.
        /// </summary>
        private LearnSupervisedRPROP owner;
        private IContainer components;
        private Button StopButton;
        private TextBox parWindowStatusTextBox;
        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private Label label1;
        private Label lblUpperBnd;
        private Label lblLowerBnd;
        ErrorGraphUC errorGraph1;
        private Label lblCurrent;
        /// <summary>
        /// Cap on the number of plotted points; longer histories are cut down to their newest
        /// entries in setGraph.
        /// </summary>
        private int maxNoOfValues;

        public StopDialog(LearnSupervisedRPROP owner_)
        {
            try
            {
                owner = owner_;
                InitializeComponent();

                // Must run after InitializeComponent, which creates elementHost1 to host the
                // graph.
                errorGraph1 = new ErrorGraphUC();
                elementHost1.Child = errorGraph1;

                maxNoOfValues = 3000;
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine("Error: " + exc.Message);
                RhinoApp.WriteLine("Source: " + exc.Source);
                RhinoApp.WriteLine("InnerExc: " + exc.InnerException);
                RhinoApp.WriteLine("StackTrace: " + exc.StackTrace);
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            try
            {
                StopButton.Text = "Stopping ...";
                this.Invoke((MethodInvoker)delegate
                {
                    owner.running = false;
                });
            }
            catch (Exception) { }
            // Runs even if clearing the flag threw, so the dialog always closes on Stop.
            this.Close();

        }

        private void StopDialog_Load(object sender, EventArgs e)
        {
            try
            {
                this.Invoke((MethodInvoker)delegate
                {
                    // Marks training as running as soon as the form loads, before any Stop click
                    // can clear it.
                    owner.running = true;
                });
            }
            catch (Exception) { }

        }

        public void setGraph(List<double> values)
        {
            // Keeps only the newest maxNoOfValues entries in a new list. For example, with Count
            // 3005, i runs from 3000 to 1 and copies indexes 5 to 3004.
            if (values.Count > maxNoOfValues)
            {
                List<double> newvalues = new List<double>();
                for (int i = maxNoOfValues; i > 0; i--)
                {
                    newvalues.Add(values[values.Count - i]);
                }
                values = newvalues;
            }

            if (errorGraph1 == null)
                return;
            if (errorGraph1.ErrorGraphCanvas == null)
                return;

            // Each call redraws everything from scratch, so old lines never pile up.
            errorGraph1.ErrorGraphCanvas.Children.Clear();

            int strokeThickness = 2;
            // x and y are the drawable width and height inside a margin of strokeThickness on
            // every side. For example, a canvas 304 wide gives x = 300.
            double x = errorGraph1.ErrorGraphCanvas.Width - 2 * strokeThickness;
            double y = errorGraph1.ErrorGraphCanvas.Height - 2 * strokeThickness;

            // A frame around the plot area, closed by repeating the first corner.
            PointCollection pl = new PointCollection();
            pl.Add(new System.Windows.Point(strokeThickness, strokeThickness));
            pl.Add(new System.Windows.Point(strokeThickness, y + strokeThickness));
            pl.Add(new System.Windows.Point(x + strokeThickness, y + strokeThickness));
            pl.Add(new System.Windows.Point(x + strokeThickness, strokeThickness));
            pl.Add(new System.Windows.Point(strokeThickness, strokeThickness));

            Polyline polyline = new Polyline();
            polyline.Points = pl;
            polyline.Stroke = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
            polyline.Opacity = 0.4;
            polyline.StrokeThickness = 1;

            errorGraph1.ErrorGraphCanvas.Children.Add(polyline);

            // Five vertical grid lines at x/5·i for i = 0 to 4. There is no line at i = 5, because
            // the frame's right edge covers that spot.
            int no = 5;
            for (int i = 0; i < no; i++)
            {
                PointCollection pl2 = new PointCollection();
                pl2.Add(new System.Windows.Point(x / no * i + strokeThickness, strokeThickness));
                pl2.Add(new System.Windows.Point(x / no * i + strokeThickness, y - strokeThickness));

                Polyline polyline2 = new Polyline();
                polyline2.Points = pl2;
                polyline2.Stroke = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                polyline2.Opacity = 0.4;
                polyline2.StrokeThickness = 0.5;

                errorGraph1.ErrorGraphCanvas.Children.Add(polyline2);
            }

            for (int i = 0; i < no; i++)
            {
                PointCollection pl2 = new PointCollection();
                pl2.Add(new System.Windows.Point(strokeThickness, y / no * i + strokeThickness));
                pl2.Add(new System.Windows.Point(x - strokeThickness, y / no * i + strokeThickness));

                Polyline polyline2 = new Polyline();
                polyline2.Points = pl2;
                polyline2.Stroke = new SolidColorBrush(System.Windows.Media.Colors.LightGray);
                polyline2.Opacity = 0.4;
                polyline2.StrokeThickness = 0.5;

                errorGraph1.ErrorGraphCanvas.Children.Add(polyline2);
            }

            // An empty list leaves only the grid, and the labels keep their old text.
            if (values.Count == 0)
                return;
            // A single value is duplicated, in the list passed in when it wasn't trimmed, so the
            // line has two points and the step below avoids dividing by zero.
            if (values.Count == 1)
                values.Add(values[0]);

            List<double> yvalues = new List<double>();
            List<double> xvalues = new List<double>();

            double maxV = values.Max();
            double minV = values.Min();

            // Scales each value so the maximum lands at the top and the minimum at the bottom,
            // since WPF y grows downward. For example, values [2,1,0] with y = 200 give 2, 102 and
            // 202. A nearly flat series is drawn at mid-height instead of dividing by about zero.
            if (maxV - minV > 10E-13)
            {
                foreach (double val in values)
                {
                    yvalues.Add((maxV - val) / (maxV - minV) * y + strokeThickness);
                }
            }
            else
            {
                foreach (double val in values)
                {
                    yvalues.Add(y / 2 + strokeThickness);
                }
            }

            int iters = values.Count;
            // Spreads the points evenly from the left to the right edge. For example, with 3
            // points and x = 300 they fall at 2, 152 and 302.
            double step = (1.0 / (iters - 1));
            for (int j = 0; j < iters; j++)
            {
                xvalues.Add(step * x * j + strokeThickness);
            }

            PointCollection pl3 = new PointCollection();
            for (int i = 0; i < values.Count; i++)
            {
                pl3.Add(new System.Windows.Point(xvalues[i], yvalues[i]));
            }

            Polyline polyline3 = new Polyline();
            polyline3.Points = pl3;
            polyline3.Stroke = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
            polyline3.Opacity = 1;
            polyline3.StrokeThickness = 1.5;

            errorGraph1.ErrorGraphCanvas.Children.Add(polyline3);
            // The labels show the raw max and min, plus the last value of the possibly trimmed
            // list.
            lblUpperBnd.Text = "Max: " + maxV.ToString();
            lblLowerBnd.Text = "Min: " + minV.ToString();
            lblCurrent.Text = "Current: " + values[values.Count - 1].ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the button, status box, graph host and labels. With ControlBox off there is no
        /// title-bar close box, so Stop is the dialog's close control.
        /// </summary>
        private void InitializeComponent()
        {
            this.StopButton = new System.Windows.Forms.Button();
            this.parWindowStatusTextBox = new System.Windows.Forms.TextBox();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.label1 = new System.Windows.Forms.Label();
            this.lblUpperBnd = new System.Windows.Forms.Label();
            this.lblLowerBnd = new System.Windows.Forms.Label();
            this.lblCurrent = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // StopButton
            // 
            this.StopButton.BackColor = System.Drawing.Color.White;
            this.StopButton.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.StopButton.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.StopButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.StopButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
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
            this.parWindowStatusTextBox.Enabled = false;
            this.parWindowStatusTextBox.Location = new System.Drawing.Point(15, 53);
            this.parWindowStatusTextBox.Multiline = true;
            this.parWindowStatusTextBox.Name = "parWindowStatusTextBox";
            this.parWindowStatusTextBox.Size = new System.Drawing.Size(304, 124);
            this.parWindowStatusTextBox.TabIndex = 3;
            this.parWindowStatusTextBox.Text = "learning ..";
            this.parWindowStatusTextBox.UseWaitCursor = true;
            // 
            // elementHost1
            // 
            this.elementHost1.Location = new System.Drawing.Point(15, 217);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(304, 225);
            this.elementHost1.TabIndex = 4;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.UseWaitCursor = true;
            this.elementHost1.Child = null;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.label1.Location = new System.Drawing.Point(12, 196);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(114, 13);
            this.label1.TabIndex = 5;
            this.label1.Text = "Error in Training Steps:";
            this.label1.UseWaitCursor = true;
            // 
            // lblUpperBnd
            // 
            this.lblUpperBnd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUpperBnd.AutoSize = true;
            this.lblUpperBnd.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblUpperBnd.Location = new System.Drawing.Point(162, 196);
            this.lblUpperBnd.Name = "lblUpperBnd";
            this.lblUpperBnd.Size = new System.Drawing.Size(13, 13);
            this.lblUpperBnd.TabIndex = 6;
            this.lblUpperBnd.Text = "1";
            this.lblUpperBnd.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblUpperBnd.UseWaitCursor = true;
            // 
            // lblLowerBnd
            // 
            this.lblLowerBnd.AutoSize = true;
            this.lblLowerBnd.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblLowerBnd.Location = new System.Drawing.Point(12, 448);
            this.lblLowerBnd.Name = "lblLowerBnd";
            this.lblLowerBnd.Size = new System.Drawing.Size(13, 13);
            this.lblLowerBnd.TabIndex = 7;
            this.lblLowerBnd.Text = "0";
            this.lblLowerBnd.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblLowerBnd.UseWaitCursor = true;
            // 
            // lblCurrent
            // 
            this.lblCurrent.AutoSize = true;
            this.lblCurrent.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblCurrent.Location = new System.Drawing.Point(162, 448);
            this.lblCurrent.Name = "lblCurrent";
            this.lblCurrent.Size = new System.Drawing.Size(13, 13);
            this.lblCurrent.TabIndex = 8;
            this.lblCurrent.Text = "0";
            this.lblCurrent.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCurrent.UseWaitCursor = true;
            // 
            // StopDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(335, 473);
            this.ControlBox = false;
            this.Controls.Add(this.lblCurrent);
            this.Controls.Add(this.lblLowerBnd);
            this.Controls.Add(this.lblUpperBnd);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.elementHost1);
            this.Controls.Add(this.parWindowStatusTextBox);
            this.Controls.Add(this.StopButton);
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
