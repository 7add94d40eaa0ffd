/*
 * Registers the solution type as a Grasshopper parameter holding GH_OctoSolution values, with a
 * fixed id, an icon, a help page and a place in the Octopus tab under Explicit Components. Values
 * arrive only through wires or stored persistent data, because both prompt methods cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel.Parameters;
using Grasshopper.GUI.HTML;
using Grasshopper.GUI;
using Octopus.Explicit;
using Octopus.Properties;

namespace Octopus.Explicit
{
    public class Param_OctoSolution : Grasshopper.Kernel.GH_PersistentParam<GH_OctoSolution>
    {
        #region Methods
        public override Guid ComponentGuid
        {
            // Grasshopper finds this parameter in saved documents by this id, so changing it stops
            // existing files from locating it.
            get { return new Guid("{71b45a92-0b3a-462e-8294-122fc1d5c21a}"); }
        }

        public override Grasshopper.Kernel.GH_Exposure Exposure { get { return Grasshopper.Kernel.GH_Exposure.primary; } }
        #endregion

        #region Protected Methods
        protected override Bitmap Icon
        {
            get { return Resources.OS; }
        }

        public Param_OctoSolution()
            : base(new Grasshopper.Kernel.GH_InstanceDescription("Octopus Solution", "OS", "Octopus Solution", "Octopus", "Explicit Components"))
        {
        }

        protected override string HtmlHelp_Source()
        {
            GH_HtmlFormatter h = new GH_HtmlFormatter(this);
            h.Title = "Solution (Octopus)";
            h.Description = "Is a class for wrapping parameter- and objective values (as well as metadata) of a specific state of a parametric model.";
            h.ContactURI = "support@plugin-author.example";
            h.AddRemark("", GH_HtmlFormatterPalette.EM, GH_HtmlFormatterPalette.InfoPrefix);

            return h.HtmlFormat();
        }
      
        /// <summary>
        /// Supplies a fresh, empty GH_OctoSolution whenever the base class needs a new instance of
        /// the value type.
        /// </summary>
        protected override GH_OctoSolution InstantiateT()
        {
            return new GH_OctoSolution();
        }

        protected override Grasshopper.Kernel.GH_GetterResult Prompt_Plural(ref List<GH_OctoSolution> values)
        {
            // Returning cancel means the menu's set-one and set-multiple prompts assign nothing.
            return Grasshopper.Kernel.GH_GetterResult.cancel;
        }

        protected override Grasshopper.Kernel.GH_GetterResult Prompt_Singular(ref GH_OctoSolution value)
        {
            return Grasshopper.Kernel.GH_GetterResult.cancel;
        }


    }
    #endregion
}
