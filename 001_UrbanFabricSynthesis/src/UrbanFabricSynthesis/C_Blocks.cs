using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CPlan.Geometry;
using OpenTK;


namespace UrbanFabricSynthesis
{

    public partial class C_Blocks : GH_Component
    {
        public XElement meta;
        /// <summary>
        /// Initializes a new instance of the C_Blocks class.
        /// </summary>
        public C_Blocks()
            : base("", "", "", "", "")
        {
            // The resolver is attached on every construction, so each new instance adds another
            // handler to the application domain.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            meta = SharedResources.SharedUtils.getXML( "Utilities", "Blocks");
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value;
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("Utilities", "Blocks");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
            // Input 0 is read as a single generic item; the order of registration must match the
            // index order of the XML inputs list.
            pManager.AddGenericParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddCurveParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.list);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("Utilities", "Blocks");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();
            // Output indices 0 and 1 are what SolveInstance writes to, so reordering registrations
            // here breaks the output wiring.
            pManager.Register_CurveParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"));
            pManager.Register_GenericParam((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"));
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            List<Line2D> segments = new List<Line2D>();

            List<Curve> curves2 = new List<Curve>();
            // When input 1 holds no data, neither output is set and the component produces
            // nothing.
            if (DA.GetDataList(1, curves2))
            {



                foreach (Curve c in curves2)
                {
                    // Only exact LineCurve instances are kept; polylines, arcs, subclasses and
                    // null entries are dropped without warning, so segment indices count only
                    // accepted lines.
                    if (c != null && c.GetType() == typeof(LineCurve))
                    {

                        Line l = ((LineCurve)c).Line;
                        // Z coordinates are discarded here, so blocks are found in plan view and
                        // every output point sits at Z = 0.
                        Line2D line = new Line2D(l.FromX, l.FromY, l.ToX, l.ToY);
                        segments.Add(line);

                    }

                }

                // Sorting by area yields largest-first, and ToDictionary keeps that insertion
                // order in practice; keys and their bounding segment lists stay paired because
                // both are rebuilt from this one dictionary.
                Dictionary<Poly2D, List<Tuple<int, int>>> output = CreateBlocks(DA, segments).OrderByDescending(keyValue => keyValue.Key.Area).ToDictionary(pair => pair.Key, pair => pair.Value); //sort by area

                var keys = output.Keys.ToList();
                List<PolylineCurve> plotCurves = new List<PolylineCurve>();
                List<List<Tuple<int, int>>> boundaryMatch = new List<List<Tuple<int, int>>>();



                foreach (Poly2D p in keys)
                {

                    List<Point3d> rhinoPoints = new List<Point3d>();
                    for (int i = 0; i < p.PointsFirstLoop.Length; i++)
                    {
                        Vector2d pt = p.PointsFirstLoop[i];
                        rhinoPoints.Add(new Point3d(pt.X, pt.Y, 0));
                    }

                    // The first point is appended again to close the polyline; a block whose first
                    // loop has no points would throw here.
                    Vector2d pt2 = p.PointsFirstLoop[0];
                    rhinoPoints.Add(new Point3d(pt2.X, pt2.Y, 0));

                   
                    PolylineCurve plotSegment = new PolylineCurve(rhinoPoints);
                    plotCurves.Add(plotSegment);
                    // Output 1 is aligned with output 0 by index, so block i is bounded by the
                    // segment references in boundaryMatch[i].
                    boundaryMatch.Add(output[p]);

                }

                DA.SetDataList(0, plotCurves);
                DA.SetDataList(1, boundaryMatch);


            }
            



        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.polygon_3;
            }
        }

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved definitions locate this component by this Guid, so it must stay fixed.
            get { return new Guid("d20e1d55-2e84-4a29-9bb1-f0b67f511cef"); }
        }
    }
}
