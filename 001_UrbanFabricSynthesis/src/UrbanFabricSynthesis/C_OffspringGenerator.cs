/*
 * Produces the next generation of an optimisation from a parent population. SolveInstance reads
 * the parents as a list, plus a target size, three numeric settings and a boolean. It passes them
 * all to an Offsprings instance, calls RunEpoch once, and sends that instance's
 * OffspringPopulation to output 0. Parameter labels come from the OffspringGenerator XML metadata,
 * which the constructor and each registration method load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using OptimizationGH;
using System.Xml.Linq;
using TreeParamAccess = Grasshopper.Kernel.GH_ParamAccess;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_OffspringGenerator : GH_Component
    {
        public XElement Meta;


        /// <summary>
        /// Initializes a new instance of the C_OffspringGenerator class.
        /// </summary>
        public C_OffspringGenerator() :

            base("", "", "", "", "")
        {

            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            // Element returns null for any absent entry, so the metadata must contain all five
            // named elements or .Value throws.
            Meta = SharedUtils.getXML("UrbanSynthesis", "OffspringGenerator");
            this.Name = Meta.Element("name").Value;
            this.NickName = Meta.Element("nickname").Value;
            this.Description = Meta.Element("description").Value;
            this.Category = Meta.Element("category").Value;
            this.SubCategory = Meta.Element("subCategory").Value;

        }

        protected override System.Drawing.Bitmap Icon => SharedResources.Properties.Resources.OffspringGenerator;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{4943f91c-247a-4653-95b6-df7278d7a824}"); }
        }



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            // Reloaded here because the base constructor registers parameters before the
            // constructor body assigns Meta.
            Meta = SharedUtils.getXML("UrbanSynthesis", "OffspringGenerator");
            List<XElement> subparams = Meta.Element("inputs").Elements("input").ToList();
            // List access delivers all parents in a single solve rather than one solve per
            // chromosome.
            pManager.AddGenericParameter((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"), TreeParamAccess.list);
            pManager[0].Optional = false;
            pManager.AddIntegerParameter((string)subparams[1].Attribute("name"), (string)subparams[1].Attribute("nickname"), (string)subparams[1].Attribute("description"), TreeParamAccess.item, 50);
            pManager[1].Optional = true;
            // Inputs 2 to 4 are optional numbers and input 5 an optional boolean. Their positions
            // must match the order in which SolveInstance reads them.
            pManager.AddNumberParameter((string)subparams[2].Attribute("name"), (string)subparams[2].Attribute("nickname"), (string)subparams[2].Attribute("description"), TreeParamAccess.item, 0.8);
            pManager[2].Optional = true;
            pManager.AddNumberParameter((string)subparams[3].Attribute("name"), (string)subparams[3].Attribute("nickname"), (string)subparams[3].Attribute("description"), TreeParamAccess.item, 0.8);
            pManager[3].Optional = true;
            pManager.AddNumberParameter((string)subparams[4].Attribute("name"), (string)subparams[4].Attribute("nickname"), (string)subparams[4].Attribute("description"), TreeParamAccess.item, 0.8);
            pManager[4].Optional = true;
            pManager.AddBooleanParameter((string)subparams[5].Attribute("name"), (string)subparams[5].Attribute("nickname"), (string)subparams[5].Attribute("description"), TreeParamAccess.item, true);
            pManager[5].Optional = true;

        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            Meta = SharedUtils.getXML("UrbanSynthesis", "OffspringGenerator");
            XElement outputs = Meta.Element("outputs");
            // If the metadata has no outputs element, no output is registered. When it exists,
            // only its first output element is used.
            if (outputs != null)
            {
                List<XElement> subparams = outputs.Elements("output").ToList();
                pManager.Register_GenericParam((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"));
            }
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            int popSize = 20;
            // If input 1 yields nothing, the local 20 is passed on as the target size.
            DA.GetData(1, ref popSize);

            List<IMultiChromosome> parentPopulation = new List<IMultiChromosome>();
            // The remaining inputs are read only once parents arrive. Without parents no
            // Offsprings instance is created and output 0 stays empty for this solve.
            if (DA.GetDataList(0, parentPopulation))
            {

                double _cr = 0.1;
                // Each GetData keeps the local value just before it when it retrieves nothing.
                DA.GetData(2, ref _cr);
                double _mr = 0.1;
                DA.GetData(3, ref _mr);
                double _chr = 0.1;
                DA.GetData(4, ref _chr);
                bool _elitism = true;
                DA.GetData(5, ref _elitism);

                // The constructor takes its arguments by position: parents, size, then _cr, _mr,
                // _chr and _elitism. The three doubles share a type, so swapping two of them
                // compiles but swaps their roles.
                Offsprings offspringGenerator = new Offsprings(parentPopulation, popSize, _cr, _mr, _chr, _elitism);
                offspringGenerator.RunEpoch();

                // OffspringPopulation is read only after RunEpoch returns, within the same solve.
                DA.SetDataList(0, offspringGenerator.OffspringPopulation);
            }



        }
    }
}
