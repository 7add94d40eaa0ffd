using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using Rhino.Geometry;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

using QuickGraph;

using CPlan.Geometry;
using CPlan.Evaluation;

using SharedResources;
using SharedResources.Properties;
using OpenTK;
using OptimizationGH;
using Vector2d = OpenTK.Vector2d;
using Vector3d = OpenTK.Vector3d;
namespace UrbanFabricSynthesis
{
    /// <summary>
    /// Grows a street network inside a border from initial street segments and growth parameters
    /// stored in the shared OptimizationGH.ControlParameters.
    /// </summary>
    public class StreetNetworkSynthesisTree : GH_Component
    {
        #region attributes

        // Metadata
        public System.Xml.Linq.XElement meta;

        // Solver internals
        private Poly2D _border;
        /// <summary>
        /// Optional second border, applied only when input 8 is a PolylineCurve; it stays null
        /// otherwise.
        /// </summary>
        private Poly2D _outerBorder;
        /// <summary>
        /// Random seed from input 10; the default of -1 is passed to the solver unchanged.
        /// </summary>
        private int _seed;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public StreetNetworkSynthesisTree()
            : base("", "", "", "", "")
        {

            // Registered in the constructor, so each new instance adds one more handler.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;

            // Get Street Network Synthesis Metadata
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkGenerator");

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
                return Resources.StreetNetworkSynthesis;
            }
        }

        /// <summary>
        /// Guid
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{39b8cb32-fd1a-44c5-9c1a-53b6183fd025}"); }
        }

        /// <summary>
        /// Register input parameters  
        /// <param name="pManager">Grasshoper Input Parameter Manager</param>
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Get Street Network Synthesis Metadata
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkGenerator");

            // Input Parameters
            List<System.Xml.Linq.XElement> inputElements = meta.Element("inputs").Elements("input").ToList();

            // Input indices 0 to 11 must match the order of the input elements in the metadata,
            // because Initialize reads them by these indices.
            pManager.AddCurveParameter(
                (string)inputElements[0].Attribute("name"),
                (string)inputElements[0].Attribute("nickname"),
                (string)inputElements[0].Attribute("description"),
                GH_ParamAccess.item);
            pManager[0].Optional = true;

            pManager.AddCurveParameter(
                (string)inputElements[1].Attribute("name"),
                (string)inputElements[1].Attribute("nickname"),
                (string)inputElements[1].Attribute("description"),
                GH_ParamAccess.list);
            pManager[1].Optional = true;

            pManager.AddIntegerParameter(
                (string)inputElements[2].Attribute("name"),
                (string)inputElements[2].Attribute("nickname"),
                (string)inputElements[2].Attribute("description"),
                GH_ParamAccess.item,
                30);
            pManager[2].Optional = true;
            pManager.AddIntegerParameter(
                (string)inputElements[3].Attribute("name"),
                (string)inputElements[3].Attribute("nickname"),
                (string)inputElements[3].Attribute("description"),
                GH_ParamAccess.item,
                100);
            pManager[3].Optional = true;
            pManager.AddIntegerParameter(
                (string)inputElements[4].Attribute("name"),
                (string)inputElements[4].Attribute("nickname"),
                (string)inputElements[4].Attribute("description"),
                GH_ParamAccess.item,
                20);
            pManager[4].Optional = true;

            pManager.AddIntegerParameter(
                (string)inputElements[5].Attribute("name"),
                (string)inputElements[5].Attribute("nickname"),
                (string)inputElements[5].Attribute("description"),
                GH_ParamAccess.item,
                10);
            pManager[5].Optional = true;
            pManager.AddIntegerParameter(
                (string)inputElements[6].Attribute("name"),
                (string)inputElements[6].Attribute("nickname"),
                (string)inputElements[6].Attribute("description"),
                GH_ParamAccess.item,
                4);
            pManager[6].Optional = true;

            pManager.AddIntegerParameter(
                (string)inputElements[7].Attribute("name"),
                (string)inputElements[7].Attribute("nickname"),
                (string)inputElements[7].Attribute("description"),
                GH_ParamAccess.item,
                7);
            pManager[7].Optional = true;

            pManager.AddCurveParameter(
                (string)inputElements[8].Attribute("name"),
                (string)inputElements[8].Attribute("nickname"),
                (string)inputElements[8].Attribute("description"),
                GH_ParamAccess.item);
            pManager[8].Optional = true;
            // Probability to add arms, read as a double and stored as a float.
            pManager.AddNumberParameter(
                (string)inputElements[9].Attribute("name"),
                (string)inputElements[9].Attribute("nickname"),
                (string)inputElements[9].Attribute("description"),
                GH_ParamAccess.item,
                1);
            pManager[9].Optional = true;

            // Seed with a default of -1, passed through to the solver.
            pManager.AddIntegerParameter(
                (string)inputElements[10].Attribute("name"),
                (string)inputElements[10].Attribute("nickname"),
                (string)inputElements[10].Attribute("description"),
                GH_ParamAccess.item,
                -1);
            pManager[10].Optional = true;

            // Terrain points as a tree with one branch per row. They are used only when a border
            // curve is also given.
            pManager.AddPointParameter(
                (string)inputElements[11].Attribute("name"),
                (string)inputElements[11].Attribute("nickname"),
                (string)inputElements[11].Attribute("description"),
                GH_ParamAccess.tree
                );
            pManager[11].Optional = true;

        }

        /// <summary>
        /// Register output parameters
        /// </summary>
        /// <param name="pManager">Grasshopper Output Parameter Manager</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Get Street Network Synthesis Metadata
            meta = SharedUtils.getXML("UrbanSynthesis", "StreetNetworkGenerator");

            // Output parameters
            List<System.Xml.Linq.XElement> outputElements = meta.Element("outputs").Elements("output").ToList();

            pManager.Register_GeometryParam((string)outputElements[0].Attribute("name"), (string)outputElements[0].Attribute("nickname"), (string)outputElements[0].Attribute("description"));

        }

        /// <summary>
        /// Main solver
        /// </summary>
        /// <param name="DA">Grasshoper Data Access object</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Grow street network
            GrowStreetNetwork(DA);
        }

        /// <summary>
        /// Solver method for single layer networks
        /// </summary>
        /// <param name="DA">Grasshoper Data Access object</param>
        private void GrowStreetNetwork(IGH_DataAccess DA)
        {
            UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> initNet;
            Vector3d[,] topoPoints;
            // Must run first: it sets _border, _outerBorder, _seed and the static
            // ControlParameters that the solver reads.
            Initialize(DA, out initNet, out topoPoints);
            // Solve street synthesis
            ChromosomeNetworkMulti HSolver = new ChromosomeNetworkMulti(OptimizationGH.ControlParameters.TreeDepth, initNet, _border, 2, _outerBorder, _seed, topoPoints, null, -1, true);

            var network = HSolver.CreateStreetNetwork();

            // Output lines lie in the XY plane at Z = 0.
            List<Line2D> lines = GraphTools.ToListLine2D(network);
            List<Line> outputStreets = new List<Line>();
            foreach (var line in lines)
            {
                var l = new Line(line.Start.X, line.Start.Y, 0, line.End.X, line.End.Y, 0);
                outputStreets.Add(l);
            }

            DA.SetDataList(0, outputStreets);

        }

        private void Initialize(IGH_DataAccess DA, out UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>> _initailNet, out Vector3d[,] _topoPoints)
        {
            // Stays null unless a border curve and points that fall inside it are both given.
            _topoPoints = null;

            // Input Variables
            OptimizationGH.ControlParameters.MinLength = 30;
            // Defaults are written into shared static state on every solve and then overwritten by
            // any inputs present. TreeDepth gets no default here, so it keeps whatever value it
            // had before.
            OptimizationGH.ControlParameters.LengthRange = 100;
            OptimizationGH.ControlParameters.MinDistance = 20;
            OptimizationGH.ControlParameters.AngleRange = 10;
            OptimizationGH.ControlParameters.MaxChilds = 4;
            OptimizationGH.ControlParameters.ProbabToAddArms = 1;


            // Used as the X position of the fallback border rectangle.
            float randMove = 10f;

            /*  Border 1. Border 1 is a param to limit area that the street network gets generated in. This should be a polyCurve.   */
            /*  The border should be defined as a list of points with (0,0) at the lower left corner of this border. The width and height of the border should also be provided.   */

            _border = new Rect2D(randMove, 800f, 1000f, 800f).ToPoly2D();

            // Border 2.Border 2 is a param to remove area or add holes within target area.It's optional.

            _outerBorder = null;

            Curve inputBorder1 = null;

            // GetData takes the short-circuit first; a border that cannot be read as a polyline
            // leaves the fallback rectangle in place.
            if (DA.GetData(0, ref inputBorder1) && inputBorder1.TryGetPolyline(out Polyline polyline))
            {
                PolylineCurve pl = new PolylineCurve(polyline);

                var pts = new List<Vector2d>();
                // Drops the repeated closing point of a closed polyline.
                for (int j = 0; j < pl.PointCount - 1; j++)
                {
                    var pt = pl.Point(j);
                    pts.Add(new Vector2d(pt.X, pt.Y));
                }
                _border = null;
                _border = new Poly2D(pts.ToArray());




            };


            /*  Initial networks.List of LineCurves used to initialiase the network. */
            _initailNet = new UndirectedGraph<Vector2d, UndirectedEdge<Vector2d>>();
            List<Curve> init = new List<Curve>();

            // With no initial network, a single 50-unit segment is placed 20 units above the
            // border centroid, running from X-20 to X+30.
            if (DA.GetDataList(1, init))
            {
                foreach (var c in init)
                {
                    if (c != null)
                    {
                        Polyline polylineCrv = null;
                        var pl = new List<Vector2d>();
                        if (c.TryGetPolyline(out polylineCrv))
                        {
                            for (int p = 0; p < polylineCrv.Count; p++)
                            {
                                var polyPt = polylineCrv[p];
                                pl.Add(new Vector2d(polyPt.X, polyPt.Y));
                            }
                        }

                        // Segments that share an end point join at the same vertex, because
                        // vertices are matched by their coordinate values.
                        for (int j = 0; j < pl.Count - 1; j++)
                        {
                            var edge = new UndirectedEdge<Vector2d>(pl[j], pl[j + 1]);
                            _initailNet.AddVerticesAndEdge(edge);
                        }

                    }
                }

            }
            else
            {
                Vector2d borderCenter = GeoAlgorithms2D.Centroid(_border.PointsFirstLoop.ToList());
                Vector2d[] pt = new Vector2d[2];
                pt[0] = new Vector2d(-20 + borderCenter.X, 20 + borderCenter.Y);
                pt[1] = new Vector2d(30 + borderCenter.X, 20 + borderCenter.Y);
                var edge = new UndirectedEdge<Vector2d>(pt[0], pt[1]);
                _initailNet.AddVerticesAndEdge(edge);

            }
            /*  MinLength.Represents the minimum length of each branch and is measured in real world coordinates other than the system this program uses. The default value is 30.   */
            int minL = 0;
            // These inputs all have defaults, so GetData normally succeeds and the defaults from
            // registration (30, 100, 20, 10, 4, 7) replace the ones set above.
            if (DA.GetData(2, ref minL))
            {
                OptimizationGH.ControlParameters.MinLength = minL;
            }



            /*  LengthRange.Represents the velocity of branches which extend. The smaller the value is, the quicker the branches grow. The default value is 100.    */
            int range = 0;
            if (DA.GetData(3, ref range))
            {
                OptimizationGH.ControlParameters.LengthRange = range;
            }

            /*  MinDistance.Represents the minimum distance between two neighbouring branches. The value here is defined with the length measurement in real world coordinates other than the system this program uses. Therefore a small input might cause over complicated graphs but the opposite also exist. To balance this the input should be set large when the initial graph is large. The default value is 20.   */
            int minD = 0;
            if (DA.GetData(4, ref minD))
            {
                OptimizationGH.ControlParameters.MinDistance = minD;
            }



            /*  Min angle.Represents the min angle between two branches. In sketch or architecture design without purpose, under most situations what this value means is the connectivity. A legalization process is applied after the logical processes. To make things more legal, set this value to a large one. However this will probably cause complex cycles. The default value is 10.   */
            int angleMin = 0;
            if (DA.GetData(5, ref angleMin))
            {
                OptimizationGH.ControlParameters.AngleRange = angleMin;
            }



            /*  Max childs.Represents the maximum direct childs a node has. In some situations, this should be set to a small one in order to avoid the chromosomes exploring too many high level mutations. The default value is 4.   */
            int maxC = 0;
            if (DA.GetData(6, ref maxC))
            {
                OptimizationGH.ControlParameters.MaxChilds = maxC;
            }


            /*  Tree Depth.Represents the depth of generated tree. The default value is 7.   */
            int td = 0;
            if (DA.GetData(7, ref td))
            {
                OptimizationGH.ControlParameters.TreeDepth = td;
            }


            Curve border1 = null;
            // Matches the exact type only; a curve of any other kind is ignored and the outer
            // border stays null.
            if (DA.GetData(8, ref border1) && border1.GetType() == typeof(PolylineCurve))
            {
                PolylineCurve crv = (PolylineCurve)border1;

                var pts = new List<Vector2d>();
                for (int j = 0; j < crv.PointCount - 1; j++)
                {
                    var pt = crv.Point(j);
                    pts.Add(new Vector2d(pt.X, pt.Y));
                }
                _outerBorder = new Poly2D(pts.ToArray());

            }







            /*  ProbabToAddArms.Probability to add arms, the default is 1, that's to say, trees can grow without stop, it will be set as 1 automatically in this case.   */
            double _pateram = 1;
            if (DA.GetData(9, ref _pateram))
            {
                OptimizationGH.ControlParameters.ProbabToAddArms = (float)_pateram;
            }

            _seed = -1;
            // Stays -1 when the input is empty.
            DA.GetData(10, ref _seed);

            GH_Structure<GH_Point> points = new GH_Structure<GH_Point>();
            if (DA.GetDataTree(11, out points))
            {
                // Points are filtered by containment in input 0, so they are ignored when no
                // border is given.
                if (inputBorder1 != null && points.Count() > 0)
                {

                    List<List<Vector3d>> pointPaths = new List<List<Vector3d>>();
                    int zCount = points.Branches.Count();

                    // The first branch sets the point count used for every branch. Shorter
                    // branches would throw, and points beyond that count are ignored.
                    int ptCount = points.Branches[0].Count();

                    // The last branch, and the last point of each branch, are skipped.
                    for (int i = 0; i < zCount - 1; i++)
                    {
                        List<Vector3d> path = new List<Vector3d>();

                        var ptBranch = points.Branches[i];
                        for (int j = 0; j < ptCount - 1; j++)
                        {
                            // add points curves
                            GH_Point ptIn = ptBranch[j];
                            Point3d pt = new Point3d(ptIn.Value.X, ptIn.Value.Y, ptIn.Value.Z);
                            // (if within border 1) keep them
                            if (PointContainment.Inside == inputBorder1.Contains(pt))
                            {
                                path.Add(new Vector3d(ptIn.Value.X, ptIn.Value.Y, ptIn.Value.Z));
                            }
                        }
                        if (path.Count > 0)
                        {

                            // Branches with no points inside the border are dropped, which shifts
                            // the index of every branch after them.
                            pointPaths.Add(path);
                        }

                    }

                    if (pointPaths.Count > 0)
                    {
                        // Drops one more row and one more point: 3 kept paths of 5 points give a 4
                        // by 2 array. The point count comes from the shortest path that is used.
                        zCount = pointPaths.Count - 1;

                        ptCount = pointPaths.Take(zCount).Select(p => p.Count).DefaultIfEmpty(pointPaths[0].Count).Min() - 1;

                        _topoPoints = new Vector3d[ptCount, zCount];
                        for (int pi = 0; pi < zCount; pi++)
                        {
                            for (int j = 0; j < ptCount; j++)
                            {
                                // The array is indexed as [point, path], the transpose of
                                // pointPaths.
                                _topoPoints[j, pi] = pointPaths[pi][j];
                            }
                        }
                        // With only one kept path, zCount is 0, yet the first dimension can still
                        // be nonzero, so an array of width 0 can survive this check.
                        if (_topoPoints.GetLength(0) == 0)
                        {
                            _topoPoints = null;
                        }
                    }
                }

            }

        }
    }
}
