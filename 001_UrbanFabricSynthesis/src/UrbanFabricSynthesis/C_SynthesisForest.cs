/*
 * Builds a synthesis forest from a CustomizedParameters object, a boundary curve and a list of
 * axis curves, and outputs the forest's edges as Rhino lines. The boundary becomes a Poly2D, and
 * each axis curve is reduced to a straight Line2D between its end points. SynthesisForest receives
 * all three, and its SynthesisForestGeometry graph is then walked edge by edge. Labels come from
 * the "C_SynthesisF" metadata entry. Nothing is written unless the axis list input yields data.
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
using QuickGraph;
using System.Collections.Concurrent;

namespace UrbanFabricSynthesis
{
    public class C_SynthesisForest : GH_Component
    {

        public XElement meta;

        public C_SynthesisForest()
          : base("", "", "", "", "")
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "C_SynthesisF");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value + "\nv.";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.C_SynthesisForest;
            }
        }

        public override Guid ComponentGuid
        {
            // Saved definitions locate this component by this GUID, so it must not change.
            get { return new Guid("{E3D15BF6-FFEC-42FD-AF5D-FE5B99626CEA}"); }
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Reloaded because the base constructor registers parameters before the constructor
            // body has set meta.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "C_SynthesisF");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
            #region Inputs
            pManager.AddGenericParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.item);
            pManager.AddCurveParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.item);
            // The third input uses list access, so all connected axis curves arrive in a single
            // GetDataList call.
            pManager.AddCurveParameter(inputs[2].Attribute("name").Value, inputs[2].Attribute("nickname").Value, inputs[2].Attribute("description").Value, GH_ParamAccess.list);

            #endregion
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "C_SynthesisF");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();
#region outputs
            // Output 0 carries the forest's edges as lines.
            pManager.Register_GeometryParam(outputs[0].Attribute("name").Value, outputs[0].Attribute("nickname").Value, outputs[0].Attribute("description").Value, GH_ParamAccess.item);
            pManager.Register_GenericParam(outputs[1].Attribute("name").Value, outputs[1].Attribute("nickname").Value, outputs[1].Attribute("description").Value, GH_ParamAccess.item);
#endregion

        
        }
        #region solveInstance
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            UrbanFabricsGeneration(DA);
        }
        #endregion
        void UrbanFabricsGeneration(IGH_DataAccess DA)
        {
            Initialize(DA);
        }
        void Initialize(IGH_DataAccess DA)
        {
            // A default instance gives the ref call a target; the connected parameters object
            // replaces it.
            CustomizedParameters CP_in = new CustomizedParameters();
            Curve CurveOnPlane = null;
            CPlan.Geometry.Poly2D region = new CPlan.Geometry.Poly2D();
            DA.GetData(0, ref CP_in);
            Polyline polyline = new Polyline();
            // A missing or non-polyline boundary leaves region as an empty Poly2D.
            if (DA.GetData(1, ref CurveOnPlane) && CurveOnPlane.TryGetPolyline(out polyline))
            {
                PolylineCurve curve = new PolylineCurve(polyline);
                List<OpenTK.Vector2d> vectors = new List<OpenTK.Vector2d>();
                // Stops before the repeated closing point of a closed polyline, so a closed
                // square's 5 points give 4 vertices. Z is dropped.
                for (int i = 0; i < curve.PointCount - 1; i++)
                {
                    var point = curve.Point(i);
                    vectors.Add(new OpenTK.Vector2d(point.X, point.Y));
                }
                region = new CPlan.Geometry.Poly2D(vectors.ToArray());
            }
            List<Curve> curvesOnPlane = new List<Curve>();
            List<CPlan.Geometry.Line2D> axis = new List<CPlan.Geometry.Line2D>();
            // The forest is built and output only when GetDataList returns true; otherwise output
            // 0 is left unset for this solve.
            if (DA.GetDataList(2, curvesOnPlane) == true)
            {
                Polyline polyLine_ = null;
                foreach (Curve curve in curvesOnPlane)
                {
                    // Curves that are not polylines are skipped, so axis may hold fewer lines than
                    // the curves supplied, or none at all.
                    if (curve.TryGetPolyline(out polyLine_) == true)
                    {

                        // Only the first and last points are used. A three-segment polyline
                        // running from (0,0) to (10,5) becomes the single line (0,0)-(10,5), and
                        // its interior vertices are ignored.
                        var p1 = polyLine_.First;
                        var x1 = p1.X;
                        var y1 = p1.Y;
                        var p2 = polyLine_.Last;
                        var x2 = p2.X;
                        var y2 = p2.Y;
                        var lines = new CPlan.Geometry.Line2D(x1, y1, x2, y2);
                        Random r = new Random();
                        double len = lines.Length;
                        len = r.NextDouble() * len;
                        double angle = lines.Angle;
                        angle = r.NextDouble() * angle;
                        int nspl = CP_in._nChildren;
                        if (nspl > 0)
                            nspl = r.Next(0, nspl);
                        axis.Add(lines);
                    }
                }
                // Created after the loop, so every collected axis is passed in together with the
                // parameters and region.
                SynthesisForest synthesis = new SynthesisForest(CP_in, region, axis);
                {
                    List<Line> synthesisTreeLinesCollection = new List<Line>();
                    // Edges are copied with ToList before iteration. Each edge's Source and Target
                    // are 2D points, lifted to z = 0 to form a Rhino line.
                    foreach (TaggedUndirectedEdge<OpenTK.Vector2d, double> e in synthesis.SynthesisForestGeometry.Edges.ToList())
                    {
                        synthesisTreeLinesCollection.Add(new Line(e.Source.X, e.Source.Y, 0, e.Target.X, e.Target.Y, 0));
                    }
                    // All edge lines are written to output 0 as one list.
                    DA.SetDataList(0, synthesisTreeLinesCollection);
                }
            }
        }
    }
}
