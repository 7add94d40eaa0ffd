/*
 * Builds a box plot in R from Grasshopper inputs and returns R's box statistics as text. The
 * numbers are plotted either as one box or grouped into one box per distinct name. The constructor
 * and both registration methods read labels from XML metadata. SolveInstance passes the inputs to
 * the R engine as named symbols and computes bPlot, draws it only when the boolean input is true,
 * optionally into a PDF, and reads the stats back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Grasshopper.Kernel; //gh2
using Grasshopper.Kernel.Parameters;

using SharedResources;
using RDotNet;
using System.Drawing;
using Grasshopper.Kernel.Special;

namespace RGH_Box
{
    //Must inherit from GH_Component
    public class RGHBoxComponent : GH_Component
    {
        /// <summary>
        /// Parsed metadata for this component, reloaded by each method that needs labels.
        /// </summary>
        public XElement meta;

        /// <summary>
        /// Key that selects this component's entry in the shared mineR metadata.
        /// </summary>
        public static string c_id = "Box";

        /// <summary>
        /// Hooks SharedUtils.resolve into assembly resolution, then fills the display names from
        /// metadata; a missing element makes .Value throw.
        /// </summary>
        public RGHBoxComponent() : base("", "", "", "", "")
        {

           // AppDomain resolve
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);

            //lc2
            meta = SharedUtils.getXML("mineR", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.mineR.2";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;

        }

        //-------------------------------------------

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            //lc2
            meta = SharedUtils.getXML("mineR", c_id);
            // XML entries 1 to 6 become parameters 0 to 5, entry 0 becomes parameter 6 (the
            // boolean) and entry 7 becomes parameter 7. SolveInstance reads by parameter index.
            List<XElement> inputMeta = meta.Element("inputs").Elements("input").ToList();

            pManager.AddTextParameter(
                  (string)inputMeta[1].Attribute("name"),
                  (string)inputMeta[1].Attribute("nickname"),
                  (string)inputMeta[1].Attribute("description"),
                  GH_ParamAccess.list);

            pManager.AddNumberParameter(
                (string)inputMeta[2].Attribute("name"),
                (string)inputMeta[2].Attribute("nickname"),
                (string)inputMeta[2].Attribute("description"),
                GH_ParamAccess.list);

            pManager.AddTextParameter(
                (string)inputMeta[3].Attribute("name"),
                (string)inputMeta[3].Attribute("nickname"),
                (string)inputMeta[3].Attribute("description"),
                GH_ParamAccess.item);

            pManager.AddTextParameter(
                (string)inputMeta[4].Attribute("name"),
                (string)inputMeta[4].Attribute("nickname"),
                (string)inputMeta[4].Attribute("description"),
                GH_ParamAccess.item);

            pManager.AddTextParameter(
                (string)inputMeta[5].Attribute("name"),
                (string)inputMeta[5].Attribute("nickname"),
                (string)inputMeta[5].Attribute("description"),
                GH_ParamAccess.item);

            pManager.AddColourParameter(
                (string)inputMeta[6].Attribute("name"),
                (string)inputMeta[6].Attribute("nickname"),
                (string)inputMeta[6].Attribute("description"),
                GH_ParamAccess.list);

            pManager.AddBooleanParameter(
               (string)inputMeta[0].Attribute("name"),
               (string)inputMeta[0].Attribute("nickname"),
               (string)inputMeta[0].Attribute("description"),
               GH_ParamAccess.item);

            pManager.AddTextParameter(
                (string)inputMeta[7].Attribute("name"),
               (string)inputMeta[7].Attribute("nickname"),
               (string)inputMeta[7].Attribute("description"),
               GH_ParamAccess.item);



            // Only the numbers at index 1 are required, so numbers alone still give a single box.
            pManager[0].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;

        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

            //lc2
            meta = SharedUtils.getXML("mineR", c_id);
            // Only one output: the box statistics as one text block.
            List<XElement> outputMeta = meta.Element("outputs").Elements("output").ToList();


         
            pManager.AddTextParameter((string)outputMeta[0].Attribute("name"), (string)outputMeta[0].Attribute("nickname"),
               (string)outputMeta[0].Attribute("description"), GH_ParamAccess.list);

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool addBox = false;
            bool save = false;

            List<string> xName = new List<string>();
            List<double> yNum = new List<double>();

            // These defaults stay when an optional input is unconnected, because GetData leaves
            // the ref value unchanged when it finds no data.
            string Plot_Name = "Main Tile";
            string xTitle = "Tile for Categorical Data";
            string yTitle = "Title for Numerical Data";
         

            List<Color> colors = new List<Color>();

            List<string> htmlColors = new List<string>();

            string locationToSave = "";


            DA.GetDataList(0, xName);
            DA.GetDataList(1, yNum);
            DA.GetData(2, ref Plot_Name);
            DA.GetData(3, ref xTitle);
            DA.GetData(4, ref yTitle);
            DA.GetDataList(5, colors);
            DA.GetData(6, ref addBox);
            DA.GetData(7, ref locationToSave);

            // A non-empty path switches on PDF output.
            if (locationToSave.Length > 0)
            { save = true; }


            foreach (Color co in colors)
            {
                htmlColors.Add(ColorTranslator.ToHtml(co));
            }


            // For example, C:\out\ becomes C:/out/ before it reaches R.
            locationToSave = locationToSave.Replace(@"\", "/");

            REngine engine;

            // Any failure while preparing or starting R is replaced by one exception carrying an
            // install hint.
            try
            {
                REngine.SetEnvironmentVariables();
                engine = REngine.GetInstance();
                engine.Initialize();


            }
            catch (Exception)
            {
                throw new Exception("Please install an older version of R, R-3.4.4 or older");
            }


            // Create categories

            var xN = engine.CreateCharacterVector(xName);
            // The R code below refers to these symbol names.
            engine.SetSymbol("xN", xN);

            var yN = engine.CreateNumericVector(yNum);
            engine.SetSymbol("yN", yN);


            var colN = engine.CreateCharacterVector(htmlColors);
            engine.SetSymbol("bCol", colN);

            // Texts are passed as R values, not pasted into the R code
            engine.SetSymbol("plotMain", engine.CreateCharacterVector(new[] { Plot_Name }));
            engine.SetSymbol("xLab", engine.CreateCharacterVector(new[] { xTitle }));
            engine.SetSymbol("yLab", engine.CreateCharacterVector(new[] { yTitle }));
            // paste0 joins saveLoc directly to the title, so the location must end with a
            // separator.
            engine.SetSymbol("saveLoc", engine.CreateCharacterVector(new[] { locationToSave }));


            //This block sets up to save to file

            if (save == true)
            { engine.Evaluate("pdf(file = paste0(saveLoc, plotMain, \".pdf\"))"); }



            // With names, yN ~ xN groups the numbers by name. For example, xN a, a, b with yN 1,
            // 3, 5 gives a box for a from 1 and 3, and a box for b from 5.
            if (xName.Count > 0)
            {
                // plot = F only computes the statistics into bPlot; outline=F leaves outliers
                // undrawn when plotting.
                engine.Evaluate("bPlot <- boxplot(yN ~ xN, plot = F, col =bCol, outline=F, xlab = xLab, ylab = yLab, cex.names = 0.85, cex.axis = 0.85,las =2,  main = plotMain)");
            }
            else if (xName.Count == 0)
            {


                engine.Evaluate("bPlot <- boxplot(yN, plot = F, col =bCol, outline=F, xlab = xLab, ylab = yLab, cex.names = 0.85, cex.axis = 0.85,las =2,  main = plotMain)");
            }

            //This block draws the plots
            if (addBox == true)
            {
                if (xName.Count > 0)
                {
                    // The same calls without plot = F draw on the current device, which is the PDF
                    // when a save path was given.
                    engine.Evaluate("bPlot <- boxplot(yN ~ xN, col =bCol, outline=F, xlab = xLab, ylab = yLab, cex.names = 0.85, cex.axis = 0.85,las =2,  main = plotMain)");
                }
                else if (xName.Count == 0)
                {

                    engine.Evaluate("bPlot <- boxplot(yN, col =bCol, outline=F, xlab = xLab, ylab = yLab, cex.names = 0.85, cex.axis = 0.85,las =2,  main = plotMain)");
                }

                engine.Evaluate("box()");
            }

            // Closes the PDF device opened earlier under the same condition.
            if (save == true)
            { engine.Evaluate("dev.off()"); }

            // bPlot$stats has five rows per box: lower whisker, lower hinge, median, upper hinge
            // and upper whisker. Its printout is joined with newlines into one string for output
            // 0.
            engine.Evaluate("(out <- capture.output(bPlot$stats))");
            engine.Evaluate("thissum <- paste(out, collapse = \"\n\")");
           
            DA.SetData(0, engine.GetSymbol("thissum").AsCharacter().First());
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.box;
            }
        }


        public override Guid ComponentGuid
        {
            // Grasshopper finds this component in saved definitions by this fixed id.
            get { return new Guid("{fda5dec1-5e4c-4dd2-b710-a42291d461ec}"); }
        }



     
    }
}
