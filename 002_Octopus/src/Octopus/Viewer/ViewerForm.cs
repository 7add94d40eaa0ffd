using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Octopus.Viewer
{
	/// <summary>
	/// The modal window of Select Solutions: hosts the WPF ViewerUC, takes its layout from the State (columns, row
	/// height, window height and width, opacity, one camera for all) and writes it back when it closes.
	/// </summary>
	public class ViewerForm : Form
	{
		public ViewerUC viewerUC1;
		private ElementHost elementHost1;
		private State state;

		public ViewerForm(State state_)
		{
			state = state_;
			viewerUC1 = new ViewerUC(state);
			elementHost1 = new ElementHost();
			elementHost1.Dock = DockStyle.Fill;
			elementHost1.Child = viewerUC1;
			this.Controls.Add(elementHost1);
			this.Text = "Select Solutions";
			this.StartPosition = FormStartPosition.CenterScreen;
			// A window that was never sized (0) opens at a default size.
			this.ClientSize = new System.Drawing.Size(state.int4 > 0 ? state.int4 : 900, state.int3 > 0 ? state.int3 : 600);
			this.FormClosing += ViewerForm_FormClosing;
		}

		private void ViewerForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			state.int1 = viewerUC1.ColumnCount;
			state.int2 = viewerUC1.RowHeight;
			state.int3 = this.ClientSize.Height;
			state.int4 = this.ClientSize.Width;
			state.double1 = viewerUC1.OpacitySetting;
			state.bool1 = viewerUC1.OneCamForAll;
		}
	}
}
