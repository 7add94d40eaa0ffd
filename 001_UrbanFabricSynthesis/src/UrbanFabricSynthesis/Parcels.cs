/*
 * Turns border curves into parcel outlines for Grasshopper. SolveParcels reads a uniform scale,
 * turns the street curves into scaled segments, and turns the borders into scaled polygons and a
 * Subdivision. It then hands these to CreateSubdivision. CreateSubdivision builds a Parameter from
 * the inputs, runs an STree over the subdivision, collects leaf and small-block polygons, and
 * divides the scale back out before writing them to output 0. SolveParcels must set _scaleFact
 * before CreateSubdivision reads it. Parameter labels come from metadata by position, so input
 * order, metadata order and the DA indices must agree.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using System.Xml.Linq;
using SharedResources;
using SharedResources.Properties;
using OpenTK;
using CPlan.Geometry;
using CPlan.Geometry.PlotGeneration;
using OptimizationGH;

using System.Numerics;
using Vector2d = OpenTK.Vector2d;
namespace UrbanFabricSynthesis
{
    /// <summary>
    /// Name, nickname, description, category, subcategory and every parameter label are read from
    /// the "Parcels" metadata element rather than written in code.
    /// </summary>
    public class Parcels : GH_Component
    {
        // Metadata
        public XElement meta;

        /// <summary>
        /// Overwritten from sTree.BuildingBlocks on each CreateSubdivision call.
        /// </summary>
        private CPlan.Geometry.PlotGeneration.Polygon[] Frontage;
        /// <summary>
        /// Input coordinates are multiplied by this before subdivision and multiplied by its
        /// reciprocal on output. Each solve replaces it with input 5, so the initial 100 matters
        /// only before the first solve.
        /// </summary>
        private Vector2d _scaleFact = new Vector2d(100, 100);

        /// <summary>
        /// Constructor
        /// </summary>
        public Parcels()
            : base("", "", "", "", "")
        {
            // Hooked before any metadata is read, and one more handler is added for each instance
            // constructed.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            // Get Plot Generation Metadata
            meta = SharedUtils.getXML("UrbanSynthesis", "Parcels");

            // Set Name
            Name = meta.Element("name").Value;

            // Set Nickname
            NickName = meta.Element("nickname").Value;

            // Set Description
            Description = meta.Element("description").Value;

            // Set Category
            Category = meta.Element("category").Value;

            // Set Subcategory
            SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Component icon
        /// </summary>
        protected override Bitmap Icon
        {
            get
            {
                return Resources.Plots;
            }
        }

        /// <summary>
        /// Guid
        /// </summary>
        public override Guid ComponentGuid
        {
            // Grasshopper identifies the component in saved definitions by this GUID, so changing
            // it detaches existing files from it.
            get { return new Guid("{89156bd4-73fa-4447-947b-cb08700338c4}"); }
        }

        /// <summary>
        /// Register input parameters
        /// </summary>
        /// <param name="pManager">Grasshoper Input Parameter Manager</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Get Parcels Metadata
            meta = SharedUtils.getXML("UrbanSynthesis", "Parcels");

            // Input Parameters
            List<XElement> inputElements = meta.Element("inputs").Elements("input").ToList();

            // Index 0, border curves. The rest are used as 1 spacing, 2 offset, 3 parcel width, 4
            // street curves and 5 scale, and these indices are hard-coded in SolveParcels and
            // CreateSubdivision.
            pManager.AddCurveParameter(
                (string)inputElements[0].Attribute("name"),
                (string)inputElements[0].Attribute("nickname"),
                (string)inputElements[0].Attribute("description"),
                GH_ParamAccess.list);
            // With no borders, GetDataList(0) fails, no subdivision runs and no output is set.
            pManager[0].Optional = true;

            pManager.AddNumberParameter(
                (string)inputElements[1].Attribute("name"),
                (string)inputElements[1].Attribute("nickname"),
                (string)inputElements[1].Attribute("description"),
                GH_ParamAccess.item,
                1);
            // Default spacing 1, matching the local default in CreateSubdivision.
            pManager[1].Optional = true;

            pManager.AddNumberParameter(
                (string)inputElements[2].Attribute("name"),
                (string)inputElements[2].Attribute("nickname"),
                (string)inputElements[2].Attribute("description"),
                GH_ParamAccess.item,
                0);
            // Default offset 0.
            pManager[2].Optional = true;

            pManager.AddNumberParameter(
                (string)inputElements[3].Attribute("name"),
                (string)inputElements[3].Attribute("nickname"),
                (string)inputElements[3].Attribute("description"),
                GH_ParamAccess.item,
                50);
            // Default parcel width 50, the same value CreateSubdivision starts with.
            pManager[3].Optional = true;
            pManager.AddCurveParameter(
                (string)inputElements[4].Attribute("name"),
                (string)inputElements[4].Attribute("nickname"),
                (string)inputElements[4].Attribute("description"),
                GH_ParamAccess.list);

            // When no streets are given, noStreets stays empty and is still passed to the
            // Parameter.
            pManager[4].Optional = true;

            pManager.AddNumberParameter(
                (string)inputElements[5].Attribute("name"),
                (string)inputElements[5].Attribute("nickname"),
                (string)inputElements[5].Attribute("description"),
                GH_ParamAccess.item,
                100);
            // Default scale 100, matching the local default in SolveParcels.
            pManager[5].Optional = true;
        }

        /// <summary>
        /// Register output parameters
        /// </summary>
        /// <param name="pManager">Grasshopper Output Parameter Manager</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Get Parcels Metadata
            meta = SharedUtils.getXML("UrbanSynthesis", "Parcels");

            // Output parameters
            List<XElement> outputElements = meta.Element("outputs").Elements("output").ToList();

            // The only output, which receives the parcel outlines and nothing else.
            pManager.Register_CurveParam(
                (string)outputElements[0].Attribute("name"),
                (string)outputElements[0].Attribute("nickname"),
                (string)outputElements[0].Attribute("description"));
        }

        /// <summary>
        /// Main solver
        /// </summary>
        /// <param name="DA">Grasshoper Data Access object</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Solve Plots
            SolveParcels(DA);
        }

        /// <summary>
        /// Solve method for Plot Generation
        /// </summary>
        /// <param name="DA">Grasshoper Data Access object</param>
        private void SolveParcels(IGH_DataAccess DA)
        {

          
            // Input 5 keeps 100 when empty. The same value is used for X and Y, so the later reads
            // of only _scaleFact.X are consistent.
            double scale= 100;
            DA.GetData(5, ref scale);
            _scaleFact = new Vector2d(scale, scale);

            List<Curve> streets = new List<Curve>();
            List<Line2D> noStreets = new List<Line2D>();
            // Each street becomes consecutive scaled segments. For example, a three-point polyline
            // (0,0),(1,0),(1,1) at scale 100 gives two segments, (0,0)-(100,0) and
            // (100,0)-(100,100).
            if (DA.GetDataList(4, streets))
            {
                foreach (var street in streets)
                {
                    if (street != null)
                    {
                        Polyline polyline = null;
                        var pl = new List<Vector2d>();
                        // A street that cannot be read as a polyline leaves pl empty and so adds
                        // no segments.
                        if (street.TryGetPolyline(out polyline))
                        {
                            for (int p = 0; p < polyline.Count; p++)
                            {
                                var polyPt = polyline[p];
                                // OpenTK multiplies the two vectors component-wise, so each axis
                                // is scaled by its own factor.
                                pl.Add(new Vector2d(polyPt.X, polyPt.Y) * _scaleFact);


                            }
                        }

                        // n points give n-1 segments. A closed polyline repeats its start point,
                        // so its closing edge is included.
                        for (int j = 0; j < pl.Count - 1; j++)
                        {
                            Line2D line = new Line2D(pl[j], pl[j + 1]);
                            noStreets.Add(line);
                        }
                    }
                }
            }


            List<GH_Curve> borders = new List<GH_Curve>();
            if (DA.GetDataList(0, borders))
            {
                // for each outline, we initialise a new subdivision
                List<Poly2D> parcelPolys = new List<Poly2D>();
                foreach (var border in borders)
                {
                    if (border != null)
                    {
                        Curve border1;
                        // Casts the wrapped value to a Curve; border1 is null-checked below before
                        // it is read as a polyline.
                        border.CastTo(out border1);
                        // Borders that are not a PolylineCurve are read as a polyline where
                        // possible; those that cannot be read that way are skipped.
                        var borderCurve = border1 as PolylineCurve;
                        Polyline borderPl;
                        if (borderCurve == null && border1 != null && border1.TryGetPolyline(out borderPl))
                            borderCurve = new PolylineCurve(borderPl);
                        // Skips borders that are neither PolylineCurves nor readable as polylines.
                        if (borderCurve == null)
                            continue;

                        // Stopping at PointCount - 1 drops the last point. A closed square stored
                        // as 5 points, with the start repeated, becomes 4 distinct vertices; an
                        // open polyline loses its real last vertex.
                        List<Vector2d> points = new List<Vector2d>();
                        // convert to Vector2d
                        for (int j = 0; j < borderCurve.PointCount - 1; j++)
                        {
                            var pt = borderCurve.Point(j);
                            points.Add(new Vector2d(pt.X, pt.Y));
                        }

                        // convert to polygon
                        Poly2D poly = new Poly2D(points.ToArray());
                        // Polygons are still unscaled here; the scale is applied after they are
                        // converted to arrays.
                        parcelPolys.Add(poly);
                    }
                }


                var pt2DArr = GeometryConverter.ToListofVector2dArray(parcelPolys);
                // apply remap
                for (int j = 0; j < pt2DArr.Count; j++)
                {
                    for (int k = 0; k < pt2DArr[j].Length; k++)
                    {
                        // The arrays are scaled in place, bringing borders into the same units as
                        // the street segments, which were scaled while being read.
                        pt2DArr[j][k] = pt2DArr[j][k] * _scaleFact;

                    }
                }

                // The subdivision is built from the already scaled point arrays.
                var subGraph = Subdivision.FromPolygons(pt2DArr);
                
                CreateSubdivision(subGraph, DA, noStreets);
            }

        }

        /// <summary>
        /// Runs the plot-generation tree on a scaled subdivision and writes the resulting parcel
        /// outlines to output 0. It relies on _scaleFact having been set by SolveParcels.
        /// </summary>
        public void CreateSubdivision(Subdivision subGraph, IGH_DataAccess DA, List<Line2D> noStreets)
        {


            List<Vector2d> poly = new List<Vector2d>();
            List<List<Vector2d>> allPoly = new List<List<Vector2d>>();
            List<Vector2d[]> buildingPolyData = new List<Vector2d[]>();


            //plot generation parameters
            double A = 2000;// min area sqr m

            // Keeps 1 when input 1 is empty.
            double spacing = 1;
            DA.GetData(1, ref spacing);
            double m = 0;// offset
            // Keeps 0 when input 2 is empty.
            DA.GetData(2, ref m);


            double r = 0.3;
            int C = 10;
            int D = 15;// min buildingblockwidth m 

            // default values
            double O = 0;
            double GF = 0; // offset loading
            int Pset = 0;
            double parcelWidth = 50;
            // Keeps 50 when input 3 is empty.
            DA.GetData(3, ref parcelWidth);
            double parcelDepth = 80;
            // Only X is read, which is valid because SolveParcels sets X and Y to the same value.
            double scaleFact = _scaleFact.X;
            // Lengths are scaled once and the area twice. At scale 100, min area 2000 becomes
            // 20,000,000, parcel width 50 becomes 5000 and depth 80 becomes 8000. The street
            // segments are passed already scaled.
            Parameter p = new Parameter(spacing * scaleFact, A * scaleFact*scaleFact , m * scaleFact, O * scaleFact, GF * scaleFact, r * scaleFact, C * scaleFact, D * scaleFact,parcelWidth * scaleFact,parcelDepth * scaleFact, scaleFact, noStreets);

            // ToSpatialStructure
            Vector2d[][] scaledSubdGraph = subGraph.ToPolygons();
            // The tree is built from the same subGraph that scaledSubdGraph was read from, so both
            // sets of polygons share the scaled units.
            STree sTree = new STree(subGraph, p);
            Vector2d[][] polydata = sTree.ToPolygons();
            List<Node> leafs = sTree.Leaves;


            //cultural polys
            var cultBorder = sTree.Regions.ToList();

            // Read after the STree is built, so it reflects this run.
            Frontage = sTree.BuildingBlocks;

            //Populate parcels
            for (int i = 0; i < polydata.GetLength(0); i++)
            {

                // Every STree polygon becomes one output outline.
                poly = polydata[i].ToList();
                allPoly.Add(poly);

            }

            // Subdivision blocks are added as single outlines only when their area is below the
            // scaled minimum; larger blocks contribute only through the STree polygons.
            for (int i = 0; i < scaledSubdGraph.GetLength(0); i++)
            {
                var pol = new Polygon(scaledSubdGraph[i]);
                // The block polygon is in scaled units, so A is scaled by scaleFact squared to
                // match.
                if (pol.GetArea() < A * scaleFact * scaleFact)
                {


                    poly = scaledSubdGraph[i].ToList();
                    allPoly.Add(poly);
                }
            }

            List<GH_ObjectWrapper> cultList = new List<GH_ObjectWrapper>();
            // Incremented per collected building but not read afterwards within this method.
            int count = 1;
            // BUILDINGS
            // populate rest of data
            foreach (Node leaf in leafs)
            {
                // Only leaves with a non-empty building at index Pset, which is 0, are collected.
                if (leaf.Building != null && leaf.Building[Pset] != null && leaf.Building[Pset].Vertices.Length != 0)
                {
                    var verts = leaf.Building[Pset].Vertices;
                    buildingPolyData.Add(verts);
                    var parentRegion = leaf.RootRegion;
                    // IndexOf returns -1 when the leaf's root region is not in sTree.Regions, and
                    // that -1 becomes the group string.
                    var index = cultBorder.IndexOf(parentRegion);

                    GH_ObjectWrapper cultObj = new GH_ObjectWrapper(new Dictionary<string, object>() { { "layer:", "buildings" }, { "static:", false }, { "group:", index.ToString() } });
                    cultList.Add(cultObj);

                    count++;
                }
            }

            // GENERATE OUTPUT DATA
            Vector2d reMap = new Vector2d(1.0 / _scaleFact.X, 1.0 / _scaleFact.Y);

            List<PolylineCurve> outPolys = new List<PolylineCurve>();
            // Each vertex is multiplied by reMap, the per-axis reciprocal of the scale. At scale
            // 100, a vertex at (5000, 250) returns to (50, 2.5).
            foreach (var loop in allPoly)
            {
                List<Point3d> ptsLoop = new List<Point3d>();
                for (int j = 0; j < loop.Count; j++)
                {
                    var pt = loop[j] * reMap;
                    ptsLoop.Add(new Point3d(pt.X, pt.Y, 0));
                }

                // Repeating the first point as the last makes each PolylineCurve closed.
                var startPt = loop[0] * reMap;
                ptsLoop.Add(new Point3d(startPt.X, startPt.Y, 0));

                PolylineCurve polyLoop = new PolylineCurve(ptsLoop);
                outPolys.Add(polyLoop);
            }

            // faces
            List<PolylineCurve> outPolysBuildings = new List<PolylineCurve>();
            // Building footprints go through the same unscale-and-close conversion as the parcels.
            foreach (Vector2d[] loop in buildingPolyData)
            {
                List<Point3d> ptsLoop = new List<Point3d>();
                for (int j = 0; j < loop.Length; j++)
                {
                    var pt = loop[j]*reMap;
                    ptsLoop.Add(new Point3d(pt.X, pt.Y, 0));
                }

                var startPt = loop[0]* reMap;
                ptsLoop.Add(new Point3d(startPt.X, startPt.Y, 0));

                PolylineCurve polyLoop = new PolylineCurve(ptsLoop);
                outPolysBuildings.Add(polyLoop);
            }

            // Only the parcel outlines are written, to the single output registered above.
            DA.SetDataList(0, outPolys);
        }
    }
}
