/*
 * Plain data holders with public fields and no behavior: a layout rectangle, a canvas object
 * paired with an integer state, and a display record that collects object-state pairs and a list
 * of parameters.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using System.Drawing;
using Grasshopper.GUI.Canvas;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.Documentation;
using Grasshopper.Kernel.Attributes;
using System.Drawing.Drawing2D;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Octopus.ghSharpNeatLib.Iterator
{
    class EvaluationUnitLayout
    {
        public Rectangle bounds;
        public EvaluationUnitLayout()
        {
        }
    }

    public class GHObjectStateData
    {
        public IGH_DocumentObject doc_obj;
        public int state;
        public GHObjectStateData()
        {
        }
    }
    public class AugmentationDisplayData
    {
        /// <summary>
        /// Despite its name, this holds object-state pairs, not rectangles.
        /// </summary>
        public List<GHObjectStateData> bounds;
        public List<IGH_Param> empty_paramters;
	
        public AugmentationDisplayData()
        {
            this.bounds = new List<GHObjectStateData>();
            this.empty_paramters = new List<IGH_Param>();
        }
    }
}
