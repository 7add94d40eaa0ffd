/*
 * Runs an EPANET hydraulic simulation on a network file and returns per-link and per-node results
 * as Grasshopper outputs. The constructor and both registration methods read the component's
 * labels from the HydrologyAnalysis XML metadata by position, so the XML's input and output order
 * must match the indices used here. SolveInstance checks the path, opens the project and its
 * hydraulic solver, steps the solver the requested number of times and writes a report. It then
 * reads every link and node through EPANET's one-based indices and stores them under zero-based
 * branches. Hydraulics and project are closed before the outputs are set.
 */
using System.Collections.Generic;
using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using SharedResources;
using Epanet;
using System.Linq;
using System.IO;
using System.Xml.Linq;

namespace CreateHydrologyNet
{
    public class AnalyseHydroNetComponent : GH_Component
    {
        /// <summary>
        /// Key for this component's entry in the HydrologyAnalysis metadata; the constructor and
        /// both registration methods pass it to SharedUtils.getXML.
        /// </summary>
        public static string c_id = "AnalyseHydrologyNetwork";
        /// <summary>
        /// Holds the XML element last loaded for c_id; each registration method reloads it before
        /// reading.
        /// </summary>
        public XElement meta;
        public AnalyseHydroNetComponent()
          : base("", "", "", "", "")
        {
            this.meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value + "\nv.1";
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // GH_Component's base constructor registers parameters before this class's constructor
            // body runs, so the metadata is loaded here too rather than read from the field.
            this.meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            // Inputs are taken by position: the first XML input labels the file path, the second
            // the iteration count.
            var inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddTextParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
            // The default of 1, together with the optional flag, means an unconnected input still
            // runs one hydraulic step.
            pManager.AddIntegerParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item, 1);
            pManager[1].Optional = true;
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            this.meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            var outputs = meta.Element("outputs").Elements("output").ToList();

            // Outputs 0 and 2 are trees with one branch per link or node; 1, 3 and 4 are flat
            // lists in the same element order, matching the SetData calls at the end of
            // SolveInstance.
            pManager.AddNumberParameter((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddIntegerParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddNumberParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddIntegerParameter((string)outputs[3].Attribute("name"), (string)outputs[3].Attribute("nickname"), (string)outputs[3].Attribute("description"), GH_ParamAccess.list);
            pManager.AddTextParameter((string)outputs[4].Attribute("name"), (string)outputs[4].Attribute("nickname"), (string)outputs[4].Attribute("description"), GH_ParamAccess.list);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string path = "";
            DA.GetData(0, ref path);
            // An empty or unset path ends the solve with no message and no outputs.
            if (path == null || path.Length == 0) return;
            // This adds an error message and returns, so EPANET is never opened with a bad path.
            if (!File.Exists(path) || !path.EndsWith(".inp", StringComparison.Ordinal)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please insert a valid path refering to an .inp File."); return; }

            int iterations = 1;
            DA.GetData(1, ref iterations);

            // Swaps the extension for .rpt next to the input, e.g. "net.inp" gives "net.rpt"; the
            // .inp check above guarantees a dot to cut at.
            string reportPath = path.Substring(0, path.LastIndexOf(".")) + ".rpt";
            UnsafeNativeMethods.ENopen(path, reportPath, "");

            // The hydraulic solver has to be opened and initialised before any ENrunH call.
            UnsafeNativeMethods.ENopenH();
            UnsafeNativeMethods.ENinitH(SaveOptions.None);
            // Each pass solves the current time and then advances to the next step; with
            // iterations at 0 or below the loop body never runs, so no ENrunH call is made before
            // the values below are read.
            for (int i = 0; i < iterations; i++)
            {
                int time = -1;
                int timeStep = -1;
                UnsafeNativeMethods.ENrunH(out time);
                UnsafeNativeMethods.ENnextH(out timeStep);
            }

            // Writes the report to the .rpt path handed to ENopen.
            UnsafeNativeMethods.ENreport();
       
  
            GH_Structure<GH_Number> linkValues = new GH_Structure<GH_Number>();
            List<int> linkTypes = new List<int>();

            int linkCount = 0;
            // A count of zero adds an error but does not return, so the outputs below are still
            // set, just empty.
            UnsafeNativeMethods.ENgetcount(CountType.Link, out linkCount);
            if (linkCount > 0)
            {
                for (int i = 0; i < linkCount; i++)
                {
                    // Reads six consecutive LinkValue codes starting at Flow, so each branch holds
                    // six numbers in enum order; link index i+1 lands on branch {i}, e.g. the
                    // first link fills {0}.
                    for (int j = 0; j < 6; j++)
                    {
                        float value = 0;
                        UnsafeNativeMethods.ENgetlinkvalue(i + 1, (LinkValue)(j + (int)LinkValue.Flow), out value);
                        linkValues.Append(new GH_Number(value), new GH_Path(i));
                    }
                    int type = 0;
                    Epanet.LinkType lT;
                    UnsafeNativeMethods.ENgetlinktype(i + 1, out lT);
                    // Pumps are flagged 1 and every other link type 0, giving a list parallel to
                    // the link branches.
                    if (lT == LinkType.Pump) type = 1;
                    linkTypes.Add(type);
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Pipes in Network.");
            }
  

            GH_Structure<GH_Number> nodeValues = new GH_Structure<GH_Number>();
            List<int> nodeTypes = new List<int>();
            List<string> nodeNames = new List<string>();

            // linkCount is reused here and now holds the node count.
            UnsafeNativeMethods.ENgetcount(CountType.Node, out linkCount);
            if (linkCount > 0)
            {
                for (int i = 0; i < linkCount; i++)
                {
                    // Three consecutive NodeValue codes starting at Demand make up each node's
                    // branch, again on branch {i} for node i+1.
                    for (int j = 0; j < 3; j++)
                    {
                        float value = 0;
                        UnsafeNativeMethods.ENgetnodevalue(i + 1, (NodeValue)(j + (int)NodeValue.Demand), out value);
                        nodeValues.Append(new GH_Number(value), new GH_Path(i));
                    }
                    // The native call writes the ID into this buffer, so its capacity is set
                    // before the call.
                    System.Text.StringBuilder id = new System.Text.StringBuilder(32);

                    UnsafeNativeMethods.ENgetnodeid(i + 1, id);
                    nodeNames.Add(id.ToString());

   
                    NodeType nT;
                    UnsafeNativeMethods.ENgetnodetype(i + 1, out nT);
                    // Stores the raw enum number of the node type, unlike links, which are reduced
                    // to pump or not pump.
                    nodeTypes.Add((int)nT);
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Nodes in Network.");
            }

            // Hydraulics are closed before the project; the outputs come from the managed lists
            // filled above.
            UnsafeNativeMethods.ENcloseH();
            UnsafeNativeMethods.ENclose();
            DA.SetDataTree(0, linkValues);
            DA.SetDataList(1, linkTypes);
            DA.SetDataTree(2, nodeValues);
            DA.SetDataList(3, nodeTypes);
            DA.SetDataList(4, nodeNames);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.AnalyseHydroNet;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("6ADC4035-3177-4F92-8A09-94092BAAF86A"); }
        }
    }
}
