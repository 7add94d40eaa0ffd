using System;
using System.ComponentModel;
using System.Windows.Forms;
using Rhino;

namespace Octopus.Utilities
{
    /// <summary>
    /// Stop window of a long computation that reports through a State (the SVM grid search): its Stop button clears
    /// state.running, and the text box shows state.text1. Unlike the network dialogs it has no error graph. The
    /// optimiser's stop window is this window with its own stop and status.
    /// </summary>
    public class StopDialog : Form
    {
        private Action stop;
        private IContainer components;
        private Button StopButton;
        private TextBox parWindowStatusTextBox;

        public StopDialog(State state_) : this(() => state_.running = false, () => state_.text1) { }

        /// <summary>A stop window whose Stop button calls stop_, showing status_'s text when there is one.</summary>
        protected StopDialog(Action stop_, Func<string> status_)
        {
            // Exceptions are written to the Rhino command line and not rethrown, as in the other stop dialogs.
            try
            {
                stop = stop_;
                InitializeComponent();
                string status = status_();
                if (!string.IsNullOrEmpty(status))
                    parWindowStatusTextBox.Text = status;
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
                stop();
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
            this.parWindowStatusTextBox.Text = "estimating parameters ..";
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
