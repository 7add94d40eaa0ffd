using System;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.Kernel;
using SharpNeatLib.NeatGenome;
using Rhino.Geometry;
using System.Diagnostics;
using Rhino;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib
{
    /// <summary>
    /// Shows the network in unrerlying graph structure
    /// </summary>
    public class showNeatGenome : GH_Component
    {
        //member variables to store the shown genome and its window
        private NeatGenome genomeToShow;
        /// <summary>
        /// Holds the last window opened, so the next solve can close it before opening a new one.
        /// </summary>
        private GenomeVisualizerForm form;

        public showNeatGenome()
            : base("Show Network (oEL)", "SN (octEvoLearn)",
                    "Opens a window to show the Network",
                    "Octopus", "Evolutionary Learning") { }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_GH_Network(), "Network", "N", "Network to show", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) { }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            try
            {
                // This local hides the field of the same name; the field is updated from it below.
                NeatGenome genomeToShow = null;

                // Input
                GH_Network geneticNetwork = new GH_Network();
                if (!DA.GetData(0, ref geneticNetwork)) { return; }

                genomeToShow = geneticNetwork.Value;

                this.genomeToShow = genomeToShow;
                

                // Any earlier window is closed first so only one view window exists at a time.
                if (form != null) {
                    form.Close();
                }

                form = new GenomeVisualizerForm(this.genomeToShow);

                // ShowDialog is modal, so the solve blocks until the user closes the window.
                form.ShowDialog(Instances.DocumentEditor);
                Application.DoEvents();
            }
            catch (Exception e)
            {
                // Errors go to the Rhino command line in full and to the component as an error
                // message, so a window failure does not break the solution.
                RhinoApp.WriteLine("Message:" + e.Message);
                RhinoApp.WriteLine("Source:" + e.Source);
                RhinoApp.WriteLine("InnerEx:" + e.InnerException);
                RhinoApp.WriteLine("StackTr:" + e.StackTrace);
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
            }

        }
        
        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get { return Properties.Resources._160107__32; }
        }

        public override GH_Exposure Exposure {
            get { return GH_Exposure.primary; }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies saved components by this id, so changing it breaks existing
            // definitions.
            get { return new Guid("{B4CA09CD-3888-4761-8F79-7F47108054EE}"); }
        }
    }
}
