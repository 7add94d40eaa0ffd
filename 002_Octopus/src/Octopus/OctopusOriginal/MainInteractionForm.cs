using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// The optimiser's window, opened by a double-click on the "Octopus" component: a form hosting the WPF view
    /// (UserControl2 with its MainViewModel) of the component's GA. A click on a solution in the view shows the
    /// solution menu at that point (showMenu): reinstate the solution, prefer it (objectives or parameters), mark it;
    /// a click elsewhere hides it. stateInconsistent is true while the linked constraint flags do not allow a valid
    /// start.
    /// </summary>
    public class MainInteractionForm : Form
    {
        public OctopusOriginalComponent owner;
        public GA ga;
        public bool stateInconsistent;
        /// <summary>The hosted view (a UserControl2; kept untyped so the form's type loads where WPF is missing).</summary>
        public readonly object view;
        readonly ContextMenuStrip solutionMenu = new ContextMenuStrip();

        public MainInteractionForm(OctopusOriginalComponent owner_, GA ga_)
        {
            owner = owner_;
            ga = ga_;
            ga.mainInteractionForm = this;
            Text = "Octopus";
            Size = new Size(1000, 700);
            var control = new UserControl2(ga);
            control.setMenu(this);
            ga.MainViewModel1 = control.mainViewModel_;
            view = control;
            Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = control });
            FormClosed += (s, e) => { ga.MainViewModel1 = null; owner.interfaceWindow = null; };
            solutionMenu.Items.Add("Reinstate Solution", null, (s, e) => ga.Reinstate(ClickedGenome()));
            solutionMenu.Items.Add("Prefer (Objectives)", null, (s, e) => ga.Prefer(ClickedGenome(), false));
            solutionMenu.Items.Add("Prefer (Parameters)", null, (s, e) => ga.Prefer(ClickedGenome(), true));
            solutionMenu.Items.Add("Mark", null, (s, e) => ga.Mark(ClickedGenome()));
        }

        /// <summary>The solution the menu was opened on.</summary>
        Genome ClickedGenome() => ((UserControl2)view).currentMenuGenome;

        public void showMenu(double x, double y) => solutionMenu.Show(this, new Point((int)x, (int)y));

        public void hideMenu() => solutionMenu.Hide();
    }
}
