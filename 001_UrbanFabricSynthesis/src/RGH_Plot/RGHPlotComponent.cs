/*
 * Builds a Grasshopper component that draws each branch of a number tree as a line in an embedded
 * R session, with per-line colour, width, type and a legend, optionally writing the plot to a PDF.
 * Labels come from the "mineR" metadata keyed by c_id, loaded in the constructor and again at
 * parameter registration. SolveInstance scans the tree to derive axis ranges and fills per-branch
 * defaults, then sets named R symbols and evaluates plot, lines and legend calls that read them.
 * The text output is set only when drawing is switched on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using RDotNet;

using Microsoft.Win32;

namespace RGH_Plot
{
    public class RGHPlotComponent : GH_Component
    {
        /// <summary>
        /// Metadata element that holds this component's labels and parameter entries.
        /// </summary>
        public XElement meta;

        public RGHPlotComponent() : base("", "", "", "", "")
        {

            // Registers the shared assembly resolver before shared resources are loaded.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value + "\nv.mineR.2";
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Key selecting this component's metadata entry.
        /// </summary>
        public static string c_id = "Plot";

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Loads metadata directly so registration works no matter when it is called.
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            List<XElement> ins = meta.Element("inputs").Elements("input").ToList();
            // Slot 0 takes the whole tree; slots 0–6 map to XML inputs 1–7, slot 7 to XML input 0
            // and slot 8 to XML input 8.
            pManager.AddNumberParameter((string)ins[1].Attribute("name"), (string)ins[1].Attribute("nickname"), (string)ins[1].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddIntervalParameter((string)ins[2].Attribute("name"), (string)ins[2].Attribute("nickname"), (string)ins[2].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)ins[3].Attribute("name"), (string)ins[3].Attribute("nickname"), (string)ins[3].Attribute("description"), GH_ParamAccess.list);
            pManager.AddTextParameter((string)ins[4].Attribute("name"), (string)ins[4].Attribute("nickname"), (string)ins[4].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)ins[5].Attribute("name"), (string)ins[5].Attribute("nickname"), (string)ins[5].Attribute("description"), GH_ParamAccess.list);
            pManager.AddIntegerParameter((string)ins[6].Attribute("name"), (string)ins[6].Attribute("nickname"), (string)ins[6].Attribute("description"), GH_ParamAccess.list);
            pManager.AddColourParameter((string)ins[7].Attribute("name"), (string)ins[7].Attribute("nickname"), (string)ins[7].Attribute("description"), GH_ParamAccess.list);
            // This boolean at slot 7 is read as the draw switch.
            pManager.AddBooleanParameter((string)ins[0].Attribute("name"), (string)ins[0].Attribute("nickname"), (string)ins[0].Attribute("description"), GH_ParamAccess.item, false);
            pManager.AddTextParameter((string)ins[8].Attribute("name"), (string)ins[8].Attribute("nickname"), (string)ins[8].Attribute("description"), GH_ParamAccess.item);

            // Only the tree at slot 0 is required.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            List<XElement> ins = meta.Element("outputs").Elements("output").ToList();
            // A single text output, filled with the R summary.
            pManager.AddTextParameter((string)ins[0].Attribute("name"), (string)ins[0].Attribute("nickname"), (string)ins[0].Attribute("description"), GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

            bool dc = false;

            GH_Structure<GH_Number> tree = new GH_Structure<GH_Number>();
            // Ends up as the length of the longest branch and sets the x-axis maximum.
            double maxvalue = 0;

            // Initial y range of 40 to 60, always replaced below by either the supplied interval
            // or the data range.
            double maxy = 60;
            double miny = 40;

            Interval yaxis = new Interval(miny, maxy);
            Interval xaxis = new Interval(0, maxvalue);

            List<double> lwidth = new List<double>();
            List<int> ltypes = new List<int>();

            string mtitle = "Custom Plot";
            List<string> plotnames = new List<string> { };
            List<Color> pCols = new List<Color>();


            List<string> cols = new List<string>();

            bool dcPdf = false;
            string rPath = "";


            DA.GetDataTree(0, out tree);
            // The returned flag shows whether a y interval was connected.
            bool yaxisGiven = DA.GetData(1, ref yaxis);

            List<double> mergevalues = new List<double>();
            //create the branches
            for (int i = 0; i < tree.Branches.Count; i++)
            {
                var thisLine = tree.Branches[i].Cast<GH_Number>().ToList();


                foreach (GH_Number dNum in thisLine)
                {
                    double thisValue = dNum.Value;
                    mergevalues.Add(thisValue);
                }

                // Branches of 5 and 8 values make maxvalue 8, so lines plotted against their index
                // fit on an x axis of 0 to 8.
                if (thisLine.Count > maxvalue)
                {
                    maxvalue = thisLine.Count;
                }
            }

            double minx = mergevalues.Min();
            double maxx = mergevalues.Max();

            // Without a supplied y interval the y range covers the smallest and largest values
            // across all branches. An empty tree makes Min() throw.
            if (!yaxisGiven) yaxis = new Interval(minx, maxx);
            xaxis = new Interval(0, maxvalue);
 

            DA.GetDataList(2, plotnames);
            if (plotnames.Count == 0)
            {
                for (int i = 0; i < tree.Branches.Count; i++)
                {
                    // Default names are "0" followed by the branch index: branch 3 gives "03",
                    // branch 12 gives "012".
                    plotnames.Add("" + 0 + i);
                }
            }

            DA.GetData(3, ref mtitle);

            DA.GetDataList(4, lwidth);

            if (lwidth.Count == 0)
            {
                for ( int i =0; i< tree.Branches.Count; i ++)
                {
                    // Default widths grow with branch order: branch 0 gets 1, branch 1 gets 2.
                    lwidth.Add(i + 1);
                }
            }

            DA.GetDataList(5, ltypes);

            if (ltypes.Count == 0)
            {
                for (int i = 0; i < tree.Branches.Count; i++)
                {
                    // Line type 1 is R's solid line.
                    ltypes.Add(1);
                }
            }


            //pCols

            DA.GetDataList(6, pCols);
            foreach (Color col in pCols)
            {
                cols.Add(System.Drawing.ColorTranslator.ToHtml(col));
            }
            if (cols.Count == 0)
            {
                for (int i = 0; i < tree.Branches.Count; i++)
                {
                    // Without colours, every branch is black.
                    cols.Add("#000000");
                }
            }



            DA.GetData(7, ref dc);
            DA.GetData(8, ref rPath);

            // A non-empty path enables PDF output.
            if (rPath.Length > 0)
            {
                dcPdf = true;
            }

            // Backslashes become forward slashes before the path reaches R.
            rPath = rPath.Replace("\\", "/");


            REngine engine;
            try
            {
                // GetInstance returns the shared engine, so names such as mTitle and pdfPath are
                // the same symbols the histogram component sets.
                REngine.SetEnvironmentVariables();
                engine = REngine.GetInstance();
                engine.Initialize();
            }
            catch (Exception E)
            {
                // Any setup failure is replaced by this fixed message.
                throw new Exception("Please install an older version of R, R-3.4.4 or older");
            }

            CharacterVector pClors = engine.CreateCharacterVector(cols);
            engine.SetSymbol("pCols", pClors);

            CharacterVector pNams = engine.CreateCharacterVector(plotnames);
            engine.SetSymbol("pNames", pNams);


            NumericVector lWidth = engine.CreateNumericVector(lwidth);
            engine.SetSymbol("lWidth", lWidth);

            IntegerVector lTypes = engine.CreateIntegerVector(ltypes);
            engine.SetSymbol("lTypes", lTypes);

            engine.SetSymbol("mTitle", engine.CreateCharacter(mtitle));

            if (dcPdf)
            {
                engine.SetSymbol("pdfPath", engine.CreateCharacter(rPath));
                // Writes to path plus title plus ".pdf", on a 10 by 6 inch page.
                engine.Evaluate("pdf(file = paste(pdfPath, mTitle, \".pdf\", sep = \"\"), width = 10, height = 6)");
            }

            if (dc)
            {
                // Branches are drawn from last to first, so branch 0 is drawn last and lies on
                // top.
                for (int tIt = tree.Branches.Count -1; tIt >-1; tIt--)
                {
                    var thisLine = tree.Branches[tIt].Cast<GH_Number>().ToList();


                    List<double> doubles = new List<double>();
                    foreach (GH_Number dNum in thisLine)
                    {
                        doubles.Add(dNum.Value);
                    }

                    //convert the values to a List
                    List<double> listOfDoublesForR = new List<double>(doubles);

                    //create a vector
                    NumericVector vectorOfDoublesForR = engine.CreateNumericVector(listOfDoublesForR);

                    engine.SetSymbol("thisLine", vectorOfDoublesForR);//put the vector into R

                        // The first iteration opens the plot frame with the computed x and y
                        // limits; later lines are drawn into it.
                        if (tIt == tree.Branches.Count -1)
                    {
                        engine.Evaluate(" plot(0" +
                            ", ylim = c("+yaxis.T0.ToString(System.Globalization.CultureInfo.InvariantCulture) +", " +
                            yaxis.T1.ToString(System.Globalization.CultureInfo.InvariantCulture) + "),xlim = c(" +
                            xaxis.T0.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " +
                            xaxis.T1.ToString(System.Globalization.CultureInfo.InvariantCulture) + "),"+
                            "   main = mTitle)");
                    }

                        // R vectors start at 1, so branch tIt uses element tIt + 1 of each style
                        // vector; branch 0 uses pCols[1].
                        engine.Evaluate("lines(x = thisLine" +
                            ", col = pCols[" + (tIt + 1) + "]" +
                            ", lwd = lWidth["+(tIt+1)+"]" + 
                            ", lty = lTypes[" + (tIt + 1) + "])");
                }

                // The legend takes the full name, colour, width and type vectors, so its entries
                // run in branch order.
                engine.Evaluate("legend(" +
                    "x = \"topright\"" +
                    ", y = 0.5" +
                    ", bg = \"transparent\"" +
                    ", bty = \"n\"" +
                    ", legend = pNames" +
                    ", col = pCols" +
                    ", lwd = lWidth" +
                    ", lty = lTypes)");

                // Returns R's printed summary of the colour vector, with lines joined by newlines.
                engine.Evaluate("(out <- capture.output(summary(pCols)))");
                engine.Evaluate("thissum <- paste(out, collapse = \"\n\")");
                DA.SetData(0, engine.GetSymbol("thissum").AsCharacter().First());
            }

            if (dcPdf)
            {
                // Closes the PDF device whether or not anything was drawn.
                engine.Evaluate("dev.off()");
            }

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.plot;
            }
        }

        public override Guid ComponentGuid
        {
            // Fixed identifier that lets saved definitions find this component.
            get { return new Guid("{fa9401e9-a2b5-4e00-8d17-6c3d18e23b28}"); }
        }
    }
}
