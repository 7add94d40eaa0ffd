/*
 * Reads an EPANET network file and turns its layout into Rhino geometry: a line per link, a point
 * per node, and solids for pipes, pumps, tanks and reservoirs. Labels come from the
 * HydrologyAnalysis XML by position, so its order must match the parameter indices. SolveInstance
 * opens the project and hydraulics without running the solver, and uses each node's file
 * coordinates with its elevation as Z for every point and line end. Links become a cone for pumps
 * or a tube sized from the link diameter, and nodes become a cylinder for tanks or a shelled box
 * for reservoirs. The seven lists are set in registration order after the project closes.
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
    public class ReadHydroNetComponent : GH_Component
    {
        /// <summary>
        /// Key for this component's entry in the HydrologyAnalysis metadata, shared by the
        /// constructor and both registration methods.
        /// </summary>
        public static string c_id = "ReadHydrologyNetwork";
        /// <summary>
        /// Holds the XML element last loaded for c_id; each registration method reloads it.
        /// </summary>
        public XElement meta;
        public ReadHydroNetComponent()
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
            // The base constructor calls this before this class's constructor body runs, so the
            // metadata is fetched again here instead of relying on the field.
            this.meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            var inputs = meta.Element("inputs").Elements("input").ToList();

            pManager.AddTextParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            this.meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            var outputs = meta.Element("outputs").Elements("output").ToList();

            // Output order must match the SetDataList indices at the end of SolveInstance: lines,
            // points, node types, then pipe, pump, tank and reservoir Breps.
            pManager.AddLineParameter((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddPointParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddIntegerParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.list);
            pManager.AddBrepParameter((string)outputs[3].Attribute("name"), (string)outputs[3].Attribute("nickname"), (string)outputs[3].Attribute("description"), GH_ParamAccess.list);
            pManager.AddBrepParameter((string)outputs[4].Attribute("name"), (string)outputs[4].Attribute("nickname"), (string)outputs[4].Attribute("description"), GH_ParamAccess.list);
            pManager.AddBrepParameter((string)outputs[5].Attribute("name"), (string)outputs[5].Attribute("nickname"), (string)outputs[5].Attribute("description"), GH_ParamAccess.list);
            pManager.AddBrepParameter((string)outputs[6].Attribute("name"), (string)outputs[6].Attribute("nickname"), (string)outputs[6].Attribute("description"), GH_ParamAccess.list);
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
            // Reports an error and returns, the same as in the analysis component.
            if (!File.Exists(path) || !path.EndsWith(".inp", StringComparison.Ordinal)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Please insert a valid path refering to an .inp File."); return; }



            // The hydraulic solver is opened and initialised below but never run; every value read
            // here is a network property such as elevation, diameter or tank size.
            UnsafeNativeMethods.ENopen(path, "", "");

            UnsafeNativeMethods.ENopenH();
            UnsafeNativeMethods.ENinitH(SaveOptions.None);

            List<Line> links = new List<Line>();
            List<Point3d> nodes = new List<Point3d>();
            List<int> nodeTypes = new List<int>();

            List<Brep> pipes = new List<Brep>();
            List<Brep> pumps = new List<Brep>();
            List<Brep> tanks = new List<Brep>();
            List<Brep> reservoir = new List<Brep>();

            int linkCount = 0;
            // A zero count only adds an error, so the node pass and the output calls still run.
            UnsafeNativeMethods.ENgetcount(CountType.Link, out linkCount);
            if (linkCount > 0)
            {
                for (int i = 0; i < linkCount; i++)
                {
                    int FNode = -1;
                    int TNode = -1;

                    // ENgetlinknodes yields one-based node indices, which feed straight into the
                    // coordinate and elevation calls.
                    UnsafeNativeMethods.ENgetlinknodes(i + 1, out FNode, out TNode);
                    float x0; float y0;
                    UnsafeNativeMethods.ENgetcoord(FNode, out x0, out y0);
                    // Elevation becomes Z, so each line follows the network's height between its
                    // two nodes.
                    float z0 = 0;
                    UnsafeNativeMethods.ENgetnodevalue(FNode, NodeValue.Elevation, out z0);


                    float x1; float y1;
                    UnsafeNativeMethods.ENgetcoord(TNode, out x1, out y1);
                    float z1 = 0;
                    UnsafeNativeMethods.ENgetnodevalue(TNode, NodeValue.Elevation, out z1);


                    LinkType linkType;
                    UnsafeNativeMethods.ENgetlinktype(i + 1, out linkType);

          
                    // Every link gets a line whatever its type, so links stays aligned with
                    // EPANET's link order, while pipes and pumps hold only their own kind and are
                    // not index-aligned with links.
                    Line l = new Line(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1));
                    
                    links.Add(l);

                    if (linkType == LinkType.Pump)
                    {
                        Plane p = new Plane();
                        // The cone's plane sits at the higher end and its normal points toward the
                        // lower end; equal elevations choose the To end. E.g. From at z 5 and To
                        // at z 2 puts the plane at From with the link direction as normal.
                        if (z0 <= z1) p = new Plane(l.To, -l.Direction);
                        else p = new Plane(l.From, l.Direction);

                        // Height is the full link length and the radius a quarter of it, e.g. a
                        // 10-unit link gives a radius of 2.5; the cone is capped.
                        Cone ppip = new Cone(p,l.Length, 0.25*l.Length);
                        pumps.Add(Brep.CreateFromCone(ppip,true));

                    }
                    else
                    {
                        float diam;
                        // Radius is diam / 1000 / 2, e.g. a diameter of 300 gives a tube radius of
                        // 0.15. Brep.CreatePipe returns an array, so one link can add more than
                        // one Brep to pipes.
                        UnsafeNativeMethods.ENgetlinkvalue(i + 1, LinkValue.Diameter, out diam);
                        pipes.AddRange(Brep.CreatePipe(l.ToNurbsCurve(), (diam / 1000d) / 2d, false, PipeCapMode.Round, true, 0.001, 0.001));
                    }         
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Pipes in Network.");
            }


            // linkCount is reused here and now holds the node count.
            UnsafeNativeMethods.ENgetcount(CountType.Node, out linkCount);
            if (linkCount > 0)
            {
                for (int i = 0; i < linkCount; i++)
                {
                    float x1; float y1;
                    // Nodes are read in EPANET's one-based order, so nodes[i] and nodeTypes[i]
                    // describe node i+1.
                    UnsafeNativeMethods.ENgetcoord(i + 1, out x1, out y1);

                    float z1 = 0;
                    UnsafeNativeMethods.ENgetnodevalue(i+1, NodeValue.Elevation, out z1);
             
                    NodeType nodeType;
                    UnsafeNativeMethods.ENgetnodetype(i + 1, out nodeType);

                    Point3d cP = new Point3d(x1, y1, z1);
                    if(nodeType == NodeType.Tank)
                    {
                        float diameter;
                        UnsafeNativeMethods.ENgetnodevalue(i + 1, NodeValue.TankDiam, out diameter);

                        float height;
                        UnsafeNativeMethods.ENgetnodevalue(i + 1, NodeValue.MaxLevel, out height);
                        // The base circle sits at the node point with radius half the tank
                        // diameter, and the height is MaxLevel; the cylinder is capped at both
                        // ends.
                        Cylinder c = new Cylinder(new Circle(cP, diameter/2),height);

                        tanks.Add(Brep.CreateFromCylinder(c, true, true));
                    }else if (nodeType == NodeType.Reservoir)
                    {
                        // A box 4 wide and 4 deep centred on the node and rising 2 above it, sized
                        // by fixed numbers rather than any node value.
                        Box b = new Box(new Plane(cP, new Vector3d(0,0,1)), new Interval(-2, 2), new Interval(-2, 2), new Interval(0, 2));
                        // Hollows the box into a 0.2-thick shell with face index 5 removed, at
                        // tolerance 0.01; all returned Breps are added.
                        Brep[] reservoirI = Brep.CreateShell(b.ToBrep(), new int[] { 5 }, 0.2, 0.01);
                        reservoir.AddRange(reservoirI);
                    }

                    // Every node is added here whatever its type, so tanks and reservoirs also
                    // appear as points and node types.
                    nodes.Add(cP);
                    nodeTypes.Add((int)nodeType);
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Not enough Nodes in Network.");
            }

            // Hydraulics are closed before the project; the outputs are set from the managed lists
            // built above.
            UnsafeNativeMethods.ENcloseH();
            UnsafeNativeMethods.ENclose();
            DA.SetDataList(0, links);
            DA.SetDataList(1, nodes);
            DA.SetDataList(2, nodeTypes);
            DA.SetDataList(3, pipes);
            DA.SetDataList(4, pumps);
            DA.SetDataList(5, tanks);
            DA.SetDataList(6, reservoir);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.ReadHydroNet;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("963bb1f4-7bd8-4e84-a952-8ac08f093ffc"); }
        }
    }
}
