/*
 * Turns one chromosome into curve geometry and reorganises the result into a data tree keyed by
 * solve iteration. The input is received as IMultiChromosome and its MapToPhenotype result is
 * walked branch by branch. Each branch is re-filed under a two-level path made of the iteration
 * index and the branch index. Parameter labels come from the ChromosomeMapper XML metadata, which
 * the constructor and both registration methods load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using OptimizationGH;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using System.Xml.Linq;
using TreeParamAccess = Grasshopper.Kernel.GH_ParamAccess;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_ChromosomeMapper : GH_Component
    {
        public XElement meta;

        List<ChromosomeBaseMulti> Cromosomes = new List<ChromosomeBaseMulti>();

        /// <summary>
        /// Initializes a new instance of the C_ChromosomeMapper class.
        /// </summary>
        public C_ChromosomeMapper() :

            base("", "", "", "", "")
        {

            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            // A missing name, nickname, description, category or subCategory element makes .Value
            // throw, because Element returns null for it.
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeMapper");
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value;
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;

        }

        protected override System.Drawing.Bitmap Icon => SharedResources.Properties.Resources.ChromosomeMapper;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{a701a85a-b756-4f84-a0e6-71d9a69e734b}"); }
        }



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            // Loaded again here because the base constructor registers parameters before the
            // constructor body has set meta.
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeMapper");
            List<XElement> subparams = meta.Element("inputs").Elements("input").ToList();
            pManager.AddGenericParameter((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"), TreeParamAccess.item);
            pManager[0].Optional = false;

        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeMapper");
            List<XElement> subparams = meta.Element("outputs").Elements("output").ToList();
            pManager.Register_GenericParam((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"));

        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            IMultiChromosome cromoBase = null;
            // Declared outside the if, but written to the output only when input 0 held data.
            // Otherwise output 0 gets nothing on this solve.
            GH_Structure<GH_Curve> res_Tree = new GH_Structure<GH_Curve>();

            if (DA.GetData(0, ref cromoBase))
            {
                GH_Structure<GH_Curve> resTree = cromoBase.MapToPhenotype();

                // Only the branch count and branch position are used. The paths MapToPhenotype
                // assigned are discarded.
                int numBranches = resTree.Branches.Count;
                for (int i = 0; i < numBranches; i++)
                {
                    // For example, in the third iteration (DA.Iteration 2) the second branch (i 1)
                    // goes to path {2;1}. This keeps the curves of chromosomes handled in
                    // different iterations in separate branches instead of merging them under the
                    // same path.
                    GH_Path path = new GH_Path(new int[] { DA.Iteration, i });
                    res_Tree.AppendRange(resTree.Branches[i], path);
                }
                DA.SetDataTree(0, res_Tree);

               
            }



        }
    }
}
