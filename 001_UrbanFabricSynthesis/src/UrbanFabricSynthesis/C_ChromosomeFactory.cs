/*
 * Builds a batch of chromosomes from one template chromosome. The component's names and parameter
 * labels come from XML metadata read through SharedUtils, and the constructor and both
 * registration methods each load it again. On each solve the template from input 0 first has
 * Generate called with -1. It is then cloned as many times as input 1 asks, each clone is given
 * Generate with its own seed, and the whole list goes to output 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using OptimizationGH;
using System.Xml.Linq;
using TreeParamAccess = Grasshopper.Kernel.GH_ParamAccess;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_ChromosomeFactory : GH_Component
    {
        public XElement meta;
        /// <summary>
        /// Replaced by a new list at the start of every solve, so results from an earlier solve
        /// never carry into the next output.
        /// </summary>
        List<ChromosomeBaseMulti> Chromosomes = new List<ChromosomeBaseMulti>();

        /// <summary>
        /// Initializes a new instance of the C_ChromosomeFactory class.
        /// </summary>
        public C_ChromosomeFactory() :

            base("", "", "", "", "")
        {

            // The resolve handler is attached before any SharedUtils metadata is read, and += adds
            // one more subscription for each component instance created.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            // Element returns null when the named element is absent, so a missing name, nickname,
            // description, category or subCategory entry throws on .Value.
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeFactory");
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value;
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;

        }

        protected override System.Drawing.Bitmap Icon => SharedResources.Properties.Resources.ChromosomeFactory;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{9fbb8f75-9dcc-45ce-a076-1f10c6b492bd}"); }
        }



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            // Reloaded here instead of read from the field, because the Grasshopper base
            // constructor registers parameters before this class's constructor body has assigned
            // meta.
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeFactory");
            // Inputs are matched by position: the first input element labels the template and the
            // second labels the count. Fewer than two elements throws ArgumentOutOfRangeException.
            List<XElement> subparams = meta.Element("inputs").Elements("input").ToList();
            pManager.AddGenericParameter((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"), TreeParamAccess.item);
            pManager[0].Optional = false;
            pManager.AddIntegerParameter((string)subparams[1].Attribute("name"), (string)subparams[1].Attribute("nickname"), (string)subparams[1].Attribute("description"), TreeParamAccess.item, 10);
            pManager[1].Optional = true;
        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeFactory");
            List<XElement> subparams = meta.Element("outputs").Elements("output").ToList();
            pManager.Register_GenericParam((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"));

        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            int cromoNum = 10;
            // If input 1 yields nothing, the local 10 stays. A count of zero or less skips the
            // loop and gives an empty list.
            DA.GetData(1, ref cromoNum);

            Chromosomes = new List<ChromosomeBaseMulti>();
            ChromosomeBaseMulti cromoBase = null;
            if (DA.GetData(0, ref cromoBase))
            {
                cromoBase.Generate(-1);

                for (int i = 0; i < cromoNum; i++)
                {
                    ChromosomeBaseMulti newChromo = (ChromosomeBaseMulti)cromoBase.Clone();
                    // The hash of a fresh Guid seeds each clone, so seeds follow no fixed
                    // sequence. A seed can be negative, and two clones could in principle share
                    // one.
                    int hashChromo = Guid.NewGuid().GetHashCode();
                    newChromo.Generate(hashChromo);
                    Chromosomes.Add(newChromo);
                }
            }

            // This runs even when input 0 supplied nothing, and the output is then an empty list.
            DA.SetDataList(0, Chromosomes);



        }
    }
}
