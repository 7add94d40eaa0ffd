/*
 * Builds a Grasshopper component that sends a list of numbers to an embedded R session, bins them
 * with R's hist(), and returns the bin midpoints, counts, relative frequencies, skewness, kurtosis
 * and a printed summary. Component text and parameter labels come from an XML metadata entry keyed
 * by c_id, which is read in the constructor and again in each parameter-registration method.
 * SolveInstance gathers inputs with defaults, applies optional clamping, then pushes values into R
 * as named symbols before evaluating R code that reads those names. An optional file path makes
 * the drawn histogram go to a PDF between pdf() and dev.off().
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq;
using System.Xml.Linq;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino.Geometry;
using RDotNet;

using Microsoft.Win32;
using System.IO;

namespace RGH_Hist
{
    public class RGHHistComponent : GH_Component
    {
        /// <summary>
        /// Metadata element for this component; it supplies name, nickname, description, category,
        /// subcategory and the input and output entries.
        /// </summary>
        public XElement meta;
        /// <summary>
        /// Reads the R install folder from the local-machine registry key and prepends it to this
        /// process's PATH, so R's native libraries can be found when the engine loads.
        /// </summary>
        public static void SetupPath(string Rversion = "R-3.5.0")
        {
            string PATH = System.Environment.GetEnvironmentVariable("PATH");

            RegistryKey R_core_64_key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\R-core\R");
            string InstallPath = (string)R_core_64_key.GetValue("InstallPath");
            string Current_Version = (string)R_core_64_key.GetValue("Current Version");
            R_core_64_key.Dispose();

            // Throws before PATH is touched, so a missing folder leaves the environment unchanged.
            if (!Directory.Exists(InstallPath))
            {
                throw new DirectoryNotFoundException($" R.dll not found in : {InstallPath}");
            }
            // Prepending puts the R folder ahead of every existing PATH entry; on Windows the
            // separator is ';', giving "InstallPath;oldPATH".
            string str2 = $@"{InstallPath}{Path.PathSeparator}{PATH}";
            Environment.SetEnvironmentVariable("PATH", str2);
        }


        public RGHHistComponent() : base("", "", "", "", "")
        {
            // Registers the shared assembly resolver before any shared resource is used.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            // Appends a fixed version tag on a new line after the metadata description.
            this.Description = meta.Element("description").Value + "\nv.mineR.2";
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Key used to select this component's entry in the "mineR" metadata.
        /// </summary>
        public static string c_id = "Hist";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Loads the metadata itself rather than relying on the field, so registration does not
            // depend on the constructor having run first.
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            List<XElement> ins = meta.Element("inputs").Elements("input").ToList();
            // Slots are not in XML order: slots 0–7 take XML inputs 1–8, slot 8 takes XML input 0
            // and slot 9 takes XML input 9; SolveInstance reads by slot, so both must change
            // together.
            pManager.AddNumberParameter((string)ins[1].Attribute("name"), (string)ins[1].Attribute("nickname"), (string)ins[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddIntegerParameter((string)ins[2].Attribute("name"), (string)ins[2].Attribute("nickname"), (string)ins[2].Attribute("description"), GH_ParamAccess.item, 10);
            pManager.AddIntervalParameter((string)ins[3].Attribute("name"), (string)ins[3].Attribute("nickname"), (string)ins[3].Attribute("description"), GH_ParamAccess.item);
            pManager.AddBooleanParameter((string)ins[4].Attribute("name"), (string)ins[4].Attribute("nickname"), (string)ins[4].Attribute("description"), GH_ParamAccess.item, false);
            pManager.AddIntervalParameter((string)ins[5].Attribute("name"), (string)ins[5].Attribute("nickname"), (string)ins[5].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)ins[6].Attribute("name"), (string)ins[6].Attribute("nickname"), (string)ins[6].Attribute("description"), GH_ParamAccess.item, "Main Title");
            pManager.AddTextParameter((string)ins[7].Attribute("name"), (string)ins[7].Attribute("nickname"), (string)ins[7].Attribute("description"), GH_ParamAccess.item, "Numerical Data");
            pManager.AddColourParameter((string)ins[8].Attribute("name"), (string)ins[8].Attribute("nickname"), (string)ins[8].Attribute("description"), GH_ParamAccess.list);
            // This boolean at slot 8 is what SolveInstance reads as the draw switch.
            pManager.AddBooleanParameter((string)ins[0].Attribute("name"), (string)ins[0].Attribute("nickname"), (string)ins[0].Attribute("description"), GH_ParamAccess.item, false);
            pManager.AddTextParameter((string)ins[9].Attribute("name"), (string)ins[9].Attribute("nickname"), (string)ins[9].Attribute("description"), GH_ParamAccess.item);


            // Every slot except 0, the data list, is optional.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;

        }

        /// <summary>
        /// Outputs by slot: 0 bin midpoints, 1 counts, 2 relative frequencies, 3 skewness, 4
        /// kurtosis, 5 summary text.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            List<XElement> ins = meta.Element("outputs").Elements("output").ToList();
            pManager.AddNumberParameter((string)ins[0].Attribute("name"), (string)ins[0].Attribute("nickname"), (string)ins[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)ins[1].Attribute("name"), (string)ins[1].Attribute("nickname"), (string)ins[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)ins[2].Attribute("name"), (string)ins[2].Attribute("nickname"), (string)ins[2].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)ins[3].Attribute("name"), (string)ins[3].Attribute("nickname"), (string)ins[3].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)ins[4].Attribute("name"), (string)ins[4].Attribute("nickname"), (string)ins[4].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)ins[5].Attribute("name"), (string)ins[5].Attribute("nickname"), (string)ins[5].Attribute("description"), GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool dc = false;

            List<double> ms = new List<double>();
            int brks = 10;

            List<int> bList = new List<int> { };

            List<double> mQList = new List<double>();
            double mN = 0;

            Interval lims = new Interval();
            Interval yLims = new Interval();


            bool cm = false;
            string mtitle = "Main Title", datTitle = "Numerical Data";
            List<Color> bCol = new List<Color>();
            List<string> bCols = new List<string>();

            bool dcPdf = false;
            string rPath = "";


            //input parameters
            DA.GetDataList(0, ms);
            // The x range defaults to the data's own minimum and maximum; an empty list makes
            // Min() throw here.
            lims = new Interval(ms.Min(), ms.Max());
            DA.GetData(1, ref brks);
            // GetData leaves lims untouched when nothing is connected, so the data range stays in
            // force.
            DA.GetData(2, ref lims);
            DA.GetData(3, ref cm);

            // With clamping on, values outside the range are moved to the nearest bound; with
            // range 0 to 10, 12 becomes 10 and -3 becomes 0.
            if (cm)
            {
                //bound values back into the interval

                for (int i = 0; i < ms.Count; i++)
                {
                    if (ms[i] < lims.T0)
                    {
                        ms[i] = lims.T0;
                    }

                    if (ms[i] > lims.T1)
                    {
                        ms[i] = lims.T1;
                    }
                }
            }


            DA.GetData(4, ref yLims);
            // An unset interval has length zero, so the y range becomes 0 to the number of values,
            // the largest count any bin can hold; 50 values give 0 to 50.
            if (yLims.Length == 0)
            {
                yLims = new Interval(mN, ms.Count);
            }

            DA.GetData(5, ref mtitle);
            DA.GetData(6, ref datTitle);

            DA.GetDataList(7, bCol);
            foreach (Color col in bCol)
            {
                // Colours are passed to R as HTML colour strings.
                bCols.Add(System.Drawing.ColorTranslator.ToHtml(col));
            }
            // Without any colour, bars default to black.
            if (bCols.Count == 0)
            {
                bCols.Add("#000000");
            }



            DA.GetData(8, ref dc);
            DA.GetData(9, ref rPath);

            // Any non-empty path turns on PDF output.
            if (rPath.Length > 0)
            {
                dcPdf = true;
            }

            // R receives forward slashes in the path.
            rPath = rPath.Replace("\\", "/");


            REngine engine;
            // GetInstance hands back the one shared engine, so symbols set here persist and other
            // components reuse the same names.
            try
            {
                REngine.SetEnvironmentVariables();
                engine = REngine.GetInstance();
                engine.Initialize();
            }
            catch (Exception E)
            {
                // Any failure during setup is replaced by this fixed message and the original
                // exception is dropped.
                throw new Exception("Please install an older version of R, R-3.4.4 or older");
            }

            NumericVector xNum = engine.CreateNumericVector(ms);
            engine.SetSymbol("xN", xNum);

            CharacterVector cols = engine.CreateCharacterVector(bCols);
            engine.SetSymbol("bCol", cols);

            IntegerVector breakN = engine.CreateInteger(brks);
            engine.SetSymbol("brk", breakN);

            IntegerVector breakL = engine.CreateIntegerVector(bList);
            engine.SetSymbol("bList", breakL);

            engine.SetSymbol("mTitle", engine.CreateCharacter(mtitle));
            engine.SetSymbol("datTitle", engine.CreateCharacter(datTitle));
            engine.SetSymbol("pdfPath", engine.CreateCharacter(rPath));


            // With no quantile list, qList is set to the three quartile probabilities; otherwise
            // the list is passed unchanged.
            if (mQList.Count == 0)
            {
                engine.Evaluate("qList <- c(0.25,0.5,0.75)");
            }
            else
            {
                NumericVector qList = engine.CreateNumericVector(mQList);
                engine.SetSymbol("qList", qList);
            }

            // Limits are inserted as text using the invariant culture's number format, so the
            // decimal separator is always a point.
            engine.Evaluate("limX <- c(" + lims.T0.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + lims.T1.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
            engine.Evaluate("limY <- c(" + yLims.T0.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + yLims.T1.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");

            if (dcPdf)
            {
                // The file name is the path text followed directly by the title, so "C:/out/" plus
                // "Main Title" gives "C:/out/Main Title.pdf".
                engine.Evaluate("pdf(file = paste0(pdfPath, mTitle, \".pdf\"))");
            }

            // Computes the bins without drawing; a single number for breaks is taken by R as a
            // suggested bin count, so the result may differ from brk.
            engine.Evaluate("hplt <- hist(xN, plot=F, freq=T, breaks = brk, col =bCol,ylim=limY, xaxs=\"i\",yaxs=\"i\", xlim = limX, cex.axis = 0.85, las =1, xlab = datTitle,  main = mTitle)");

            if (dc)
            {
                // When drawing is switched on, the same call is repeated with plotting enabled and
                // its result replaces the first.
                engine.Evaluate("hplt <- hist(xN, freq=T, breaks = brk, col =bCol,ylim=limY, xaxs=\"i\",yaxs=\"i\", xlim = limX, cex.axis = 0.85, las =1,  xlab = datTitle,  main = mTitle)");

            }

            if (dcPdf)
            {
                // Closes the PDF device so the drawn histogram is written out.
                engine.Evaluate("dev.off()");
            }

            // Installs the moments package only if loading it fails; skewness and kurtosis below
            // come from it.
            engine.Evaluate("if(!require(\"moments\")) install.packages(\"moments\", repos = getOption(\"repos\"), method = \"libcurl\")");
            engine.Evaluate("skw <- skewness(xN)");
            engine.Evaluate("kts <-  kurtosis(xN)");

            // Only the first element of each R result is returned.
            double skW = engine.GetSymbol("skw").AsNumeric().First();
            double kts = engine.GetSymbol("kts").AsNumeric().First();

            List<double> denCount = new List<double>();
            List<double> denDen = new List<double>();
            engine.Evaluate("frq <- hplt$counts");
            denCount = engine.GetSymbol("frq").AsNumeric().ToList();
            // Overwrites R's density with count divided by sample size; counts 2, 3, 5 over 10
            // values give 0.2, 0.3, 0.5.
            engine.Evaluate("hplt$density <- hplt$counts/length(xN)");
            engine.Evaluate("dns <- hplt$density");
            denDen = engine.GetSymbol("dns").AsNumeric().ToList();

            List<double> calcRes = new List<double>();
            // Midpoints of the bins, one per count.
            engine.Evaluate("rng <- hplt$mids");
            calcRes = engine.GetSymbol("rng").AsNumeric().ToList();

            List<double> outQ = new List<double>();

            DA.SetDataList(0, calcRes);
            DA.SetDataList(1, denCount);
            DA.SetDataList(2, denDen);
            DA.SetData(3, skW);
            DA.SetData(4, kts);

            // Captures the printed form of the histogram object and joins its lines with newlines
            // for the text output.
            engine.Evaluate("(out <- capture.output(hplt))");
            engine.Evaluate("thissum <- paste(out, collapse = \"\n\")");
            DA.SetData(5, engine.GetSymbol("thissum").AsCharacter().First());

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.Hist;
            }
        }

        public override Guid ComponentGuid
        {
            // Fixed identifier Grasshopper uses to recognise this component in saved definitions.
            get { return new Guid("{783644bd-47bd-47eb-84b9-c5f47204c2ef}"); }
        }
    }
}
