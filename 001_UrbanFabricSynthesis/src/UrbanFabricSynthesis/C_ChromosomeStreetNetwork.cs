/*
 * Builds a street-network chromosome from Grasshopper inputs and outputs it as a single generic
 * item. The constructor and both register methods read labels from the StreetNetworkChromosome XML
 * metadata. The eleven inputs are registered in a fixed order, and Initialize reads them back by
 * index. Each solve creates a fresh ChromosomeNetworkMulti, and Initialize fills its border,
 * starting network, numeric settings, outer border and seed, then calls Generate. The chromosome
 * is then handed to output 0. Changing the registration order without updating the indices in
 * Initialize would feed values into the wrong settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grasshopper.Kernel;
using System.Drawing;
using System.Windows;
using OpenTK;
using Rhino.Geometry;
using QuickGraph;
using CPlan.Geometry;
using OptimizationGH;

namespace UrbanFabricSynthesis
{
    public class C_ChromosomeStreetNetwork : GH_Component
    {
        /// <summary>
        /// Metadata element; its name, nickname, description, category and subCategory children
        /// label the component, and its inputs and outputs children label the parameters.
        /// </summary>
        public XElement meta;

        /// <summary>
        /// Chromosome built by the latest solve. It is replaced by a new instance on every
        /// SolveInstance, so this component never modifies a chromosome it has already passed
        /// downstream.
        /// </summary>
        ChromosomeNetworkMulti _chromosome;

        /// <summary>
        /// Initializes a new instance of the C_ChromosomeStreetNetwork class.
        /// </summary>
        public C_ChromosomeStreetNetwork()
          : base("", "", "", "", "")
        {
            // Hooks SharedUtils.resolve into assembly resolution for the app domain before the
            // SharedResources metadata and icon are used.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(SharedResources.SharedUtils.resolve);
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "StreetNetworkChromosome");
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.StreetNetworkSynthesis_Ch;
            }
        }

        public override Guid ComponentGuid
        {
            // Fixed identifier that Grasshopper stores in saved definitions; changing it stops
            // existing files from finding this component.
            get { return new Guid("{f0c81d67-7e17-4850-8cac-57db82303459}"); }
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Loads the metadata again instead of reading the field, so this method does not
            // depend on when the constructor body ran.
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "StreetNetworkChromosome");
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

            // Input 0 is an optional boundary curve; when it converts to a polyline, Initialize
            // uses it in place of the default border.
            pManager.AddCurveParameter(inputs[0].Attribute("name").Value, inputs[0].Attribute("nickname").Value, inputs[0].Attribute("description").Value, GH_ParamAccess.item); pManager[0].Optional = true;

            // Input 1 is an optional list of fixed street curves that seed the initial network.
            pManager.AddCurveParameter(inputs[1].Attribute("name").Value, inputs[1].Attribute("nickname").Value, inputs[1].Attribute("description").Value, GH_ParamAccess.list); pManager[1].Optional = true;

            // Inputs 2 and 3 feed MinLength and MaxLength, with defaults of 30 and 100.
            pManager.AddIntegerParameter(inputs[2].Attribute("name").Value, inputs[2].Attribute("nickname").Value, inputs[2].Attribute("description").Value, GH_ParamAccess.item, 30); pManager[2].Optional = true;
            pManager.AddIntegerParameter(inputs[3].Attribute("name").Value, inputs[3].Attribute("nickname").Value, inputs[3].Attribute("description").Value, GH_ParamAccess.item, 100); pManager[3].Optional = true;

            // Inputs 4 to 7 feed MinDistance (20), AngleRange (10), MaxArms (4) and TreeDepth (7).
            pManager.AddIntegerParameter(inputs[4].Attribute("name").Value, inputs[4].Attribute("nickname").Value, inputs[4].Attribute("description").Value, GH_ParamAccess.item, 20); pManager[4].Optional = true;

            pManager.AddIntegerParameter(inputs[5].Attribute("name").Value, inputs[5].Attribute("nickname").Value, inputs[5].Attribute("description").Value, GH_ParamAccess.item, 10); pManager[5].Optional = true;

            pManager.AddIntegerParameter(inputs[6].Attribute("name").Value, inputs[6].Attribute("nickname").Value, inputs[6].Attribute("description").Value, GH_ParamAccess.item, 4); pManager[6].Optional = true;
            pManager.AddIntegerParameter(inputs[7].Attribute("name").Value, inputs[7].Attribute("nickname").Value, inputs[7].Attribute("description").Value, GH_ParamAccess.item, 7); pManager[7].Optional = true;

            // Input 8 is an optional outer border, which Initialize accepts only when the curve is
            // exactly a PolylineCurve.
            pManager.AddCurveParameter(inputs[8].Attribute("name").Value, inputs[8].Attribute("nickname").Value, inputs[8].Attribute("description").Value, GH_ParamAccess.item); pManager[8].Optional = true;

            // Input 9 feeds NrArmsProbab (default 1.0), and input 10 feeds Seed (default -1).
            pManager.AddNumberParameter(inputs[9].Attribute("name").Value, inputs[9].Attribute("nickname").Value, inputs[9].Attribute("description").Value, GH_ParamAccess.item, 1.0); pManager[9].Optional = true;

            pManager.AddIntegerParameter(inputs[10].Attribute("name").Value, inputs[10].Attribute("nickname").Value, inputs[10].Attribute("description").Value, GH_ParamAccess.item, -1); pManager[10].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "StreetNetworkChromosome");
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();

            pManager.Register_GenericParam(outputs[0].Attribute("name").Value, outputs[0].Attribute("nickname").Value, outputs[0].Attribute("description").Value);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // A new instance per solve, so no network or setting from a previous solve carries
            // over.
            _chromosome = new ChromosomeNetworkMulti();

            Initialize(DA);

            DA.SetData(0, _chromosome);
        }

        /// <summary>
        /// Reads the inputs into the chromosome and generates the street network.
        /// </summary>
        private void Initialize(IGH_DataAccess DA)
        {
            // This is the border used when input 0 is missing or cannot be read as a polyline.
            double domainMinX = 10f;
            double domainMinY = 800f;
            double domainMaxX = 1000f;
            double domainMaxY = 800f;
            _chromosome.Border = new Rect2D(domainMinX, domainMinY, domainMaxX, domainMaxY).ToPoly2D();

            Curve inBottomCurve = null;
            Polyline bottomPoly;
            if (DA.GetData(0, ref inBottomCurve))
            {
                if (inBottomCurve.TryGetPolyline(out bottomPoly))
                {
                    PolylineCurve polyCurve = new PolylineCurve(bottomPoly);
                    List<Vector2d> bottomPoints = new List<Vector2d>();
                    // Stops one short of PointCount, so the final vertex is left out; for a closed
                    // polyline it repeats the first. Example: a closed square has 5 points, and
                    // only indices 0 to 3 reach the Poly2D.
                    for (int i = 0; i < polyCurve.PointCount - 1; i++)
                    {
                        Point3d point = polyCurve.Point(i);
                        bottomPoints.Add(new Vector2d(point.X, point.Y));
                    }
                    _chromosome.Border = new Poly2D(bottomPoints.ToArray());
                }
            }

            // The network starts empty and is filled either from the fixed curves or from the
            // single default edge below.
            _chromosome.InitalNetwork = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>();

            List<Curve> inFixed = new List<Curve>();
            Polyline crvPoly;
            List<Vector2d> crvPoints;
            // GetDataList fails only when the input has no data, which selects the default edge. A
            // list holding only null or non-polyline curves instead leaves the network empty.
            if (DA.GetDataList(1, inFixed))
            {
                foreach (var crv in inFixed)
                {
                    if (crv != null)
                    {
                        crvPoly = null;
                        crvPoints = new List<Vector2d>();
                        // A curve that is not a polyline leaves crvPoints empty, so the loop below
                        // adds no edges for it.
                        if (crv.TryGetPolyline(out crvPoly))
                        {
                            for (int i = 0; i < crvPoly.Count; i++)
                            {
                                Point3d point = crvPoly[i];
                                crvPoints.Add(new Vector2d(point.X, point.Y));
                            }
                        }

                        // Each pair of consecutive vertices becomes one edge, and
                        // AddVerticesAndEdge also adds the endpoints. Vector2d compares by value,
                        // so curves ending at exactly the same coordinates share a vertex and
                        // join.
                        for (int i = 0; i < crvPoints.Count - 1; i++)
                        {
                            var edge = new UndirectedEdge<Vector2d>(crvPoints[i], crvPoints[i + 1]);
                            _chromosome.InitalNetwork.AddVerticesAndEdge(edge);
                        }
                    }
                }
            }
            else
            {
                // The border is already final here, so the centroid is taken from either the
                // default rectangle or the input 0 polygon.
                var centroid = GeoAlgorithms2D.Centroid(_chromosome.Border.PointsFirstLoop.ToList());

                // One horizontal edge, 50 units long, offset from the centroid. Example: a
                // centroid of (500, 400) gives an edge from (480, 420) to (530, 420).
                Vector2d[] crvPointss = new[] { new Vector2d(-20 + centroid.X, 20 + centroid.Y), new Vector2d(30 + centroid.X, 20 + centroid.Y) };
                var edge = new UndirectedEdge<Vector2d>(crvPointss[0], crvPointss[1]);
                _chromosome.InitalNetwork.AddVerticesAndEdge(edge);
            }

            // Each setting is copied only when GetData succeeds; otherwise the chromosome keeps
            // its own value, and the local 0 is never stored.
            int minLength = 0;
            if (DA.GetData(2, ref minLength))
                _chromosome.MinLength = minLength;

            int maxLength = 0;
            if (DA.GetData(3, ref maxLength))
                _chromosome.MaxLength = maxLength;

            int minDistance = 0;
            if (DA.GetData(4, ref minDistance))
                _chromosome.MinDistance = minDistance;

            int angleRange = 0;
            if (DA.GetData(5, ref angleRange))
                _chromosome.AngleRange = angleRange;

            int maxArms = 0;
            if (DA.GetData(6, ref maxArms))
                _chromosome.MaxArms = maxArms;

            int treeDepth = 0;
            if (DA.GetData(7, ref treeDepth))
                _chromosome.TreeDepth = treeDepth;

            // Cleared first so the chromosome has no outer border unless input 8 supplies a usable
            // one.
            _chromosome.OuterBorder = null;
            Curve inTopCurve = null;
            if (DA.GetData(8, ref inTopCurve))
            {
                // Exact type check: a polyline-shaped curve of any other class, including a
                // subclass of PolylineCurve, is ignored and OuterBorder stays null.
                if (inTopCurve.GetType() == typeof(PolylineCurve))
                {
                    PolylineCurve polyCurve = (PolylineCurve)inTopCurve;
                    List<Vector2d> topPoints = new List<Vector2d>();
                    // Drops the final vertex the same way as the bottom border.
                    for (int i = 0; i < polyCurve.PointCount - 1; i++)
                    {
                        Point3d point = polyCurve.Point(i);
                        topPoints.Add(new Vector2d(point.X, point.Y));
                    }
                    _chromosome.OuterBorder = new Poly2D(topPoints.ToArray());
                }
            }

            double nrArmsProbab = 1.0;
            // The double input is cast to float before it is stored.
            if (DA.GetData(9, ref nrArmsProbab))
                _chromosome.NrArmsProbab = (float)nrArmsProbab;

            int seed = -1;
            if (DA.GetData(10, ref seed))
                _chromosome.Seed = seed;

            // Called last, after every input has been copied, so generation sees the final border,
            // network and settings.
            _chromosome.Generate(-1);
        }
    }
}
