/*
 * Turns a boundary curve and a CustomizedParameters object into parcel outlines. The boundary is
 * converted to a Poly2D and handed with the parameters to STreeExtended. Each leaf of the
 * resulting tree is then converted back into a closed Rhino polyline at z = 0. Labels and
 * categories come from the "RevisedSlicingT" metadata entry, using the same
 * load-again-in-each-registration pattern as the parameter component.
 */
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Rhino.Geometry;
using UrbanFabricSynthesis.SynthesisTreeEssentials;
using OpenTK;
using CPlan.Geometry;
using Rhino;
using CPlan.Geometry.NetRhino.PolyCompatibility;

namespace UrbanFabricSynthesis
{
    public class C_RsTree : GH_Component
    {
        public XElement meta;
        public C_RsTree()
          : base("","","","","")
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "RevisedSlicingT");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Reloaded because the base constructor registers parameters before the constructor
            // body has set meta.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "RevisedSlicingT");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
#region Inputs
            pManager.AddGenericParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.item);
            // Input 1 takes a single curve, which must be a polyline to be used as the region.
            pManager.AddCurveParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.item);
#endregion
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "RevisedSlicingT");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();
#region outputs
            pManager.Register_CurveParam(outputs[0].Attribute("name").Value, outputs[0].Attribute("nickname").Value, outputs[0].Attribute("description").Value, GH_ParamAccess.item);
#endregion

        }
        #region solveInstance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RsTreeGeneration(DA);
        }
        #endregion
        void RsTreeGeneration(IGH_DataAccess DA)
        {
            Initialize(DA);
        }
        void Initialize(IGH_DataAccess DA)
        {
            // A default instance gives the ref call a target; the connected parameters object
            // replaces it.
            CustomizedParameters CP_in = new CustomizedParameters();
            //input param
            DA.GetData(0, ref CP_in);
            Curve CurveOnPlane = null;
            // If no curve arrives, or it is not a polyline, region stays an empty Poly2D and the
            // tree is still built from it.
            Poly2D region = new Poly2D();
            List<Tuple<int, int>> adjacency = new List<Tuple<int, int>>(); //in case of given set of parcels
            Polyline polyline = new Polyline();
            // The && short-circuits, so the polyline conversion is attempted only after a curve
            // was actually read.
            if (DA.GetData(1, ref CurveOnPlane) && CurveOnPlane.TryGetPolyline(out polyline))
            {
                PolylineCurve curve = new PolylineCurve(polyline);
                List<OpenTK.Vector2d> vectors = new List<OpenTK.Vector2d>();
                // The loop stops one point short because a closed polyline repeats its first point
                // at the end. A square has 5 points and yields 4 vertices. Z values are dropped.
                for (int i = 0; i < curve.PointCount - 1; i++)
                {
                    var point = curve.Point(i);
                    vectors.Add(new OpenTK.Vector2d(point.X, point.Y));
                }
                region = new Poly2D(vectors.ToArray());
            }
            STreeExtended tree = new STreeExtended(region, CP_in);
            List<PolylineCurve> parcel_out = new List<PolylineCurve>();
            // Only leaves are output, and each leaf region becomes one parcel.
            List<STreeNode> _leaves = tree.Leaves;
            foreach (STreeNode node in _leaves)
            {
                List<Point3d> pol = new List<Point3d>();
                for (int i = 0; i < node.Region.Vertices.Length; i++)
                {
                    OpenTK.Vector2d vertex = node.Region.Vertices[i];
                    pol.Add(new Rhino.Geometry.Point3d(vertex.X, vertex.Y,0));
                }
                // The first vertex is appended again to close the outline, so a 3-vertex leaf
                // gives a 4-point closed curve. Vertices[0] requires every leaf to have at least
                // one vertex.
                OpenTK.Vector2d first_vertex = node.Region.Vertices[0];
                pol.Add(new Rhino.Geometry.Point3d(first_vertex.X, first_vertex.Y, 0));
                PolylineCurve polyline_s = new PolylineCurve(pol);
                parcel_out.Add(polyline_s);
            }
            // The whole parcel list is written to output 0 in one call.
            DA.SetDataList(0, parcel_out);
        }
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.C_RsTree;
            }
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("735e317c-d59a-4f92-9101-50d3fa690e90"); }
        }

    }
}
