/*
 * Fits a linear model in R to paired number lists and reports their correlation, optionally
 * drawing a scatter plot and writing it to a PDF. The component's name, categories and every
 * parameter label come from the "mineR" metadata entry for its id, read through SharedUtils. Each
 * solve starts or reuses the R engine, passes x, y, the model formula, colours and labels in as R
 * symbols, runs the model, then reads five results back by symbol name. When saving, the PDF
 * device is opened before the plot and closed only after every annotation is drawn.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System.Xml.Linq;
using System.Drawing;
using System.Linq;
using SharedResources;
using SharedResources.Properties;
using RDotNet;


namespace RGH_Scatter
{
    /// <summary>
    /// Apart from the metadata element, everything a run works on is held as R global symbols, not
    /// as fields.
    /// </summary>
    public class RGHScatterComponent : GH_Component
    {
        /// <summary>
        /// Key that selects this component's entry in the metadata; the Sum component uses its own
        /// key with the same lookup.
        /// </summary>
        public static string c_id = "Cor";
        /// <summary>
        /// Last metadata element loaded; the constructor and both Register methods each reload it
        /// before reading from it.
        /// </summary>
        public XElement meta;

        public RGHScatterComponent(): base("", "", "", "", "")
        {
            // Hooks SharedUtils.resolve into assembly resolution before any metadata is read; each
            // constructed instance adds the handler once more.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            meta = SharedUtils.getXML("mineR", c_id);
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            // The shown description gets a fixed suffix line appended.
            Description = meta.Element("description").Value + "\nv.mineR.2";
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedUtils.getXML("mineR", c_id);
            // Inputs are taken by position in the XML, and that order differs from the parameter
            // order: parameter 6 uses entry 9, the colours entry 7, the plot switch entry 0 and
            // the folder entry 8. SolveInstance reads by parameter index, so the two lists must be
            // reordered together.
            var inputList = meta.Element("inputs").Elements("input").ToList<XElement>();

            pManager.AddNumberParameter((string)inputList[1].Attribute("name"), (string)inputList[1].Attribute("nickname"), (string)inputList[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)inputList[2].Attribute("name"), (string)inputList[2].Attribute("nickname"), (string)inputList[2].Attribute("description"), GH_ParamAccess.list);
            pManager.AddTextParameter((string)inputList[3].Attribute("name"), (string)inputList[3].Attribute("nickname"), (string)inputList[3].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inputList[4].Attribute("name"), (string)inputList[4].Attribute("nickname"), (string)inputList[4].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inputList[5].Attribute("name"), (string)inputList[5].Attribute("nickname"), (string)inputList[5].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inputList[6].Attribute("name"), (string)inputList[6].Attribute("nickname"), (string)inputList[6].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)inputList[9].Attribute("name"), (string)inputList[9].Attribute("nickname"), (string)inputList[9].Attribute("description"), GH_ParamAccess.item);
            pManager.AddColourParameter((string)inputList[7].Attribute("name"), (string)inputList[7].Attribute("nickname"), (string)inputList[7].Attribute("description"), GH_ParamAccess.list);
            pManager.AddBooleanParameter((string)inputList[0].Attribute("name"), (string)inputList[0].Attribute("nickname"), (string)inputList[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inputList[8].Attribute("name"), (string)inputList[8].Attribute("nickname"), (string)inputList[8].Attribute("description"), GH_ParamAccess.item);

            // Only the two number lists are required; the other inputs fall back to the defaults
            // set at the top of SolveInstance when left unconnected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
            pManager[9].Optional = true;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedUtils.getXML("mineR", c_id);
            // Output order matches what SolveInstance writes: Pearson, Spearman, r-squared,
            // p-value, then the text summary.
            var outputList = meta.Element("outputs").Elements("output").ToList<XElement>();

            pManager.AddNumberParameter((string)outputList[0].Attribute("name"), (string)outputList[0].Attribute("nickname"), (string)outputList[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[1].Attribute("name"), (string)outputList[1].Attribute("nickname"), (string)outputList[1].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[2].Attribute("name"), (string)outputList[2].Attribute("nickname"), (string)outputList[2].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)outputList[3].Attribute("name"), (string)outputList[3].Attribute("nickname"), (string)outputList[3].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)outputList[4].Attribute("name"), (string)outputList[4].Attribute("nickname"), (string)outputList[4].Attribute("description"), GH_ParamAccess.item);

        }

        /// <summary>
        /// x and y are paired by index and should have equal length, since cor rejects vectors of
        /// different length.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // These defaults survive when an optional input is empty, because GetData leaves the
            // ref value untouched in that case.
            bool Plot = false;

            List<Double> x = new List<double>();
            List<Double> y = new List<double>();

            string funcX = "x";
            string fileName = "Main Tile";


            string xAxis = "INDEPENDENT Numerical Data";
            string yAxis = "DEPENDENT Numerical Data";

            double multi = 1.5;



            List<System.Drawing.Color> col = new List<Color>();
            List<string> hexes = new List<string>();
            bool Save = false;
            string filePath = "";
            string removeZero = "False";


            DA.GetDataList(0, x);
            DA.GetDataList(1, y);
            DA.GetData(2, ref funcX);
            DA.GetData(3, ref fileName);
            DA.GetData(4, ref xAxis);
            DA.GetData(5, ref yAxis);
            DA.GetData(6, ref multi);
            DA.GetDataList(7, col);
            DA.GetData(8, ref Plot);
            DA.GetData(9, ref filePath);

            // Any non-empty folder turns on PDF output; there is no separate save switch.
            if (filePath.Length > 0)
            {
                Save = true;
            }


            foreach (Color thiscol in col)
            {
                hexes.Add(ColorTranslator.ToHtml(thiscol));
            }

            // With no colours connected every point is drawn black; with several, R recycles the
            // vector across the points in order.
            if (hexes.Count == 0)
            {
                hexes.Add("#000000");
            }

            // The folder is joined to the file name with no separator, so it must end with one:
            // "C:\out\" plus "Main Tile" becomes "C:/out/Main Tile.pdf".
            filePath = filePath.Replace("\\", "/");

            if (removeZero == "True")
            {
                List<Double> xtoDel = new List<Double>();
                List<Double> ytoDel = new List<Double>();

                for (int i = 0; i < x.Count; i++)
                {
                    if (x[i] <= 0 || y[i] <= 0)
                    {
                        xtoDel.Add(x[i]);
                        ytoDel.Add(y[i]);
                    }
                }

                x.RemoveAll(v => xtoDel.Contains(v));
                y.RemoveAll(v => ytoDel.Contains(v));

            }


            REngine engine;
            try {
                // GetInstance returns the process-wide engine, so symbols from earlier solves stay
                // defined; each symbol read back below is reassigned in this run first.
                REngine.SetEnvironmentVariables();
                engine = REngine.GetInstance();
                engine.Initialize();
            }
            catch (Exception){
                // Any startup failure is replaced by a plain exception carrying an install hint,
                // and the original error is not kept.
                throw new Exception("Please install an older version of R, R-3.4.4 or older");
            }

                NumericVector thisX = engine.CreateNumericVector(x);
                engine.SetSymbol("x", thisX);

                NumericVector thisY = engine.CreateNumericVector(y);
                engine.SetSymbol("y", thisY);

                //construct the data frame
                engine.Evaluate("data <- cbind(x,y)");
                // Turns the bound x and y columns into a data frame named data, which the model
                // formula below refers to.
                engine.Evaluate("data <- as.data.frame(data)");


                CharacterVector thisFuncX = engine.CreateCharacter(funcX);
                engine.SetSymbol("funcXf", thisFuncX);

                CharacterVector thisBCol = engine.CreateCharacterVector(hexes);
                engine.SetSymbol("bCol", thisBCol);
                // The formula text is spliced into lm and evaluated, so any R expression of x is
                // accepted: funcX "log(x)" yields lm(y~  log(x) , data = data). Text that does not
                // parse stops the solve with an R error.
                engine.Evaluate("fit <- eval(parse(text = paste(\"lm(y~ \",funcXf, \", data = data)\")))");

                // The PDF path is set on every run, but a device is opened only when Save is true.
                engine.SetSymbol("pdfFile", engine.CreateCharacter(filePath + fileName + ".pdf"));
                engine.SetSymbol("xLab", engine.CreateCharacter(xAxis));
                engine.SetSymbol("yLab", engine.CreateCharacter(yAxis));
                engine.SetSymbol("mainTitle", engine.CreateCharacter(fileName));
                // Point size multiplier for the plot, 1.5 by default.
                engine.SetSymbol("cexVal", engine.CreateNumeric(multi));

                //This is for saving and plotin in R
                if (Save == true)
                {
                    // Opening the device first sends the plot and every later mtext, abline and
                    // box call into the file until dev.off.
                    engine.Evaluate("pdf(file = pdfFile)");
                }

                if (Plot == true)
                {
                    // Draws filled points (pch 16) with axes starting exactly at the data range
                    // (xaxs and yaxs "i") and horizontal tick labels (las 1).
                    engine.Evaluate("bplt <- plot(x,y, col =bCol, xlab = xLab, ylab = yLab, cex=cexVal, cex.axis = 0.85, las =1,pch=16, xaxs=\"i\", yaxs=\"i\", main = mainTitle)");
                }

                // Pearson correlation; the copy rounded to three places feeds output 0 and the
                // right-hand label.
                engine.Evaluate("justR <- cor(y,x)");
                engine.Evaluate("justRs <- round(justR, 3)");

                engine.Evaluate("justR2 <- justR^2");

                engine.Evaluate("justR2 <- round(justR2, 3)");

                engine.Evaluate("r2squared <- summary(fit)$r.squared");

                // justR2 is overwritten with the model's r.squared rounded to three places, and
                // only this value reaches the label.
                engine.Evaluate("justR2 <- round(r2squared, 3)");
                engine.Evaluate("rsq <- \"r.sq.= \"");

                // paste adds its own space after the prefix, giving text such as "r.sq.=  0.842".
                engine.Evaluate("rsqd <- paste(rsq, as.character(justR2)) ");

                if (Plot == true)
                {
                    // The three labels share the top margin: r-squared centred (adj 0.5), Pearson
                    // right-aligned (adj 1) and Spearman left-aligned (adj 0).
                    engine.Evaluate("mtext(text = rsqd, side=3, adj=0.5, cex = .85 )");
                }

                // The printed model summary is captured one line per element, then joined with
                // newlines into a single string for output 4.
                engine.Evaluate("(out <- capture.output(summary(fit)))");
                engine.Evaluate("thissum <- paste(out, collapse = \"\n\")");

                engine.Evaluate("PrsCof <- \"Prs.= \"");
                engine.Evaluate("PrsCof <- paste(PrsCof, as.character(justRs))");
                if (Plot == true)
                {
                    engine.Evaluate("mtext(text = PrsCof  , side=3, adj=1, cex = .85  )");
                }

                // Rank-based Spearman correlation of the same pairs, rounded to three places for
                // output 1 and the left-hand label.
                engine.Evaluate("justS <- cor(y,x, method=\"spearman\")");
                engine.Evaluate("justS <- round(justS, 3)");

                engine.Evaluate("SprCof <- \"Spr.= \"");
                engine.Evaluate("SprCof <- paste(SprCof, as.character(justS)) ");
                if (Plot == true)
                {
                    engine.Evaluate("mtext(text = SprCof, side=3, adj=0, cex = .85 )");
                }

                //get the pvalue
                engine.Evaluate("pval <- summary(fit)$coefficients[2, 4]");
                // The p-value just read comes from row 2 of the coefficient table, the first term
                // after the intercept, and column 4. The formula must therefore produce at least
                // one such term, or R stops with a subscript error.
                if (Plot == true)
                {
                    // Draws the fitted line dashed; abline uses only the first two coefficients,
                    // so a curved formula is shown as a straight line.
                    engine.Evaluate("abline(fit,lwd=1, lty =2 )");
                }
                if (Plot == true)
                {
                    engine.Evaluate("box()");
                }

                if (Save == true)
                {
                    // Closes the PDF device, writing the file; it runs after all drawing so that
                    // every annotation is included.
                    engine.Evaluate("dev.off()");
                }

                //OUTPUTS
                DA.SetData(0, engine.GetSymbol("justRs").AsNumeric().First());
                // Spearman goes to output 1, the unrounded model r-squared to output 2 and the
                // p-value to output 3.
                DA.SetData(1, engine.GetSymbol("justS").AsNumeric().First());
                DA.SetData(2, engine.GetSymbol("r2squared").AsNumeric().First());
                DA.SetData(3, engine.GetSymbol("pval").AsNumeric().First());
                DA.SetData(4, engine.GetSymbol("thissum").AsCharacter().First());
            
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources.Cor;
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
            get { return new Guid("{aa0a6ece-cfee-4c0a-8c91-a92d130109db}"); }
        }
    }

    /// <summary>
    /// Every property forwards to SharedUtils, so this class and the Sum library class report
    /// identical details.
    /// </summary>
    public class RGH_ScatterInfo : GH_AssemblyInfo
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

        /// <summary>
        /// The version string comes from SharedUtils.TimeVersion rather than from the assembly's
        /// own metadata.
        /// </summary>
        public override string Version
        {
            get
            {
                return SharedUtils.TimeVersion;
            }
        }
    }
}
