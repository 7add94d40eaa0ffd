using System.Drawing;
using System.Windows.Forms;

namespace Octopus.OctopusOriginal
{
    /// <summary>
    /// The optimiser's window, opened by a double-click on the "Octopus" component; it belongs to the component and
    /// its GA. stateInconsistent is true while the linked constraint flags do not allow a valid start.
    /// </summary>
    public class MainInteractionForm : Form
    {
        public OctopusOriginalComponent owner;
        public GA ga;
        public bool stateInconsistent;

        public MainInteractionForm(OctopusOriginalComponent owner_, GA ga_)
        {
            owner = owner_;
            ga = ga_;
            ga.mainInteractionForm = this;
            Text = "Octopus";
            Size = new Size(1000, 700);
        }
    }
}
