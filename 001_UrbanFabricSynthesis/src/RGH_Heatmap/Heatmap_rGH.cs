/*
 * Draws a heatmap of one or two Grasshopper number trees in an embedded R session through R.NET,
 * and returns correlation tables as text trees. The constructor and both registration methods read
 * this component's labels and parameter names from an XML metadata element. SolveInstance reads
 * its inputs first. It then picks correlation mode when the second tree has any branch, and sends
 * each tree to R one branch at a time as columns. After that it evaluates a fixed sequence of R
 * statements whose variables depend on one another, and reads the results back through t0, t1,
 * t0_P and a printed summary. The second class reports assembly information taken from
 * SharedUtils.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CPlan.Optimization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using RDotNet;
using Rhino.Geometry;
using SharedResources;


namespace RGH_Heatmap
{
    public class RGHHeatmapComponent : GH_Component
    {
        /// <summary>
        /// Passed to getXML together with "mineR" to pick this component's metadata block.
        /// </summary>
        public static string c_id = "Heat";
        /// <summary>
        /// Reassigned by each registration method, which re-read the XML instead of relying on the
        /// constructor's copy.
        /// </summary>
        public XElement meta;

        public RGHHeatmapComponent()
          : base("", "", "", "", "")
        {
            // Each construction adds one more AssemblyResolve handler, so assembly lookups that
            // fail go through SharedUtils.resolve.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => SharedResources.SharedUtils.resolve(sender, args);
            // Element(...).Value throws a NullReferenceException if any of these elements is
            // absent, so the metadata must contain name, nickname, description, category and
            // subCategory.
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            //Dynamic metadata
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.mineR.2";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            List < XElement> inps = meta.Element("inputs").Elements("input").ToList();
            // Input slots do not follow XML order. Slot 0 uses inps[1], slot 2 uses inps[10], and
            // slot 9 uses inps[0], so the XML needs at least 11 input elements in this exact
            // order. SolveInstance reads slots by position: 0 and 1 are trees, 2 is the colour
            // range, 3 and 4 are labels, 5 to 7 are titles, 8 is the image size, 9 is the run
            // toggle and 10 is the folder.
            pManager.AddNumberParameter((string)inps[1].Attribute("name"), (string)inps[1].Attribute("nickname"), (string)inps[1].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)inps[2].Attribute("name"), (string)inps[2].Attribute("nickname"), (string)inps[2].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddIntervalParameter((string)inps[10].Attribute("name"), (string)inps[10].Attribute("nickname"), (string)inps[10].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inps[3].Attribute("name"), (string)inps[3].Attribute("nickname"), (string)inps[3].Attribute("description"), GH_ParamAccess.list);
            pManager.AddTextParameter((string)inps[4].Attribute("name"), (string)inps[4].Attribute("nickname"), (string)inps[4].Attribute("description"), GH_ParamAccess.list);
            pManager.AddTextParameter((string)inps[5].Attribute("name"), (string)inps[5].Attribute("nickname"), (string)inps[5].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inps[6].Attribute("name"), (string)inps[6].Attribute("nickname"), (string)inps[6].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inps[7].Attribute("name"), (string)inps[7].Attribute("nickname"), (string)inps[7].Attribute("description"), GH_ParamAccess.item);
            pManager.AddIntervalParameter((string)inps[8].Attribute("name"), (string)inps[8].Attribute("nickname"), (string)inps[8].Attribute("description"), GH_ParamAccess.item);
            pManager.AddBooleanParameter((string)inps[0].Attribute("name"), (string)inps[0].Attribute("nickname"), (string)inps[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddTextParameter((string)inps[9].Attribute("name"), (string)inps[9].Attribute("nickname"), (string)inps[9].Attribute("description"), GH_ParamAccess.item);
            //Optional inputs
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[8].Optional = true;
            pManager[7].Optional = true;
            pManager[9].Optional = true;
            pManager[10].Optional = true;

        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("mineR", c_id);
            List<XElement> outps = meta.Element("outputs").Elements("output").ToList();
            // Outputs 0 to 2 receive the Pearson, Spearman and P-value tables as trees, and output
            // 3 receives a single summary string.
            pManager.AddTextParameter((string)outps[0].Attribute("name"), (string)outps[0].Attribute("nickname"), (string)outps[0].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddTextParameter((string)outps[1].Attribute("name"), (string)outps[1].Attribute("nickname"), (string)outps[1].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddTextParameter((string)outps[2].Attribute("name"), (string)outps[2].Attribute("nickname"), (string)outps[2].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddTextParameter((string)outps[3].Attribute("name"), (string)outps[3].Attribute("nickname"), (string)outps[3].Attribute("description"), GH_ParamAccess.item);
        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added in front of a
        /// quote is not doubled again. For example, a"b\c becomes a\"b\\c. A null value becomes an
        /// empty string. Every user string placed inside an R string literal passes through here.
        /// </summary>
        private static string EscapeR(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool RUN = false;
            bool save = false;
            bool inverse = false;
            GH_Structure<GH_Number> dataIn = new GH_Structure<GH_Number>();
            bool corr = false;
            GH_Structure<GH_Number> dataIn2 = new GH_Structure<GH_Number>();
            List<string> names = new List<string>();
            List<string> names2 = new List<string>();
            string title = "Main Tile";
            string xLabel = "X Tile";
            string yLabel = "Y Tile";
            // T0 is the PNG width and T1 its height. These defaults stay in place unless input 8
            // supplies another interval.
            Interval file_size = new Interval(4000, 2000);
            // Used only if input 2 actually supplies an interval. Otherwise bar stays false and
            // this range is ignored.
            Interval fixedColorBar = new Interval(-1,1);
            bool bar = false;
            string path = "";

            DA.GetDataTree(0, out dataIn);
            DA.GetDataTree(1, out dataIn2);
            // Correlation mode depends only on whether the second tree has any branch.
            if (dataIn2.PathCount > 0)
            {
                corr = true;
                Message = "Correlataion mode";
            }
            else
            {
                Message = "Visualization mode";
            }
            if (DA.GetData(2, ref fixedColorBar))
            {
                // A reversed interval such as (1,-1) sets inverse. This flips the palette and
                // swaps the break order, so the breaks sequence still runs from -1 to 1. Inverse
                // is only ever set together with bar.
                if (fixedColorBar.T0>fixedColorBar.T1)
                {
                    inverse = true;
                }
                bar = true;
            }
            DA.GetDataList(3, names);
            DA.GetDataList(4, names2);
            DA.GetData(5, ref title);
            DA.GetData(6, ref xLabel);
            DA.GetData(7, ref yLabel);
            DA.GetData(8, ref file_size);
            // A supplied width of 0 requests automatic sizing at 100 pixels per branch. For
            // example, 3 branches of 5 values in visualization mode give a width of 300 and a
            // height of 100*15/3 = 500, computed with integer division. In correlation mode the
            // height is 100 per branch of the second tree.
            if (file_size.T0==0)
            {
                file_size.T0 = 100 * dataIn.PathCount;
                if (corr)
                {
                    file_size.T1 = 100 * dataIn2.PathCount;
                }
                else
                {
                    file_size.T1 = 100 * dataIn.DataCount/dataIn.PathCount;
                }
            }
            DA.GetData(9, ref RUN);
            DA.GetData(10, ref path);
            // An empty folder leaves save false, so png() and dev.off() are skipped. A non-empty
            // folder makes the plot be written to a file.
            if (path.Length<1)
            {
               path = Path.GetTempPath();
            }
            else
            {
                save = true;
            }
            // Forward slashes keep the path valid inside an R string literal. The folder is
            // concatenated directly with the title, so it must end with a separator: C:/out/ plus
            // Main Tile gives C:/out/Main Tile.png.
            path = path.Replace(@"\",@"/");
            RDotNet.REngine engine = null;
            try
            {
                // The engine is initialized before RUN is checked, so R must load even when
                // nothing is run. Any failure here is replaced by one generic exception.
                RDotNet.REngine.SetEnvironmentVariables();
                engine = RDotNet.REngine.GetInstance();
                engine.Initialize();
            }
            catch (Exception)
            {
                throw new Exception("Please install an older version of R, R-3.4.4 or older");
            }
            // When RUN is false no R code is evaluated and no output is set.
            if (RUN)
            {
                //ADD DATA TO R FROM C#
                for (int i=0;i<dataIn.PathCount;i++)
                {
                    // Each branch becomes one R column and each item index becomes a row. For
                    // example, 3 branches of 5 values give a 5-by-3 xdf.
                    IList<GH_Number> lst1 = dataIn.get_Branch(i).Cast<GH_Number>().ToList();
                    List<double> lst = new List<double>();
                    for (int k = 0; k < lst1.Count; k++)
                    {
                        GH_Number number = lst1[k];
                        lst.Add(number.Value);
                    }
                    List<double> vals = new List<double>(lst);
                    var numValues = engine.CreateNumericVector(vals);
                    // The vector is passed as a one-column matrix, so data.frame(xVals) adds
                    // exactly one column per branch.
                    engine.SetSymbol("xVals", numValues.AsNumericMatrix());
                    if (i==0)
                    {
                        // The first branch creates xdf and later branches are bound on with cbind.
                        // The loop must therefore run in branch order, and that order becomes the
                        // column order.
                        engine.Evaluate("xdf = data.frame(xVals)");
                    }
                    else
                    {
                        engine.Evaluate("xdf = cbind(xdf, data.frame(xVals))");
                    }
                    
                }
                engine.Evaluate("xd = data.frame(xdf)");
                
                // Row labels are the supplied names. Otherwise they are the sequence 1 to the row
                // count of xd.
                if (names.Count>0)
                {
                    var charVector = engine.CreateCharacterVector(names);
                    engine.SetSymbol("xn", charVector);
                }
                else
                {
                    engine.Evaluate("xn = c(seq(dim.data.frame(xd)[1]))");
                }
                
                // Converts xd to a numeric matrix with one column per branch. This is the form
                // used by heatmap.2 and by cor and rcorr below.
                engine.Evaluate("xd = sapply(xd, as.numeric)");
                if (corr)
                {
                    // Hmisc supplies rcorr. It is installed with wget only if require fails to
                    // load it.
                    engine.Evaluate("if(!require(\"Hmisc\")) install.packages(\"Hmisc\",dependencies = TRUE, repos = getOption(\"repos\"), method = \"wget\")");

                    for (int i = 0; i < dataIn2.PathCount; i++)
                    {
                        IList<GH_Number> lst1 = dataIn2.get_Branch(i).Cast<GH_Number>().ToList();
                        List<double> lst = new List<double>();
                        for (int k = 0; k < lst1.Count; k++)
                        {
                            GH_Number number = lst1[k];
                            lst.Add(number.Value);
                        }
                        List<double> vals = new List<double>(lst);
                        var numValues = engine.CreateNumericVector(vals);
                        // Unlike xVals, this is set as a plain vector, and data.frame still turns
                        // it into one column per branch.
                        engine.SetSymbol("yVals", numValues);
                        if (i == 0)
                        {
                            engine.Evaluate("ydf = data.frame(yVals)");
                        }
                        else
                        {
                            engine.Evaluate("ydf = cbind(ydf, data.frame(yVals))");
                        }

                    }
                    engine.Evaluate("yd = as.matrix(ydf)");
                    // rcorr binds xd and yd into one matrix, so test_Pe1$P is square over all
                    // columns of both. In contrast, cor(xd, yd) returns only the block with xd
                    // columns as rows and yd columns as columns.
                    engine.Evaluate("test_Pe1 = rcorr(xd, yd,type=\"pearson\")");
                    engine.Evaluate("test_Pe = cor(xd, yd, method = \"pearson\")");
                    engine.Evaluate("test_sp = cor(xd, yd, method = \"spearman\")");
                    // The Pearson and Spearman tables and the P-values are rounded to two decimals
                    // before they are plotted or output.
                    engine.Evaluate("t0_P = round(test_Pe1$P, digits = 2)");
                    engine.Evaluate("t0 = round(test_Pe, digits = 2)");
                    engine.Evaluate("t1 = round(test_sp, digits = 2)");
                    engine.Evaluate("t0 = as.matrix(t0)");
                    engine.Evaluate("t1 = as.matrix(t1)");
                    engine.Evaluate("t0_P = as.matrix(t0_P)");
                    // These index sets cut the P matrix down to the same shape as t0. For example,
                    // 3 columns in xd and 2 in yd give a 5-by-5 P, xxx = 1:3 and yyy = 4:5, which
                    // keeps a 3-by-2 block.
                    engine.Evaluate("xxx = c(1:ncol(xd))");
                    engine.Evaluate("yyy =  c((ncol(xd)+1):(ncol(yd)+ncol(xd)))");
                    engine.Evaluate("t0_P = t0_P[xxx, yyy]");
                }

                //ADD LABELS FOR THE ROWS AND COLUMNS
                if (names2.Count>0)
                {
                    // Column labels are the supplied names. Otherwise they are a 1-based sequence
                    // taken from R dimensions of yd in correlation mode, or of xd otherwise.
                    var charVector2 = engine.CreateCharacterVector(names2);
                    engine.SetSymbol("yn", charVector2);

                }
                else
                {
                    if (corr)
                    {
                        engine.Evaluate("yn = c(seq(dim.data.frame(yd)[1]))");

                    }
                    else
                    {
                        engine.Evaluate("yn = c(seq(dim.data.frame(xd)[2]))");
                    }
                }
                //CREATE A COLOR BARAND OPEN A PNG FILE
                engine.Evaluate("if(!require(\"gplots\")) install.packages(\"gplots\", repos = getOption(\"repos\"), method = \"wget\")");
                engine.Evaluate("if(!require(\"png\")) install.packages(\"png\", repos = getOption(\"repos\"), method = \"wget\")");
                engine.Evaluate("library(gplots)");
                engine.Evaluate("library(png)");
                if (inverse)
                {
                    // 100 colours need exactly 101 breaks, which is why the fixed-range calls
                    // below use length.out=101. The inverse palette runs from red to blue instead
                    // of blue to red.
                    engine.Evaluate("ColPal = colorRampPalette(c(\"red\", \"yellow\", \"cyan\",\"blue\"))(n = 100)");
                }
                else
                {
                    engine.Evaluate("ColPal = colorRampPalette(c(\"blue\", \"cyan\", \"yellow\", \"red\"))(n = 100)");
                }
                
                if (save)
                {
                    // InvariantCulture keeps a dot as the decimal separator, so the numbers stay
                    // valid R syntax under any system locale.
                    engine.Evaluate("png(filename = \"" + EscapeR(path + title) + ".png\", width = " + file_size.T0.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", height =" + file_size.T1.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");
                }
                
                // There are four cases. Correlation mode without a fixed range plots t0 with
                // breaks from -1 to 1. A normal fixed range plots xd from T0 to T1. A reversed
                // range plots xd from T1 to T0. The last branch is only reached in visualization
                // mode with no range and lets heatmap.2 choose its own breaks. In correlation mode
                // with a range, xd is plotted, not t0.
                if (corr&&!bar && !inverse)
                {
                    // cellnote writes each cell's value on the map. Rowv=F, Colv=F and dendrogram
                    // none keep rows and columns in input order instead of reordering them by
                    // clustering.
                    engine.Evaluate("htmp <- heatmap.2(t0, keysize = 1, key.ylab = NA, key.title = NULL, key.ytickfun = NULL, density.info=\"none\", cellnote =  t0,  notecol = \"black\", main = \"" + EscapeR(title) + "\",xlab = \"" + EscapeR(xLabel) + "\",ylab = \"" + EscapeR(yLabel) + "\", labRow = xn, labCol = yn, dendrogram = \"none\",Rowv = F, Colv = F, trace = \"none\",  key = T, col = ColPal, margins = c(5,5),breaks=seq(-1,1,length.out=101))");

                }
                else if (bar && !inverse)
                {
                    engine.Evaluate("htmp <- heatmap.2(xd, keysize = 1, key.ylab = NA, key.title = NULL, key.ytickfun = NULL, density.info=\"none\", cellnote =  xd,  notecol = \"black\", main = \"" + EscapeR(title) + "\",xlab = \"" + EscapeR(xLabel) + "\",ylab = \"" + EscapeR(yLabel) + "\", labRow = xn, labCol = yn, dendrogram = \"none\",Rowv = F, Colv = F, trace = \"none\",  key = T, col = ColPal, margins = c(5,5),breaks=seq(" + fixedColorBar.T0.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + fixedColorBar.T1.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",length.out=101))");
                    
                }
                else if (bar && inverse != false)
                {
                    engine.Evaluate("htmp <- heatmap.2(xd, keysize = 1, key.ylab = NA, key.title = NULL, key.ytickfun = NULL, density.info=\"none\", cellnote =  xd,  notecol = \"black\", main = \"" + EscapeR(title) + "\",xlab = \"" + EscapeR(xLabel) + "\",ylab = \"" + EscapeR(yLabel) + "\", labRow = xn, labCol = yn, dendrogram = \"none\",Rowv = F, Colv = F, trace = \"none\",  key = T, col = ColPal, margins = c(5,5),breaks=seq(" + fixedColorBar.T1.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + fixedColorBar.T0.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",length.out=101))");

                }
                else
                {
                    engine.Evaluate("htmp <- heatmap.2(xd, keysize = 1, key.ylab = NA, key.title = NULL, key.ytickfun = NULL, density.info=\"none\", cellnote =  xd,  notecol = \"black\", main = \"" + EscapeR(title) + "\",xlab = \"" + EscapeR(xLabel) + "\",ylab = \"" + EscapeR(yLabel) + "\", labRow = xn, labCol = yn, dendrogram = \"none\",Rowv = F, Colv = F, trace = \"none\",  key = T, col = ColPal, margins = c(5,5))");

                }
                if (save)
                {
                    // Closes the PNG device opened above, which completes the file.
                    engine.Evaluate("dev.off()");
                }
                
                
                if (corr)
                {
                    // Converted to data frames so that AsDataFrame can read them back below.
                    engine.Evaluate("t0 = as.data.frame(t0)");
                    engine.Evaluate("t1 = as.data.frame(t1)");
                    engine.Evaluate("t0_P = as.data.frame(t0_P)");
                }

                // Each R column becomes branch {i} and each row becomes item j. A 3-by-2 t0 gives
                // branches {0} and {1} with 3 items each. If t0 cannot be read, the catch writes
                // one error string at {0}.
                GH_Structure<GH_String> output = new GH_Structure<GH_String>();
                try
                {
                    var allsheets = engine.GetSymbol("t0").AsDataFrame();
                    var cc = allsheets.ColumnCount;
                    var rc = allsheets.RowCount;
                    for (int i = 0; i < cc; i++)
                    {
                        for (int j = 0; j < rc; j++)
                        {
                            output.Insert(new GH_String(allsheets[j, i].ToString()), new GH_Path(i), j);
                        }
                    }
                    DA.SetDataTree(0, output);
                }
                catch
                {
                    output.Insert(new GH_String("Error in pearson test "), new GH_Path(0), 0);
                    DA.SetDataTree(0, output);
                }
                GH_Structure<GH_String> output1 = new GH_Structure<GH_String>();
                try
                {
                    // The same column-to-branch layout as above, applied to the Spearman table for
                    // output 1.
                    var allsheets = engine.GetSymbol("t1").AsDataFrame();
                    var cc = allsheets.ColumnCount;
                    var rc = allsheets.RowCount;
                    for (int i = 0; i < cc; i++)
                    {
                        for (int j = 0; j < rc; j++)
                        {
                            output1.Insert(new GH_String(allsheets[j, i].ToString()), new GH_Path(i), j);
                        }
                    }
                    DA.SetDataTree(1, output1);
                }
                catch
                {
                    output1.Insert(new GH_String("Error in spearman test "), new GH_Path(0), 0);
                    DA.SetDataTree(1, output1);
                }
                GH_Structure<GH_String> output2 = new GH_Structure<GH_String>();
                try
                {
                    // The same layout again, applied to the P-value block for output 2.
                    var allsheets = engine.GetSymbol("t0_P").AsDataFrame();
                    var cc = allsheets.ColumnCount;
                    var rc = allsheets.RowCount;
                    for (int i = 0; i < cc; i++)
                    {
                        for (int j = 0; j < rc; j++)
                        {
                            output2.Insert(new GH_String(allsheets[j, i].ToString()), new GH_Path(i), j);
                        }
                    }
                    DA.SetDataTree(2, output2);
                }
                catch
                {
                    output2.Insert(new GH_String("Error in P-Value for Pearson test "), new GH_Path(0), 0);
                    DA.SetDataTree(2, output2);
                }
                try
                {
                    // capture.output returns the printed rcorr result as lines, and paste joins
                    // them with newlines into thissum. Output 3 takes the first element of that
                    // character vector.
                    engine.Evaluate("(out <- capture.output(print(test_Pe1)))");
                    engine.Evaluate("thissum <- paste(out, collapse = \"\n\")");
                    DA.SetData(3, engine.GetSymbol("thissum").AsCharacter().First());
                }
                catch
                {
                    DA.SetData(3, "Error in Getting the summary");
                }
            }
        }

        /// <summary>
        /// The icon is taken from the SharedResources bitmap resources.
        /// </summary>
        protected override System.Drawing.Bitmap Icon {
            get {return SharedResources.Properties.Resources.heatm; }
        }

        /// <summary>
        /// Grasshopper identifies this component in saved definitions by this id, so changing it
        /// would stop existing files from finding the component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{9b5e06fd-5ee7-4412-99c6-a8d22275db34}"); }
        }
    }
    /// <summary>
    /// Every property reads its value from SharedUtils, so the plug-in name, icon, description, id,
    /// authors and version are all kept there.
    /// </summary>
    public class RGH_HeatmapInfo : GH_AssemblyInfo
    {
        public override string Name
        {
            get { return SharedUtils.AssemblyName; }
        }
        public override System.Drawing.Bitmap Icon
        {
            get { return SharedUtils.AssemblyIcon; }
        }

        public override string Description
        {
            get { return SharedUtils.AssemblyDescription; }
        }
        public override Guid Id
        {
            get { return SharedUtils.AssemblyGuid; }
        }

        public override string AuthorName
        {
            get { return SharedUtils.AssemblyAuthors; }
        }
        public override string AuthorContact
        {
            get { return SharedUtils.AssemblyContacts; }
        }

        /// <summary>
        /// The version string comes from SharedUtils.TimeVersion rather than from a literal in this
        /// class.
        /// </summary>
        public override string Version
        {
            get { return SharedUtils.TimeVersion; }
        }
    }

}
