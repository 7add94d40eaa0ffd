/*
 * Passes a chromosome through, lets fitness values be attached to it, and reports its bookkeeping
 * fields. Input 0 is the chromosome and optional input 1 is a list of numbers. When that list is
 * non-empty it becomes the chromosome's FitnessValues array and replaces any earlier array. The
 * outputs are, in order, the chromosome, its fitness values, ChromoID, LastID and Age, labelled
 * from the ChromosomeInfo XML metadata that the constructor and both registration methods load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Windows.Forms;
using OptimizationGH;
using TreeParamAccess = Grasshopper.Kernel.GH_ParamAccess;
using System.Xml.Linq;
using SharedResources;

namespace UrbanFabricSynthesis
{
    public class C_ChromosomeInfo : GH_Component
    {
        public XElement meta;
        List<ChromosomeBaseMulti> Cromosomes = new List<ChromosomeBaseMulti>();

        /// <summary>
        /// Initializes a new instance of the C_ChromosomeInfo class.
        /// </summary>
        public C_ChromosomeInfo() :

            base("", "", "", "", "")
        {

            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            // Each named element must exist in the metadata, since Element returns null for a
            // missing one and the following .Value would then throw.
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeInfo");
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value;
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;

        }

        protected override System.Drawing.Bitmap Icon => SharedResources.Properties.Resources.ChromosomeInfo;


        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{d867df3c-72c5-405c-b005-efe293b60909}"); }
        }



        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            // Reloaded rather than read from the field, because the base constructor registers
            // parameters before the constructor body assigns meta.
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeInfo");
            List<XElement> subparams = meta.Element("inputs").Elements("input").ToList();
            pManager.AddGenericParameter((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"), TreeParamAccess.item);
            pManager[0].Optional = false;
            // List access means one solve receives the whole list of numbers for the single
            // chromosome on input 0.
            pManager.AddNumberParameter((string)subparams[1].Attribute("name"), (string)subparams[1].Attribute("nickname"), (string)subparams[1].Attribute("description"), TreeParamAccess.list);
            pManager[1].Optional = true;

        }


        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("UrbanSynthesis", "ChromosomeInfo");
            List<XElement> subparams = meta.Element("outputs").Elements("output").ToList();
            // Registration order fixes the output indices that SolveInstance writes to, so the
            // five output elements in the XML must appear in this order. Fewer than five throws
            // ArgumentOutOfRangeException.
            pManager.Register_GenericParam((string)subparams[0].Attribute("name"), (string)subparams[0].Attribute("nickname"), (string)subparams[0].Attribute("description"));
            pManager.Register_DoubleParam((string)subparams[1].Attribute("name"), (string)subparams[1].Attribute("nickname"), (string)subparams[1].Attribute("description"));
            pManager.Register_IntegerParam((string)subparams[2].Attribute("name"), (string)subparams[2].Attribute("nickname"), (string)subparams[2].Attribute("description"));
            pManager.Register_IntegerParam((string)subparams[3].Attribute("name"), (string)subparams[3].Attribute("nickname"), (string)subparams[3].Attribute("description"));
            pManager.Register_IntegerParam((string)subparams[4].Attribute("name"), (string)subparams[4].Attribute("nickname"), (string)subparams[4].Attribute("description"));   
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            ChromosomeBaseMulti cromoBase = null;
            if (DA.GetData(0, ref cromoBase))
            {
                DA.SetData(0, cromoBase);

                List<double> fit = new List<double>();
                // GetDataList returns false when input 1 holds no data. Together with Any(), an
                // absent or empty list leaves the existing FitnessValues untouched.
                if (DA.GetDataList(1, fit) && fit.Any())
                {
                    int numFit = fit.Count;
                    // A new array sized to the input is allocated rather than the old one being
                    // filled. For example, three numbers give a three-element array even if the
                    // previous array had five.
                    cromoBase.FitnessValues = new double[numFit];
                    for (int i = 0; i < numFit; i++)
                        cromoBase.FitnessValues[i] = fit[i];
                }
                // If no fitness was ever set and none is supplied, output 1 is left empty instead
                // of receiving a null list.
                if (cromoBase.FitnessValues != null)
                    DA.SetDataList(1, cromoBase.FitnessValues);

                // These three values are only read and forwarded, never changed here.
                DA.SetData(2, cromoBase.ChromoID);
                DA.SetData(3, cromoBase.LastID);
                DA.SetData(4, cromoBase.Age);
            }

       
  
        }
    }
}
