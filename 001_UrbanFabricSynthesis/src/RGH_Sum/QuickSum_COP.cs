/*
 * Computes descriptive statistics of one number list in R: count, sum, minimum, maximum, mean,
 * interquartile range, standard deviation, the default quartiles and, when probabilities are
 * supplied, quantiles at those probabilities. Names and parameter labels come from the "mineR"
 * metadata entry for this component's id. Each solve passes the list into the shared R engine as
 * xN, evaluates one R expression per statistic and writes the results by output index. That index
 * order differs from the numbering of the local variables.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using SharedResources;
using SharedResources.Properties;
using System.Xml.Linq;
using System.Drawing;
using System.Linq;
using RDotNet;

namespace RGH_Sum
{
    public class RGHSumComponent : GH_Component
    {
        public static string c_id = "Sum";
        public XElement meta;

        public RGHSumComponent(): base("", "", "", "", "")
        {
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            meta = SharedUtils.getXML("mineR", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.mineR.2";
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("mineR", c_id);
            var inputList = meta.Element("inputs").Elements("input").ToList<XElement>();

            // Input 0 holds the data; input 1, which is optional, holds probabilities for extra
            // quantiles.
            pManager.AddNumberParameter((string)inputList[0].Attribute("name"), (string)inputList[0].Attribute("nickname"), (string)inputList[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)inputList[1].Attribute("name"), (string)inputList[1].Attribute("nickname"), (string)inputList[1].Attribute("description"), GH_ParamAccess.list);

            pManager[1].Optional = true;
        }


        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("mineR", c_id);
            var outputList = meta.Element("outputs").Elements("output").ToList<XElement>();

            // Outputs 0 to 6 are single numbers and outputs 7 and 8 are lists, matching what
            // SolveInstance writes.
            pManager.AddNumberParameter((string)outputList[0].Attribute("name"), (string)outputList[0].Attribute("nickname"), (string)outputList[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[1].Attribute("name"), (string)outputList[1].Attribute("nickname"), (string)outputList[1].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[2].Attribute("name"), (string)outputList[2].Attribute("nickname"), (string)outputList[2].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[3].Attribute("name"), (string)outputList[3].Attribute("nickname"), (string)outputList[3].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[4].Attribute("name"), (string)outputList[4].Attribute("nickname"), (string)outputList[4].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[5].Attribute("name"), (string)outputList[5].Attribute("nickname"), (string)outputList[5].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[6].Attribute("name"), (string)outputList[6].Attribute("nickname"), (string)outputList[6].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[7].Attribute("name"), (string)outputList[7].Attribute("nickname"), (string)outputList[7].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)outputList[8].Attribute("name"), (string)outputList[8].Attribute("nickname"), (string)outputList[8].Attribute("description"), GH_ParamAccess.list);

        }

        /// <summary>
        /// Reads the data and the optional probabilities, computes every statistic in R and sets
        /// all nine outputs.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<Double> xN = new List<Double>();
            DA.GetDataList(0, xN);

            List<Double> qC = new List<Double>();
            DA.GetDataList(1, qC);
            
            REngine engine;
            try {
                // The engine is shared across solves, so symbols from an earlier run remain
                // defined.
                REngine.SetEnvironmentVariables();
                engine = REngine.GetInstance();
                engine.Initialize();
            }
            catch (Exception){
                throw new Exception("Please install an older version of R, R-3.4.4 or older");
            }

                NumericVector thisXN = engine.CreateNumericVector(xN);
                engine.SetSymbol("xN", thisXN);

                // QC is set only when probabilities are given, and the custom quantile call below
                // runs under the same check, so a QC left over from an earlier solve is never
                // read.
                if (qC.Count > 0)
                {
                    NumericVector thisQC = engine.CreateNumericVector(qC);
                    engine.SetSymbol("QC", thisQC);
                }

                // The count is taken in C#; every other statistic comes from R, each keeping the
                // first element of the result.
                double sum0 = xN.Count;
                double sum1 = engine.Evaluate("sum(xN)").AsNumeric().First();
                double sum5 = engine.Evaluate("min(xN)").AsNumeric().First();
                double sum6 = engine.Evaluate("max(xN)").AsNumeric().First();
                double sum2 = engine.Evaluate("mean(xN)").AsNumeric().First();
                // IQR and quantile use R's default type-7 interpolation. For xN = {1, 2, 3, 4}:
                // sum 10, mean 2.5, quartiles 1, 1.75, 2.5, 3.25, 4, IQR 1.5, and sd ≈ 1.291 from
                // the n − 1 variance 5/3.
                double sum3 = engine.Evaluate("IQR(xN)").AsNumeric().First();
                // sd divides by n − 1, so a single value yields NA.
                double sum4 = engine.Evaluate("sd(xN)").AsNumeric().First();
                // Default quantile returns five values, at probabilities 0, 0.25, 0.5, 0.75 and 1.
                List<Double> sum7 = engine.Evaluate("quantile(xN)").AsNumeric().ToList();

                // Stays empty when no probabilities are given, so output 8 is then an empty list.
                List<Double> sum8 = new List<Double>();
                if (qC.Count > 0)
                {
                     // Probabilities outside 0 to 1 make R stop with an error; otherwise it
                     // returns one value per probability, in input order.
                     sum8 = engine.Evaluate("quantile(xN,probs = QC)").AsNumeric().ToList();
                }

                //outputs
                DA.SetData(0, sum0);
                // Minimum (sum5) goes to output 2, maximum (sum6) to 3, mean (sum2) to 4, IQR
                // (sum3) to 5 and sd (sum4) to 6; the count is set to output 0 just above.
                DA.SetData(1, sum1);
                DA.SetData(2, sum5);
                DA.SetData(3, sum6);
                DA.SetData(4, sum2);
                DA.SetData(5, sum3);
                DA.SetData(6, sum4);
                DA.SetDataList(7, sum7);
                DA.SetDataList(8, sum8);
            
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.sum;
            }
        }

        public override GH_Exposure Exposure
        {
            get
            {
                return GH_Exposure.secondary;
            }
        }

        /// <summary>
        /// Grasshopper matches saved definitions to this component through this fixed identifier,
        /// so changing it breaks existing files.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{b2618d21-11f6-4a08-8f90-7fdb118ce630}"); }
        }
    }

    /// <summary>
    /// Returns the same SharedUtils values as the scatter library's info class.
    /// </summary>
    public class RGH_SumInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get
            {
                return SharedUtils.AssemblyName;
            }
        }
        public override Bitmap Icon
        {
            get
            {
                //Return a 24x24 pixel bitmap to represent this GHA library.
                return SharedUtils.AssemblyIcon;
            }
        }
        public override string Description
        {
            get
            {
                //Return a short string describing the purpose of this GHA library.
                return SharedUtils.AssemblyDescription;
            }
        }
        public override Guid Id
        {
            get
            {
                return SharedUtils.AssemblyGuid;
            }
        }

        public override string AuthorName
        {
            get
            {
                //Return a string identifying you or your company.
                return SharedUtils.AssemblyAuthors;
            }
        }
        public override string AuthorContact
        {
            get
            {
                //Return a string representing your preferred contact details.
                return SharedUtils.AssemblyContacts;
            }
        }

        public override string Version
        {
            get
            {
                return SharedUtils.TimeVersion;
            }
        }
    }
}
