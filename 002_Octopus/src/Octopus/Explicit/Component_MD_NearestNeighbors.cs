/*
 * Grasshopper utility that reads two number trees, where each branch holds one point's
 * coordinates. For each point of the search set it uses the helper's MD_NN to find nearest
 * neighbours in the cloud, as many as the third input asks for. The resulting lists of cloud
 * indices are written back as an integer tree whose paths are built from the first input's target
 * path. If either tree is missing or empty, the solve ends with no output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace Octopus.Explicit
{
    public class Component_MD_NearestNeighbors : GH_Component
    {
        public Component_MD_NearestNeighbors()
            : base("MD NearestNeighbors", "MD NearN", "Neighbourhood search of multi-dimensional points (euclidean kd-tree)", "Octopus", "Utilities")
        { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Access is tree so that branches, not items, become points; a point with k
            // coordinates is one branch of k numbers.
            pManager.AddNumberParameter("S", "Set", "Set to search from; each branch is a point, where the list items are the coordinates", GH_ParamAccess.tree);
            pManager.AddNumberParameter("C", "Cloud", "Cloud to search in; each branch is a point, where the list items are the coordinates", GH_ParamAccess.tree);
            // Defaults to 1 when nothing is connected.
            pManager.AddIntegerParameter("N", "NN", "Number of nearest neighbours to find", GH_ParamAccess.item, 1);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_IntegerParam("Connectivity", "C", "Output Connectivity by indices");
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<List<double>> s_coordinates = new List<List<double>>();
            List<List<double>> c_coordinates = new List<List<double>>();

            GH_Structure<GH_Number> s = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> c = new GH_Structure<GH_Number>();

            if (!DA.GetDataTree(0, out s))
                return;

            if (!DA.GetDataTree(1, out c))
                return;

            if (s.DataCount == 0)
                return;
            if (c.DataCount == 0)
                return;

            // The 2 is only a fallback if GetData fails; an unconnected input yields the
            // registered default of 1.
            int nn = 2;
            DA.GetData(2, ref nn);

            Helper hp = new Helper();
            s_coordinates = hp.convertFromGH_Structure(s);
            c_coordinates = hp.convertFromGH_Structure(c);

            // r holds one inner list of integers per set point, as returned by MD_NN, and
            // convert2dimListToGH_Structure turns each into a branch under path.
            List<List<int>> r = hp.MD_NN(s_coordinates, c_coordinates, nn);
            GH_Path path = DA.ParameterTargetPath(0);
            DA.SetDataTree(0,hp.convert2dimListToGH_Structure(r,path));
        }
        
        public override Guid ComponentGuid
        {
            get { return new Guid("{b82d59be-ee1f-41ab-a4ab-0270b58ec8a7}"); }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                // secondary places the component in the second section of its toolbar panel.
                return GH_Exposure.secondary;
            }
        }

        protected override Bitmap Icon
        {
            get
            {
                return Properties.Resources._160107__42;
            }
        }
    }
}
