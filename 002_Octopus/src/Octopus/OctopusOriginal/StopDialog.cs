using System;
using System.ComponentModel;
using System.Windows.Forms;
using Rhino;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// Stop window of the optimiser, opened by the window's Start on a thread of its own: its Stop button clears
    /// ga.running, so the GA ends after the solution it is evaluating; the text box shows the generation reached.
    /// </summary>
    public class StopDialog : Form
    {
        private GA ga;
        private UserControl2 owner;
        private IContainer components;
        private Button StopButton;
        private TextBox parWindowStatusTextBox;

        public StopDialog(GA ga_, UserControl2 owner_)
        {
            // Exceptions are written to the Rhino command line and not rethrown, as in the other stop dialogs.
            try
            {
                ga = ga_;
                owner = owner_;
                InitializeComponent();
                parWindowStatusTextBox.Text = "Octopus\r\n\r\nGeneration " + ga.noOfGens + " of " + ga.Generations;
            }
            catch (Exception exc)
            {
                RhinoApp.WriteLine("Error: " + exc.Message);
                RhinoApp.WriteLine("StackTrace: " + exc.StackTrace);
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            try
            {
                StopButton.Text = "Stopping ...";
                ga.running = false;
            }
            catch (Exception) { }
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.StopButton = new System.Windows.Forms.Button();
            this.parWindowStatusTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // StopButton
            // 
            this.StopButton.BackColor = System.Drawing.Color.White;
            this.StopButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.StopButton.Location = new System.Drawing.Point(15, 12);
            this.StopButton.Name = "StopButton";
            this.StopButton.Size = new System.Drawing.Size(304, 35);
            this.StopButton.TabIndex = 2;
            this.StopButton.Text = "Stop";
            this.StopButton.UseVisualStyleBackColor = false;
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
            // 
            // StopDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 192);
            this.Controls.Add(this.parWindowStatusTextBox);
            this.Controls.Add(this.StopButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "StopDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Octopus StopDialog";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
