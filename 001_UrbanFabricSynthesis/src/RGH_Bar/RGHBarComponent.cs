/*
 * Builds a bar chart in R from Grasshopper inputs and returns the bar names, heights, shares and a
 * text summary. Names alone are counted into categories, while names with numbers use the numbers
 * as bar heights. The constructor and both registration methods read labels from the component's
 * XML metadata. SolveInstance passes the inputs to the R engine as named symbols and evaluates R
 * code that defines cNames, cNum, RatioCat and bplt, then reads those symbols back. Drawing
 * happens only when the boolean input is true, and it goes into a PDF when a save location is
 * given.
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

namespace RGH_Bar
{
    //Must inherit from GH_Component
    public class RGHBarComponent : GH_Component
    {
        /// <summary>
        /// Parsed metadata for this component; each method that needs labels reloads it before use.
        /// </summary>
        public XElement meta;

        /// <summary>
        /// Key that selects this component's entry in the shared mineR metadata.
        /// </summary>
        public static string c_id = "Bar";

        /// <summary>
        /// Hooks SharedUtils.resolve into assembly resolution, then fills the display names from
        /// metadata; if an element is missing, .Value throws a NullReferenceException.
        /// </summary>
        public RGHBarComponent() : base("", "", "", "", "")
        {

           // AppDomain resolve
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedUtils.resolve);

            //lc2
            meta = SharedUtils.getXML("mineR", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            // The fixed suffix goes on a new line after the metadata description.
            Description = meta.Element("description").Value + "\nv.mineR.2";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;

        }

        //-------------------------------------------

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

            //lc2
            meta = SharedUtils.getXML("mineR", c_id);
            // Metadata entries are used out of order: XML entries 1 to 6 become parameters 0 to 5,
            // entry 0 becomes parameter 6 (the boolean) and entry 7 becomes parameter 7.
            // SolveInstance reads by parameter index, not XML order.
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


            // Every input except the names list at index 0 is optional, and both chart branches
            // need those names.
            pManager[1].Optional = true;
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
            // Outputs 0 to 3 are filled in SolveInstance with names, integer counts, ratios and
            // the summary text, in that order.
            List<XElement> outputMeta = meta.Element("outputs").Elements("output").ToList();


         
            pManager.AddTextParameter((string)outputMeta[0].Attribute("name"), (string)outputMeta[0].Attribute("nickname"),
               (string)outputMeta[0].Attribute("description"), GH_ParamAccess.list);

            pManager.AddIntegerParameter((string)outputMeta[1].Attribute("name"), (string)outputMeta[1].Attribute("nickname"),
              (string)outputMeta[1].Attribute("description"), GH_ParamAccess.list);

            pManager.AddNumberParameter((string)outputMeta[2].Attribute("name"), (string)outputMeta[2].Attribute("nickname"),
              (string)outputMeta[2].Attribute("description"), GH_ParamAccess.list);

            pManager.AddTextParameter((string)outputMeta[3].Attribute("name"), (string)outputMeta[3].Attribute("nickname"),
             (string)outputMeta[3].Attribute("description"), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These defaults stay when an optional input is unconnected, because GetData leaves
            // the ref value unchanged when it finds no data.
            bool addBox = false;
            bool save = false;

            List<string> xName = new List<string>();
            List<double> yNum = new List<double>();

            string Plot_Name = "Main Tile";
            string xTitle = "Tile for Categorical Data";
            string yTitle = "Tile for Numerical Data";
           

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

            // With no colours given, every bar falls back to black.
            if (htmlColors.Count == 0)
                htmlColors.Add("#000000");


            // For example, C:\out\ becomes C:/out/ before it is handed to R.
            locationToSave = locationToSave.Replace(@"\", "/");

            REngine engine;

            try
            {
                // Any failure while preparing or starting R is replaced by one exception carrying
                // an install hint.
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
            // Every later Evaluate string refers to these symbol names, so renaming one here means
            // changing the R code too.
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
            // separator. For example, C:/out/ and Main Tile give C:/out/Main Tile.pdf.
            engine.SetSymbol("saveLoc", engine.CreateCharacterVector(new[] { locationToSave }));


            //This block sets up to save to file

            if (save == true)
            { engine.Evaluate("pdf(file = paste0(saveLoc, plotMain, \".pdf\"))"); }

            // Names only: each distinct name becomes a bar whose height is its count. For xN a, b,
            // a, Cat holds a=2 and b=1, so cNum is 2, 1 and RatioCat is about 0.667, 0.333.
            // thisMax is 2, and the y axis runs to 2.2 (the maximum plus a tenth).
            if (xName.Count > 0 && yNum.Count == 0)
            {
                if (xName.Count > 0)
                { engine.Evaluate("Cat = table(as.character(xN))"); }

                engine.Evaluate("cNum = as.numeric(Cat)");
                engine.Evaluate("cNames = names(Cat)");
                engine.Evaluate("RatioTab = prop.table(Cat)");
                engine.Evaluate("RatioCat = as.numeric(RatioTab)");
                engine.Evaluate("RatioCatint = as.integer(RatioCat*100)");
                engine.Evaluate("thisMax = max(Cat)");
 
// plot=F stores bar midpoints in bplt without drawing anything.
engine.Evaluate("bplt <- barplot(Cat, plot=F, col =bCol,space=1.25, xlab = xLab, ylab = yLab, ylim = c(0,thisMax+(thisMax/10)), cex.names = 0.85, cex.axis = 0.85, las =2, main = plotMain)");


            }
            else if (xName.Count > 0 && yNum.Count > 0)
            {

                // Names with numbers: the numbers are the heights, and each share is taken over
                // their total. With x a, b and y 3, 1, tot is 4, RatioCat is 0.75, 0.25 and the
                // axis runs to 3.3.
                engine.Evaluate("x = xN");
                engine.Evaluate("y = yN");
                engine.Evaluate("thisMax = max(y)");
                engine.Evaluate("cNames = x ");
                engine.Evaluate("cNum = y ");
                engine.Evaluate("tot = sum(y) ");
                engine.Evaluate("RatioCat = cNum/tot ");
 
                engine.Evaluate("bplt <- barplot(y,names.arg=x,plot=F, col =bCol,space=1.25, xlab = xLab, ylab = yLab, ylim = c(0,thisMax+(thisMax/10)), cex.names = 0.85, cex.axis = 0.85, las =2, main = plotMain)");
            }


            //This block draws the plots
            if (addBox == true)
            {
                // These are the same calls without plot=F, so they draw on the current device,
                // which is the PDF when a save path was given.
                if (xName.Count > 0 && yNum.Count == 0)
                {
                    engine.Evaluate("bplt <- barplot(Cat, col =bCol,space=1.25, xlab = xLab, ylab = yLab, ylim = c(0,thisMax+(thisMax/10)), cex.names = 0.85, cex.axis = 0.85, las =2, main = plotMain)");
                }
                else if (xName.Count > 0 && yNum.Count > 0)
                {
                    engine.Evaluate("bplt <- barplot(y,names.arg=x, col =bCol,space=1.25, xlab = xLab, ylab = yLab, ylim = c(0,thisMax+(thisMax/10)), cex.names = 0.85, cex.axis = 0.85, las =2, main = plotMain)");
                }

                engine.Evaluate("box()");
            }



            // Closes the PDF device so the file is written; it uses the same condition as the pdf
            // call.
            if (save == true)
            { engine.Evaluate("dev.off()"); }


            //output results   
            List<string> outXname = engine.GetSymbol("cNames").AsCharacter().ToList();
            // These symbols exist only after one of the two chart branches has run, and each holds
            // one entry per bar, in bar order.
            List<int> outYnum = engine.GetSymbol("cNum").AsInteger().ToList();
            List<double> outRatio = engine.GetSymbol("RatioCat").AsNumeric().ToList();
            DA.SetDataList(0, outXname);
            DA.SetDataList(1, outYnum);
            DA.SetDataList(2, outRatio);

            
            // capture.output turns the printed summary of the midpoints into lines, which are then
            // joined with newlines into one string for output 3.
            engine.Evaluate("(out <- capture.output(summary(bplt)))");
            engine.Evaluate("thissum <- paste(out, collapse = \"\n\")");
            
            DA.SetData(3, engine.GetSymbol("thissum").AsCharacter().First());
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.bar;
            }
        }


        public override Guid ComponentGuid
        {
            // Grasshopper finds this component in saved definitions by this fixed id.
            get { return new Guid("{e5147ff8-1c1a-4ced-891d-ccbaa3139ccc}"); }
        }



     
    }
}
