/*
 * Computes buildable areas for urban plots as a Grasshopper component: every side of a plot
 * polygon is moved parallel to itself, by the road buffer where the side runs along its block's
 * outline and by the back or side setback elsewhere, and the resulting outlines are written to a
 * tree at path {block, plot}. SolveInstance passes control to CreateBuildableArea. That method
 * first calls BuildTreeStructure to group each plot under every block containing its centroid and
 * to pick one value per plot for each rule, then calls CalculateBuildableArea to label, offset and
 * rejoin the sides. PolyCurveFromLines turns the offset sides back into a closed outline,
 * DetangleIntersection splits an outline that crosses itself into separate loops, and any outline
 * lying closer to its plot than the setback it must keep is discarded. Component labels and
 * parameter names come from XML metadata held in meta, and the input registration order fixes the
 * indices CreateBuildableArea reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using SharedResources;

namespace BuildableArea
{
    /// <summary>
    /// Grasshopper component with a single tree output. Helpers that meet bad geometry report it
    /// through AddRuntimeMessage, so problems show as warnings on the component and processing
    /// continues with the next block or plot.
    /// </summary>
    public class BuildableAreaComponent : GH_Component
    {
        /// <summary>
        /// XML metadata element for this component; the constructor and both parameter-registration
        /// methods each reassign it from the same UrbanSynthesis/BuildableArea entry.
        /// </summary>
        public System.Xml.Linq.XElement meta;

        /// <summary>
        /// The base names are passed blank and then replaced from meta, so the name, nickname,
        /// description, category and subcategory all come from the XML.
        /// </summary>
        public BuildableAreaComponent() : base("", "", "", "", "")
        {
            // Subscribes SharedUtils.resolve to AssemblyResolve, so it is consulted whenever the
            // runtime fails to locate an assembly; the subscription is added on every
            // construction.
            AppDomain.CurrentDomain.AssemblyResolve += SharedResources.SharedUtils.resolve;
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "BuildableArea");
            // Element returns null for an absent child, so an entry lacking any of these five
            // elements makes construction throw a NullReferenceException.
            this.Name = meta.Element("name").Value;
            this.NickName = meta.Element("nickname").Value;
            this.Description = meta.Element("description").Value;
            this.Category = meta.Element("category").Value;
            this.SubCategory = meta.Element("subCategory").Value;
        }

        /// <summary>
        /// Reads the metadata afresh and takes input definitions by position, so the XML must list
        /// at least six input elements in the order CreateBuildableArea reads them: blocks, plots,
        /// road buffer, side setback, back setback, angle tolerance.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "BuildableArea");
            var input = meta.Element("inputs").Elements("input").ToList();
            pManager.AddCurveParameter((string)input[0].Attribute("name"), (string)input[0].Attribute("nickname"), (string)input[0].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddCurveParameter((string)input[1].Attribute("name"), (string)input[1].Attribute("nickname"), (string)input[1].Attribute("description"), GH_ParamAccess.tree);
            // Defaults of 5 for the road buffer and 3 for the side and back setbacks apply when
            // nothing is connected; these three are trees so values can be given per plot, per
            // block or once (see BuildTreeStructure).
            pManager.AddNumberParameter((string)input[2].Attribute("name"), (string)input[2].Attribute("nickname"), (string)input[2].Attribute("description"), GH_ParamAccess.tree, 5.0);
            pManager.AddNumberParameter((string)input[3].Attribute("name"), (string)input[3].Attribute("nickname"), (string)input[3].Attribute("description"), GH_ParamAccess.tree, 3.0);
            pManager.AddNumberParameter((string)input[4].Attribute("name"), (string)input[4].Attribute("nickname"), (string)input[4].Attribute("description"), GH_ParamAccess.tree, 3.0);
            // The angle tolerance is the only item input; its default equals π/4 radians and sets
            // the half-width of the windows used to classify plot sides as opposite or
            // perpendicular to a front side.
            pManager.AddNumberParameter((string)input[5].Attribute("name"), (string)input[5].Attribute("nickname"), (string)input[5].Attribute("description"), GH_ParamAccess.item, 0.7853981633974483);

            // Every input is optional; CreateBuildableArea still produces outlines only when both
            // curve trees carry data.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
        }

        /// <summary>
        /// One generic tree output; the XML must supply at least one output element or the indexing
        /// below throws.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            meta = SharedResources.SharedUtils.getXML("UrbanSynthesis", "BuildableArea");
            var output = meta.Element("outputs").Elements("output").ToList();
            pManager.Register_GenericParam((string)output[0].Attribute("name"), (string)output[0].Attribute("nickname"), (string)output[0].Attribute("description"), GH_ParamAccess.tree);
        }

        /// <summary>
        /// Each solve delegates entirely to CreateBuildableArea, which reads inputs, computes and
        /// writes the output.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            CreateBuildableArea(DA);
        }

        /// <summary>
        /// Reads all six inputs, normalises the tolerance, then runs the two stages:
        /// BuildTreeStructure groups plots under blocks with matched rule values, and
        /// CalculateBuildableArea turns each grouped plot into zero or more outlines at path
        /// {block, plot}.
        /// </summary>
        private void CreateBuildableArea(IGH_DataAccess DA)
        {
            GH_Structure<GH_Curve> _blocks = new GH_Structure<GH_Curve>();
            GH_Structure<GH_Curve> _plots = new GH_Structure<GH_Curve>();

            GH_Structure<GH_Number> _roadBuffer = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _sideSetbackRule = new GH_Structure<GH_Number>();
            GH_Structure<GH_Number> _backSetbackRule = new GH_Structure<GH_Number>();

            // Fallback angle tolerance of π/8; GetData below overwrites it with the input value,
            // which itself defaults to π/4.
            double _tolerance = Math.PI / 8.0;

            GH_Structure<IGH_GeometricGoo> _buildableAreas = new GH_Structure<IGH_GeometricGoo>();
            List<List<GH_Curve>> _buildableAreasList = new List<List<GH_Curve>>();
            List<GH_Curve> _buildableAreasListFlat = new List<GH_Curve>();
            List<List<GH_Integer[]>> _buildableAreasDIndices = new List<List<GH_Integer[]>>();
            List<List<GH_Number>> _roadBufferList = new List<List<GH_Number>>();
            List<List<GH_Number>> _sideSetbackList = new List<List<GH_Number>>();
            List<List<GH_Number>> _backSetbackList = new List<List<GH_Number>>();

            // Any failed read returns before SetDataTree, so the output is not set for this solve.
            if (!DA.GetDataTree(0, out _blocks)) { return; }
            if (!DA.GetDataTree(1, out _plots)) { return; }
            if (!DA.GetDataTree(2, out _roadBuffer)) { return; }
            if (!DA.GetDataTree(3, out _sideSetbackRule)) { return; }
            if (!DA.GetDataTree(4, out _backSetbackRule)) { return; }
            if (!DA.GetData(5, ref _tolerance)) { return; }
            // A tolerance of exactly zero would make every classification window an empty open
            // interval, so it is replaced by π/8.
            if (_tolerance == 0) { _tolerance = Math.PI / 8.0; }

            
            // Both curve trees must hold at least one item; otherwise the empty structure created
            // above is written out.
            if (_blocks.DataCount != 0 && _plots.DataCount != 0)
            {
                // BuildTreeStructure returns plots grouped per flattened block index and fills the
                // three rule lists with exactly the same shape, so [b][p] means the same plot in
                // all four; the flat block list it returns keeps one entry per input block,
                // placeholders included.
                _buildableAreasList = BuildTreeStructure(_blocks, _plots, _roadBuffer, _sideSetbackRule, _backSetbackRule, out _roadBufferList, out _sideSetbackList, out _backSetbackList, out _buildableAreasListFlat);
                _buildableAreas = CalculateBuildableArea(_buildableAreasListFlat, _buildableAreasList, _roadBufferList, _sideSetbackList, _backSetbackList, _tolerance, out _buildableAreasDIndices);
            }
            DA.SetDataTree(0, _buildableAreas);
        }

        /// <summary>
        /// For each block b and each plot p grouped under it, labels every plot side "f", "b", "l",
        /// "r" or "o", offsets it by the matching rule distance, rejoins the offset sides and
        /// appends each resulting outline that keeps its required clearance from the plot to path
        /// {b, p}. Plots that fail along the way are skipped, some with a warning.
        /// </summary>
        private GH_Structure<IGH_GeometricGoo> CalculateBuildableArea(List<GH_Curve> _blocks, List<List<GH_Curve>> _plots, List<List<GH_Number>> _roadBuffer, List<List<GH_Number>> _sideSetback, List<List<GH_Number>> _backSetback, double _tolerance, out List<List<GH_Integer[]>> _indices)
        {
            _indices = new List<List<GH_Integer[]>>();
            GH_Structure<IGH_GeometricGoo> _buildableAreaPolyList = new GH_Structure<IGH_GeometricGoo>();

            // Largest distance, in model units, that a side's start, end and midpoint may lie from
            // the block outline for the side to count as a front side.
            double _intersectionTol = 0.5;
            for (int b = 0; b < _blocks.Count; b++)
            {
                GH_Curve crv64 = _blocks[b];
                List<GH_Integer[]> _plotIndices = new List<GH_Integer[]>();
                if (crv64 != null)
                {
                    if (_blocks[b].IsValid)
                    {
                        Polyline _pblock = new Polyline();
                        // The block must convert to a polyline with at least three segments; that
                        // polyline is the reference for detecting front sides.
                        if (crv64.Value.TryGetPolyline(out _pblock) && _pblock.IsValid)
                        {
                            if (_pblock.SegmentCount > 2)
                            {
                                // Guards against a block index that has no plot group.
                                if (_plots.Count > b)
                                {
                                    for (int p = 0; p < _plots[b].Count; p++)
                                    {
                                        // Entries here may be empty GH_Curve placeholders that
                                        // BuildTreeStructure added for open plots.
                                        Curve polygon = _plots[b].ElementAtOrDefault(p).Value;
                                        if (polygon != null && polygon.IsValid)
                                        {
                                            GH_Curve outputPoly = null;
                                            List<GH_String> asignedP = new List<GH_String>();
                                            List<double> _roadBufferPrivatePlot = new List<double>();
                                            // Every outline from this plot, including several
                                            // loops from one detangled outline, shares path {b,
                                            // p}.
                                            GH_Path curPath = new GH_Path(b, p);
                                            // Rule values are used as magnitudes, so -3 and 3 give
                                            // the same offset; the direction comes from the side
                                            // normals instead.
                                            double bufferRoad = Math.Abs(_roadBuffer[b][p].Value);
                                            double bufferSB = Math.Abs(_sideSetback[b][p].Value);
                                            double backSB = Math.Abs(_backSetback[b][p].Value);
                                            double max = new List<double>() { bufferRoad, bufferSB, backSB }.Max();


                                            // Forcing clockwise orientation in world XY makes the
                                            // right-hand normals from ConstructNormal point into
                                            // the plot, so on Rhino 6 or later
                                            // ParallelOffsetLineXY moves every side toward the
                                            // plot interior.
                                            if (polygon.ClosedCurveOrientation(Plane.WorldXY) == CurveOrientation.CounterClockwise)
                                            {
                                                polygon.Reverse();
                                            }

                                            // Segments shorter than 0.001 are removed before the
                                            // polyline is extracted, so tiny slivers do not become
                                            // sides with their own labels and offsets.
                                            polygon.RemoveShortSegments(1.0 / 1000.0);

                                            Polyline _ppl = new Polyline();
                                            // Plots that do not reduce to a polyline of three or
                                            // more segments are skipped without a warning.
                                            if (polygon.TryGetPolyline(out _ppl) && _ppl.IsValid && _ppl.SegmentCount > 2)
                                            {
                                                List<bool[]> angles180P = new List<bool[]>();
                                                List<bool[]> angles90CCWP = new List<bool[]>();
                                                List<bool[]> angles90CWP = new List<bool[]>();

                                                Point3d plotCenter = AreaMassProperties.Compute(polygon).Centroid;

                                                Line[] segments = _ppl.GetSegments();
                                                // Zero-length segments are dropped because they have
                                                // no direction from which to build a normal.
                                                List<Line> lTemp = new List<Line>();
                                                for (int i = 0; i < segments.Length; i++)
                                                {
                                                    if (segments[i].Length != 0)
                                                    {
                                                        lTemp.Add(segments[i]);
                                                    }
                                                }
                                                segments = lTemp.ToArray();

                                                // _nl, asignStrings and sn are all indexed by
                                                // segment position; _nl receives each side's offset
                                                // line and asignStrings its label.
                                                Line[] _nl = new Line[segments.Length];
                                                string[] asignStrings = new string[segments.Length];
                                                List<int> sideIndices = new List<int>();
                                                Vector3d[] sn = new Vector3d[segments.Length];
                                                Vector3d _testZ = new Vector3d(0, 0, 1);
                                                // sn[ss] is the unit normal of side ss; with the
                                                // clockwise orientation set above it points into the
                                                // plot.
                                                for (int ss = 0; ss < segments.Length; ss++)
                                                {
                                                    sn[ss] = ConstructNormal(segments[ss], _testZ);
                                                }

                                                // Each window spans ± tolerance around π, π/2 and
                                                // 3π/2. With the default π/4, a relative angle of
                                                // 100° (about 1.75 rad) falls in (π/4, 3π/4) and
                                                // joins the 90CCW set, while 200° falls in (3π/4,
                                                // 5π/4) and counts as opposite.
                                                double angle180PiMinus = Math.PI - _tolerance;
                                                double angle180PiPlus = Math.PI + _tolerance;
                                                double angleDIVPiMinus = (Math.PI / 2.0) - _tolerance;
                                                double angleDIVPiPlus = (Math.PI / 2.0) + _tolerance;
                                                double angle3xDIVPiMinus = (3.0 * Math.PI / 2.0) - _tolerance;
                                                double angle3xDIVPiPlus = (3.0 * Math.PI / 2.0) + _tolerance;

                                                // A side is a front side when its start, end and
                                                // midpoint all lie within 0.5 of the block outline;
                                                // testing the midpoint rejects a side running from
                                                // one block edge to another across the block, whose
                                                // ends touch the outline but whose middle does not.
                                                for (int ss = 0; ss < segments.Length; ss++)
                                                {
                                                    Point3d p0 = _pblock.ClosestPoint(segments[ss].From);
                                                    Point3d p1 = _pblock.ClosestPoint(segments[ss].To);
                                                    Point3d p2 = _pblock.ClosestPoint(segments[ss].PointAt(0.5));
                                                    double distToSegPointStart = p0.DistanceTo(segments[ss].From);
                                                    double distToSegPointEnd = p1.DistanceTo(segments[ss].To);
                                                    double distToSegPointMid = p2.DistanceTo(segments[ss].PointAt(0.5));
                                                    if (Math.Abs(distToSegPointStart) <= _intersectionTol && Math.Abs(distToSegPointEnd) <= _intersectionTol && Math.Abs(distToSegPointMid) <= _intersectionTol)
                                                    {
                                                        sideIndices.Add(ss);
                                                    }
                                                }

                                                // For each front side, three boolean arrays with one
                                                // entry per plot side record which sides are
                                                // opposite to it, in the 90CCW window or in the 90CW
                                                // window; the arrays are stored in front-side order
                                                // in angles180P, angles90CCWP and angles90CWP.
                                                GH_Integer[] _plotData = new GH_Integer[sideIndices.Count];
                                                for (int ss = 0; ss < sideIndices.Count; ss++)
                                                {
                                                    double[] angles = new double[sn.Length];
                                                    List<bool> _p = new List<bool>();
                                                    List<bool> _p90CCW = new List<bool>();
                                                    List<bool> _p90CW = new List<bool>();
                                                    _plotData[ss] = new GH_Integer(sideIndices[ss]);
                                                    for (int i = 0; i < sn.Length; i++)
                                                    {
                                                        // A side is not compared with itself; its own
                                                        // entries stay false.
                                                        if (i != sideIndices[ss])
                                                        {
                                                            // VectorAngle in world XY returns a value from 0 to
                                                            // 2π, which lets the π/2 and 3π/2 windows tell the
                                                            // two perpendicular directions apart.
                                                            angles[i] = Vector3d.VectorAngle(sn[sideIndices[ss]], sn[i], Plane.WorldXY);
                                                            // The windows are tested in this order, so when a
                                                            // large tolerance makes them overlap the opposite
                                                            // window wins over 90CCW, and 90CCW over 90CW.
                                                            if (angles[i] > angle180PiMinus && angles[i] < angle180PiPlus)
                                                            {
                                                                _p.Add(true);
                                                                _p90CCW.Add(false);
                                                                _p90CW.Add(false);
                                                            }
                                                            else if (angles[i] > angleDIVPiMinus && angles[i] < angleDIVPiPlus)
                                                            {
                                                                _p.Add(false);
                                                                _p90CCW.Add(true);
                                                                _p90CW.Add(false);
                                                            }
                                                            else if (angles[i] > angle3xDIVPiMinus && angles[i] < angle3xDIVPiPlus)
                                                            {
                                                                _p.Add(false);
                                                                _p90CCW.Add(false);
                                                                _p90CW.Add(true);
                                                            }
                                                            else
                                                            {
                                                                _p.Add(false);
                                                                _p90CCW.Add(false);
                                                                _p90CW.Add(false);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _p.Add(false);
                                                            _p90CCW.Add(false);
                                                            _p90CW.Add(false);
                                                        }
                                                    }
                                                    angles180P.Add(_p.ToArray());
                                                    angles90CCWP.Add(_p90CCW.ToArray());
                                                    angles90CWP.Add(_p90CW.ToArray());
                                                }
                                                _plotIndices.Add(_plotData.ToArray());

                                                // Second pass over every side: front sides take the
                                                // road buffer, and the others are labelled by how
                                                // the front sides see them and take the back or side
                                                // setback.
                                                GH_Line[] newSegments = new GH_Line[segments.Length];
                                                for (int i = 0; i < segments.Length; i++)
                                                {
                                                    Line offsetLine = new Line();
                                                    if (sideIndices.Contains(i))
                                                    {
                                                        asignStrings[i] = "f";
                                                        // A zero distance keeps the side where it is; only
                                                        // non-zero distances are offset and recorded.
                                                        if (bufferRoad != 0)
                                                        {
                                                            offsetLine = ParallelOffsetLineXY(segments[i], bufferRoad);
                                                            _roadBufferPrivatePlot.Add(bufferRoad);
                                                            try
                                                            {
                                                                _nl[i] = offsetLine;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                System.Console.WriteLine("The following exception was thrown: " + ex);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            _nl[i] = segments[i];
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Counts, over all front sides, how many see this
                                                        // side as opposite, as 90CCW and as 90CW.
                                                        int _90CCW = 0;
                                                        int _90CW = 0;
                                                        int _180 = 0;
                                                        for (int j = 0; j < angles180P.Count; j++)
                                                        {
                                                            bool[] bb = angles180P[j];
                                                            bool[] bb90CCW = angles90CCWP[j];
                                                            bool[] bb90CW = angles90CWP[j];
                                                            if (bb[i])
                                                                _180++;
                                                            if (bb90CCW[i])
                                                                _90CCW++;
                                                            if (bb90CW[i])
                                                                _90CW++;
                                                        }
                                                        // Dividing each count and the threshold by the same
                                                        // front count reduces these tests to plain counts:
                                                        // the side gets "b" when at least one front sees it
                                                        // as opposite and none sees it as perpendicular, or
                                                        // when the plot has no front side at all. Otherwise
                                                        // any 90CCW sighting gives "l", then any 90CW gives
                                                        // "r", else "o". Example: a corner plot fronting on
                                                        // sides 0 and 1 has side 2 opposite side 0 but
                                                        // perpendicular to side 1, so side 2 is not "b".
                                                        if (sideIndices.Count == 0 || ((double)_180 / sideIndices.Count >= (1.0 / sideIndices.Count) && (double)_90CCW / sideIndices.Count < (1.0 / sideIndices.Count) && (double)_90CW / sideIndices.Count < (1.0 / sideIndices.Count)))
                                                        {
                                                            if (backSB != 0)
                                                            {
                                                                offsetLine = ParallelOffsetLineXY(segments[i], backSB);
                                                                _roadBufferPrivatePlot.Add(backSB);
                                                                _nl[i] = offsetLine;
                                                            }
                                                            else
                                                            {
                                                                _nl[i] = segments[i];
                                                            }
                                                            asignStrings[i] = "b";
                                                        }
                                                        else if ((double)_90CCW / sideIndices.Count >= (1.0 / sideIndices.Count))
                                                        {
                                                            if (bufferSB != 0)
                                                            {
                                                                offsetLine = ParallelOffsetLineXY(segments[i], bufferSB);
                                                                _roadBufferPrivatePlot.Add(bufferSB);
                                                                _nl[i] = offsetLine;
                                                            }
                                                            else
                                                            {
                                                                _nl[i] = segments[i];
                                                            }
                                                            asignStrings[i] = "l";
                                                        }
                                                        else if ((double)_90CW / sideIndices.Count >= (1.0 / sideIndices.Count))
                                                        {
                                                            if (bufferSB != 0)
                                                            {
                                                                offsetLine = ParallelOffsetLineXY(segments[i], bufferSB);
                                                                _roadBufferPrivatePlot.Add(bufferSB);
                                                                _nl[i] = offsetLine;
                                                            }
                                                            else
                                                            {
                                                                _nl[i] = segments[i];
                                                            }
                                                            asignStrings[i] = "r";
                                                        }
                                                        else
                                                        {
                                                            if (bufferSB != 0)
                                                            {
                                                                offsetLine = ParallelOffsetLineXY(segments[i], bufferSB);
                                                                _roadBufferPrivatePlot.Add(bufferSB);
                                                                _nl[i] = offsetLine;
                                                            }
                                                            else
                                                            {
                                                                _nl[i] = segments[i];
                                                            }
                                                            // Sides that match no window take the side setback,
                                                            // the same as "l" and "r".
                                                            asignStrings[i] = "o";
                                                        }
                                                    }
                                                    // newSegments and asignedP stay aligned with
                                                    // segments, so corner reconstruction sees the offset
                                                    // sides in the plot's clockwise order.
                                                    newSegments[i] = new GH_Line(_nl[i]);
                                                    GH_String tmpAsignStrings = new GH_String(asignStrings[i]);
                                                    asignedP.Add(tmpAsignStrings);
                                                }

                                                // Intersects neighbouring offset sides to rebuild a
                                                // closed outline; the plot polyline is passed along
                                                // for its point-in-plot check.
                                                GH_Curve _polyLinesP = PolyCurveFromLines(newSegments, _ppl);

                                                // Large setbacks can make the rebuilt outline cross
                                                // itself; any self-intersection found at tolerance
                                                // 0.1 sends it through DetangleIntersection.
                                                var _nglP = Intersection.CurveSelf(_polyLinesP.Value, 0.1);
                                                double gTol = 0.01;
                                                if (_nglP.Count > 0)
                                                {
                                                    Curve c0P = _polyLinesP.Value;
                                                    List<PolyCurve> joins = new List<PolyCurve>();
                                                    // Each returned loop is judged on its own, so one
                                                    // plot can yield several outlines or none.
                                                    joins = DetangleIntersection(c0P);

                                                    for (int j = 0; j < joins.Count; j++)
                                                    {
                                                        if (joins[j].IsValid)
                                                        {
                                                            // The required clearance starts as the road buffer
                                                            // and is replaced once the closest plot point is
                                                            // matched to a labelled side.
                                                            double buffRLP = bufferRoad;
                                                            Point3d ppPP0, ppPP1;
                                                            // ppPP0 lies on the loop and ppPP1 on the plot
                                                            // polygon; their distance is the loop's clearance
                                                            // from the plot.
                                                            joins[j].ClosestPoints(polygon, out ppPP0, out ppPP1);
                                                            double distOffsetCurvesP = ppPP0.DistanceTo(ppPP1);

                                                            // The first side within 0.01 of ppPP1 decides which
                                                            // rule the clearance is checked against; at a corner
                                                            // shared by two sides, the one earlier in order
                                                            // wins.
                                                            for (int i = 0; i < segments.Length; i++)
                                                            {
                                                                if (segments[i].DistanceTo(ppPP1, true) <= gTol)
                                                                {
                                                                    if (asignStrings[i].Equals("f"))
                                                                    {
                                                                        buffRLP = bufferRoad;
                                                                    }
                                                                    else if (asignStrings[i].Equals("b"))
                                                                    {
                                                                        buffRLP = backSB;
                                                                    }
                                                                    else
                                                                    {
                                                                        buffRLP = bufferSB;
                                                                    }
                                                                    break;
                                                                }
                                                            }
                                                            // Loops closer to the plot than the required
                                                            // distance minus 0.01 are dropped without a warning.
                                                            // Example: with a back setback of 3, a clearance of
                                                            // 2.995 passes because 2.995 ≥ 2.99, while 2.5 drops
                                                            // the loop.
                                                            if (distOffsetCurvesP >= buffRLP - gTol)
                                                            {
                                                                outputPoly = new GH_Curve(joins[j]);
                                                                _buildableAreaPolyList.Append(outputPoly, curPath);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // An outline without self-intersections must also be
                                                    // non-linear, valid and closed; PolyCurveFromLines
                                                    // returns an empty curve when its points do not
                                                    // close.
                                                    if (!_polyLinesP.Value.IsLinear() && _polyLinesP.Value.IsValid && _polyLinesP.Value.IsClosed)
                                                    {
                                                        double buffRLP = bufferRoad;
                                                        Point3d ppPP0, ppPP1;
                                                        _polyLinesP.Value.ClosestPoints(polygon, out ppPP0, out ppPP1);
                                                        double distOffsetCurvesP = ppPP0.DistanceTo(ppPP1);

                                                        for (int i = 0; i < segments.Length; i++)
                                                        {
                                                            if (segments[i].DistanceTo(ppPP1, true) <= gTol)
                                                            {
                                                                if (asignStrings[i].Equals("f"))
                                                                {
                                                                    buffRLP = bufferRoad;
                                                                }
                                                                else if (asignStrings[i].Equals("b"))
                                                                {
                                                                    buffRLP = backSB;
                                                                }
                                                                else
                                                                {
                                                                    buffRLP = bufferSB;
                                                                }
                                                                break;
                                                            }
                                                        }
                                                        // Same clearance test as for detangled loops, but a
                                                        // failure here raises a warning naming the plot
                                                        // path.
                                                        if (distOffsetCurvesP >= buffRLP - gTol)
                                                        {
                                                            _buildableAreaPolyList.Append(_polyLinesP, curPath);
                                                        }
                                                        else
                                                        {
                                                            string msg = "Buildable area could not be computed for plot in path " + @"{" + b + ", " + p + "}.";
                                                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Reached when the rebuilt outline is linear,
                                                        // invalid or open.
                                                        string msg = "Buildable area could not be computed for plot in path " + @"{" + b + ", " + p + "}.";
                                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return _buildableAreaPolyList;
        }

        /// <summary>
        /// Splits a closed, self-crossing polygonal curve into loops. It scans non-adjacent segment
        /// pairs for the first crossing, cuts the curve there into two closed pieces, recurses into
        /// any piece that still self-intersects and returns the finished pieces oriented clockwise;
        /// when no crossing pair is found it returns one PolyCurve of the segments the outer loop
        /// visited.
        /// </summary>
        private List<PolyCurve> DetangleIntersection(Curve _curve)
        {
            List<PolyCurve> _polyCurves = new List<PolyCurve>();
            PolyCurve _polyCurve = new PolyCurve();

            Curve[] _segments = _curve.DuplicateSegments();
            // Segment j is compared with segments from j + 2 onward, skipping j + 1, which shares
            // a vertex with it.
            for (int j = 0; j < _segments.Length - 1; j++)
            {
                Line l0 = new Line(_segments[j].PointAtStart, _segments[j].PointAtEnd);
                int k = _segments.Length;
                // For segment 0 the last segment is skipped as well, since on a closed curve it
                // meets segment 0 at the start point.
                if (j == 0)
                {
                    k -= 1;
                }
                for (int i = j + 2; i < k; i++)
                {
                    Line l1 = new Line(_segments[i].PointAtStart, _segments[i].PointAtEnd);
                    // LineLine gives parameter z on l0 and a on l1 for the infinite lines through
                    // the two segments.
                    Intersection.LineLine(l0, l1, out double z, out double a);
                    // Both parameters within [0, 1] means the two finite segments actually cross.
                    if (z >= 0.0 && z <= 1.0 && a >= 0.0 && a <= 1.0)
                    {
                        // A crossing at both start points ends the scan for this j, and segment j
                        // is then added to the running curve.
                        if (z == 0.0 && a == 0.0)
                        {
                            break;
                        }
                        Point3d pointA = l0.PointAt(z);
                        Point3d pointB = l1.PointAt(a);
                        PolyCurve _curveA = new PolyCurve();
                        PolyCurve _curveB = new PolyCurve();
                        // Example with segments 0 to 5 crossing between j = 1 and i = 4: piece A
                        // is segment 0, segment 1 up to the crossing, segment 4 from the crossing,
                        // then segment 5; piece B is the rest of segment 1, segments 2 and 3, and
                        // segment 4 up to the crossing. Both pieces close because pointA and
                        // pointB coincide at the crossing.
                        for (int m = 0; m < _segments.Length; m++)
                        {
                            if (m == j)
                            {
                                Line _lineATo0 = new Line(_segments[m].PointAtStart, pointA);
                                _curveA.Append(_lineATo0);
                                Line _lineATo1 = new Line(pointA, _segments[m].PointAtEnd);
                                _curveB.Append(_lineATo1);
                            }
                            else if (m == i)
                            {
                                Line _lineBTo0 = new Line(pointB, _segments[m].PointAtEnd);
                                _curveA.Append(_lineBTo0);
                                Line _lineBTo1 = new Line(_segments[m].PointAtStart, pointB);
                                _curveB.Append(_lineBTo1);
                            }
                            else if (m < j || m > i)
                            {
                                _curveA.Append(_segments[m]);
                            }
                            else if (m > j && m < i)
                            {
                                _curveB.Append(_segments[m]);
                            }
                        }
                        // Pieces that still cross themselves are split again; the recursion ends
                        // when a piece shows no self-intersection at tolerance 0.1.
                        if (Intersection.CurveSelf(_curveA, 0.1).Count > 0)
                        {
                            List<PolyCurve> _tmpCurves = DetangleIntersection(_curveA);
                            for (int y = 0; y < _tmpCurves.Count; y++)
                            {
                                _polyCurves.Add(_tmpCurves[y]);
                            }
                        }
                        else
                        {
                            // Finished pieces are turned clockwise to match the orientation given
                            // to plots before offsetting.
                            if (_curveA.ClosedCurveOrientation(Vector3d.ZAxis) == CurveOrientation.CounterClockwise)
                            {
                                _curveA.Reverse();
                            }

                            _polyCurves.Add(_curveA);
                        }
                        if (Intersection.CurveSelf(_curveB, 0.1).Count > 0)
                        {
                            List<PolyCurve> _tmpCurves = DetangleIntersection(_curveB);
                            for (int y = 0; y < _tmpCurves.Count; y++)
                            {
                                _polyCurves.Add(_tmpCurves[y]);
                            }
                        }
                        else
                        {
                            if (_curveB.ClosedCurveOrientation(Vector3d.ZAxis) == CurveOrientation.CounterClockwise)
                            {
                                _curveB.Reverse();
                            }

                            _polyCurves.Add(_curveB);
                        }
                        // Returns after the first crossing; any further crossings are handled
                        // inside the recursive calls.
                        return _polyCurves;
                    }
                }
                _polyCurve.Append(_segments[j]);
            }


            _polyCurves.Add(_polyCurve);
            return _polyCurves;
        }

        /// <summary>
        /// Uses the same scan as DetangleIntersection but, at the first crossing, keeps only one of
        /// the two pieces; it returns that piece, or an empty PolyCurve when no crossing is found.
        /// </summary>
        private PolyCurve SolveIntersection(Curve _curve)
        {
            PolyCurve polyCurve = new PolyCurve();

            Curve[] _segments = _curve.DuplicateSegments();
            for (int j = 0; j < _segments.Length - 1; j++)
            {
                Line l0 = new Line(_segments[j].PointAtStart, _segments[j].PointAtEnd);
                int k = _segments.Length;
                if (j == 0)
                {
                    k -= 1;
                }
                for (int i = j + 2; i < k; i++)
                {
                    Line l1 = new Line(_segments[i].PointAtStart, _segments[i].PointAtEnd);
                    Intersection.LineLine(l0, l1, out double z, out double a);
                    if (z >= 0.0 && z <= 1.0 && a >= 0.0 && a <= 1.0)
                    {
                        if (z == 0.0 && a == 0.0)
                        {
                            break;
                        }
                        Point3d pointS = l0.PointAt(z);
                        Point3d pointT = l1.PointAt(a);
                        double d0 = pointS.DistanceTo(l0.From);
                        double d1 = pointS.DistanceTo(l0.To);

                        // The kept piece depends on where the crossing sits on segment j: at least
                        // as far from its start as from its end keeps the piece made of segments
                        // before j and after i, otherwise the piece between j and i. Example:
                        // segment j from (0,0) to (10,0) crossed at x = 7 gives d0 = 7 and d1 = 3,
                        // so the first piece is kept.
                        if (d0 >= d1)
                        {
                            for (int m = 0; m < _segments.Length; m++)
                            {
                                if (m == j)
                                {
                                    Line _lineSTo0 = new Line(_segments[m].PointAtStart, pointS);
                                    polyCurve.Append(_lineSTo0);
                                }
                                else if (m == i)
                                {
                                    Line _lineTTo1 = new Line(pointT, _segments[m].PointAtEnd);
                                    polyCurve.Append(_lineTTo1);
                                }
                                else if (m < j || m > i)
                                {
                                    polyCurve.Append(_segments[m]);
                                }
                            }
                        }
                        else
                        {
                            for (int m = 0; m < _segments.Length; m++)
                            {
                                if (m == j)
                                {
                                    Line _lineSTo0 = new Line(pointS, _segments[m].PointAtEnd);
                                    polyCurve.Append(_lineSTo0);
                                }
                                else if (m == i)
                                {
                                    Line _lineTTo1 = new Line(_segments[m].PointAtStart, pointT);
                                    polyCurve.Append(_lineTTo1);
                                }
                                else if (m > j && m < i)
                                {
                                    polyCurve.Append(_segments[m]);
                                }
                            }
                        }
                        return polyCurve;
                    }
                }
            }

            return polyCurve;
        }

        /// <summary>
        /// Flattens all inputs and, for each block in flattened order, collects the plots whose
        /// centroid lies inside it with one road, side and back value per collected plot. Rejected
        /// blocks get a placeholder entry so indices stay aligned with the input, while rejected
        /// plots are reported or silently left out. The returned plot groups, the three rule lists
        /// and _nBlocks all share the same first index.
        /// </summary>
        private List<List<GH_Curve>> BuildTreeStructure(GH_Structure<GH_Curve> _blocks, GH_Structure<GH_Curve> _plots, GH_Structure<GH_Number> _roadBuffer, GH_Structure<GH_Number> _sideSetback, GH_Structure<GH_Number> _backSetback, out List<List<GH_Number>> _roadB, out List<List<GH_Number>> _sideS, out List<List<GH_Number>> _backS, out List<GH_Curve> _nBlocks)
        {
            List<List<GH_Curve>> _plotsListTmp = new List<List<GH_Curve>>();
            List<GH_Curve> _newBlocks = new List<GH_Curve>();
            // Flattening discards the input tree paths, so blocks and plots are matched by
            // geometry alone and rule values by flat position.
            List<GH_Curve> _blocksListTmp = _blocks.FlattenData();
            List<GH_Curve> _plotsTmp = _plots.FlattenData();
            List<GH_Number> _roadBufferTmp = _roadBuffer.FlattenData();
            List<GH_Number> _sideSetbackTmp = _sideSetback.FlattenData();
            List<GH_Number> _backSetbackTmp = _backSetback.FlattenData();
            _roadB = new List<List<GH_Number>>();
            _sideS = new List<List<GH_Number>>();
            _backS = new List<List<GH_Number>>();

            int y = 0;
            // Gap tolerance of 10 model units for closing open plots; open plots whose ends are
            // farther apart stay open.
            double gTol = 10.0;
            foreach (var i in _blocksListTmp)
            {
                Polyline _block = new Polyline();
                // A null, invalid or non-polyline block still adds one empty curve and one zero
                // per rule list, keeping block index y aligned across every list.
                if (i == null)
                {
                    string msg = "Block curve in path " + @"{" + y + @"}" + " is null.";
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                    _newBlocks.Add(new GH_Curve());
                    _plotsListTmp.Add(new List<GH_Curve>() { new GH_Curve() });
                    _roadB.Add(new List<GH_Number>() { new GH_Number(0) });
                    _sideS.Add(new List<GH_Number>() { new GH_Number(0) });
                    _backS.Add(new List<GH_Number>() { new GH_Number(0) });
                }
                else
                if (!i.IsValid)
                {
                    string msg = "Block curve in path " + @"{" + y + @"}" + " is not valid: " + i.IsValidWhyNot;
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                    _newBlocks.Add(new GH_Curve());
                    _plotsListTmp.Add(new List<GH_Curve>() { new GH_Curve() });
                    _roadB.Add(new List<GH_Number>() { new GH_Number(0) });
                    _sideS.Add(new List<GH_Number>() { new GH_Number(0) });
                    _backS.Add(new List<GH_Number>() { new GH_Number(0) });
                }
                else
                {
                    // The block must be a polyline of three or more segments; _block is reused
                    // below as the polygon for the centroid test.
                    if (i.Value.TryGetPolyline(out _block) && _block.IsValid && _block.SegmentCount > 2)
                    {
                        _newBlocks.Add(i);
                    }
                    else
                    {
                        string _msg_plot0 = "Block curve in path " + @"{" + y + @"}" + " could not be computed.";
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, _msg_plot0);
                        // A block that is not a polyline with at least 3 segments gets the same
                        // placeholder entry as an invalid block, and the later blocks go on.
                        _newBlocks.Add(new GH_Curve());
                        _plotsListTmp.Add(new List<GH_Curve>() { new GH_Curve() });
                        _roadB.Add(new List<GH_Number>() { new GH_Number(0) });
                        _sideS.Add(new List<GH_Number>() { new GH_Number(0) });
                        _backS.Add(new List<GH_Number>() { new GH_Number(0) });
                        // The continue skips the y++ at the end of the loop, so y is advanced
                        // here.
                        y++;
                        continue;
                    }


                    List<GH_Curve> _plotsTmpList = new List<GH_Curve>();
                    List<GH_Number> _roadBufferListTmp = new List<GH_Number>();
                    List<GH_Number> _sideSetbackListTmp = new List<GH_Number>();
                    List<GH_Number> _backSetbackListTmp = new List<GH_Number>();
                    int z = 0;
                    // Every plot in the flattened input is tested against this block, so a plot
                    // whose centroid lies in two overlapping blocks is collected under both, and
                    // one inside no block is dropped without a warning. z counts all plots, null
                    // or invalid ones included, so it is the plot's flat input index.
                    foreach (var j in _plotsTmp)
                    {
                        if (j == null)
                        {
                            string msg = "Plot curve (count = " + z + ") is null.";
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                        }
                        else
                        if (!j.IsValid)
                        {
                            string msg = "Plot curve (count = " + z + ") is not valid: " + j.IsValidWhyNot;
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                        }
                        else
                        {
                            // Open plots are closed when their end gap is within gTol, with a
                            // warning; otherwise the bounding-box centre stands in for the area
                            // centroid, which needs a closed curve.
                            bool isClosed = j.Value.IsClosed;
                            Point3d crvCPT = new Point3d();
                            if (!isClosed)
                            {
                                if (j.Value.IsClosable(gTol))
                                {
                                    isClosed = j.Value.MakeClosed(gTol);
                                    crvCPT = AreaMassProperties.Compute(j.Value).Centroid;
                                    string _msg_plot = "Plot curve in path " + @"{" + y + ", " + z + "}" + " has been closed (distance between end points <= " + gTol + ") and computed. Please review the geometry.";
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, _msg_plot);
                                }
                                else
                                {
                                    crvCPT = j.Value.GetBoundingBox(false).Center;
                                }
                            }
                            else
                            {
                                crvCPT = AreaMassProperties.Compute(j.Value).Centroid;
                            }
                            // Plots with two or fewer spans are dropped; the centroid test uses
                            // IsInside, which also counts points lying on the block outline.
                            if (j.Value.SpanCount > 2 && IsInside(crvCPT, _block))
                            {
                                // An open plot inside the block is kept as an empty placeholder
                                // with zero rules, so it still takes a slot under this block.
                                if (!isClosed)
                                {
                                    string msg = "Plot curve in path " + @"{" + y + ", " + z + "}" + " is not closed and will not be computed.";
                                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, msg);
                                    _plotsTmpList.Add(new GH_Curve());
                                    _roadBufferListTmp.Add(new GH_Number(0));
                                    _sideSetbackListTmp.Add(new GH_Number(0));
                                    _backSetbackListTmp.Add(new GH_Number(0));
                                }
                                else
                                {
                                    _plotsTmpList.Add(j);

                                    #region ROAD BUFFER REQUIREMENTS
                                    // Each rule is matched to the plot by count: one value per
                                    // plot uses the flat plot index z, one per block uses block
                                    // index y, a single value applies everywhere, any other count
                                    // cycles with z modulo the count, and no values gives 0.
                                    // Example: 10 plots, 3 blocks and 4 road values match neither
                                    // count, so plot z = 6 takes value 6 % 4 = 2. When plot and
                                    // block counts are equal, the per-plot rule wins.
                                    if (_roadBufferTmp.Count == _plotsTmp.Count)
                                    {
                                        _roadBufferListTmp.Add(new GH_Number(_roadBufferTmp[z]));
                                    }
                                    else if (_roadBufferTmp.Count == _blocksListTmp.Count)
                                    {
                                        _roadBufferListTmp.Add(new GH_Number(_roadBufferTmp[y]));
                                    }
                                    else if (_roadBufferTmp.Count == 1)
                                    {
                                        _roadBufferListTmp.Add(new GH_Number(_roadBufferTmp[0]));
                                    }
                                    else
                                    {
                                        int _roadBufferTmp_count = _roadBufferTmp.Count;
                                        if (_roadBufferTmp_count != 0)
                                        {
                                            _roadBufferListTmp.Add(new GH_Number(_roadBufferTmp[z % _roadBufferTmp_count]));
                                        }
                                        else
                                        {
                                            _roadBufferListTmp.Add(new GH_Number(0));
                                        }
                                    }

                                    // Side setbacks follow the same matching as the road buffer.
                                    if (_sideSetbackTmp.Count == _plotsTmp.Count)
                                    {
                                        _sideSetbackListTmp.Add(new GH_Number(_sideSetbackTmp[z]));
                                    }
                                    else if (_sideSetbackTmp.Count == _blocksListTmp.Count)
                                    {
                                        _sideSetbackListTmp.Add(new GH_Number(_sideSetbackTmp[y]));
                                    }
                                    else if (_sideSetback.DataCount == 1)
                                    {
                                        _sideSetbackListTmp.Add(new GH_Number(_sideSetbackTmp[0]));
                                    }
                                    else
                                    {
                                        int _sideSetbackTmp_count = _sideSetbackTmp.Count;
                                        if (_sideSetbackTmp_count != 0)
                                        {
                                            _sideSetbackListTmp.Add(new GH_Number(_sideSetbackTmp[z % _sideSetbackTmp_count]));
                                        } else
                                        {
                                            _sideSetbackListTmp.Add(new GH_Number(0));
                                        }
                                    }

                                    // Back setbacks follow the same matching, with the per-block
                                    // test made on the trees' item counts.
                                    if (_backSetbackTmp.Count == _plotsTmp.Count)
                                    {
                                        _backSetbackListTmp.Add(new GH_Number(_backSetbackTmp[z]));
                                    }
                                    else if (_backSetback.DataCount == _blocks.DataCount)
                                    {
                                        _backSetbackListTmp.Add(new GH_Number(_backSetbackTmp[y]));
                                    }
                                    else if (_backSetback.DataCount == 1)
                                    {
                                        _backSetbackListTmp.Add(new GH_Number(_backSetbackTmp[0]));
                                    }
                                    else
                                    {
                                        int _backSetbackTmp_count = _backSetbackTmp.Count;
                                        if (_backSetbackTmp_count != 0)
                                        {
                                            _backSetbackListTmp.Add(new GH_Number(_backSetbackTmp[z % _backSetbackTmp_count]));
                                        }
                                        else
                                        {
                                            _backSetbackListTmp.Add(new GH_Number(0));
                                        }
                                    }
                                    #endregion
                                }

                            }
                        }
                        // z advances for every plot, skipped or not.
                        z++;
                    }

                    // Each kept plot added exactly one value to each rule list, so these lists
                    // match _plotsTmpList in length.
                    _sideS.Add(_sideSetbackListTmp);
                    _roadB.Add(_roadBufferListTmp);
                    _backS.Add(_backSetbackListTmp);

                    _plotsListTmp.Add(_plotsTmpList);
                }
                y++;
            }
            // _nBlocks has one entry per flattened input block, placeholders included.
            _nBlocks = _newBlocks;

            return _plotsListTmp;
        }

        /// <summary>
        /// Rebuilds a closed polygon from offset sides given in order by intersecting each side
        /// with the one before it. When an offset pushes a corner behind the previous one on the
        /// same side, that side is passed over and the side before it is intersected instead. The
        /// result is a closed PolylineCurve, or an empty one when the points do not close.
        /// </summary>
        private GH_Curve PolyCurveFromLines(GH_Line[] _setBacks, Polyline _plot)
        {

            List<Point3d> _posPts = new List<Point3d>();
            Line[] _segments = new Line[_setBacks.Length];
            for (int i = 0; i < _setBacks.Length; i++)
            {
                _segments[i] = _setBacks[i].Value;
            }

            // prevPt is the corner from the previous step and prevPtSB the latest added; intS
            // turns true after the first corner, intSkpMmr records that the first corner needed a
            // look-back, and angleSkp with reInsert holds one corner set aside for possible
            // restoration.
            Point3d prevPt = new Point3d();
            Point3d prevPtSB = new Point3d();
            bool intSkpMmr = false;
            bool angleSkp = false;
            bool intS = false;
            List<Point3d> reInsert = new List<Point3d>();

            for (int j = 0; j < _segments.Length; j++)
            {
                Line l0 = _segments[j];
                // l1 is the previous side, wrapping so that side 0 pairs with the last side.
                Line l1 = _segments[((j - 1) + _segments.Length) % _segments.Length];
                // Angle returns false for sides heading in nearly the same direction; such a pair
                // adds no corner, so collinear consecutive sides merge into one edge.
                if (Angle(l1, l0))
                {
                    // Parameters are for the infinite lines, a0 on l1 and b0 on l0, so a corner
                    // may lie beyond the ends of the offset sides.
                    Intersection.LineLine(l1, l0, out double a0, out double b0);
                    Point3d pAtL0 = l0.PointAt(b0);
                    Point3d pAtL1 = l1.PointAt(a0);
                    // The two parameter points must coincide within 0.001, meaning the lines
                    // really meet rather than pass each other.
                    if (pAtL1.DistanceTo(l0.PointAt(b0)) <= 0.001)
                    {
                        if (intS)
                        {
                            // Both the previous corner and the new one lie on l1, so the edge
                            // between them should run the same way as l1. The dot product of the
                            // two normals is then positive; it is negative when the offset has
                            // pushed the new corner behind the previous one, so side l1 has
                            // vanished.
                            Line inspectLine = new Line(prevPt, pAtL0);
                            Vector3d vector3d = ConstructNormal(inspectLine, Vector3d.ZAxis);
                            Vector3d _oS1 = ConstructNormal(l1, Vector3d.ZAxis);
                            if (Vector3d.Multiply(vector3d, _oS1) > 0)
                            {
                                _posPts.Add(pAtL0);
                                prevPtSB = pAtL0;
                            }
                            else
                            {
                                // a0 at or before prevPt's parameter on l1 confirms that the new
                                // corner lies behind the previous one.
                                if (a0 <= l1.ClosestParameter(prevPt))
                                {
                                    // The first time, the previous corner is removed and kept in
                                    // reInsert; the next time, the kept corner replaces the
                                    // previous one if it lies inside the plot polyline.
                                    if (!angleSkp)
                                    {
                                        _posPts.Remove(prevPt);
                                        reInsert.Add(prevPt);
                                        angleSkp = true;
                                    }
                                    else
                                    if (IsInside(reInsert[0], _plot))
                                    {
                                        _posPts.Remove(prevPt);
                                        _posPts.Add(reInsert[0]);
                                        reInsert.RemoveAt(0);
                                        angleSkp = false;
                                    }
                                }
                                // With l1 passed over, l0 is intersected with the side two places
                                // back to form the corner instead.
                                l1 = _segments[((j - 2) + _segments.Length) % _segments.Length];
                                if (Angle(l1, l0))
                                {
                                    Intersection.LineLine(l1, l0, out a0, out b0);
                                    pAtL0 = l0.PointAt(b0);
                                    pAtL1 = l1.PointAt(a0);
                                    if (pAtL1.DistanceTo(l0.PointAt(b0)) <= 0.001)
                                    {
                                        _posPts.Add(pAtL0);
                                        prevPtSB = pAtL0;
                                    }
                                }

                            }
                        }
                        else
                        {
                            // For the first corner, a0 ≥ 0 means the intersection is not behind
                            // the start of l1 on its line.
                            if (a0 >= 0)
                            {
                                _posPts.Add(pAtL0);
                            }
                            else
                            {
                                // Otherwise earlier sides (j - 2, j - 3, ...) are tried until a0
                                // becomes non-negative or the search wraps round to side j.
                                int k = 2;
                                while (a0 < 0)
                                {
                                    l1 = _segments[((j - k) + _segments.Length) % _segments.Length];
                                    if (Angle(l1, l0))
                                    {
                                        Intersection.LineLine(l1, l0, out a0, out b0);
                                        pAtL0 = l0.PointAt(b0);
                                    }
                                    if (((j - k) + _segments.Length) % _segments.Length == j)
                                    {
                                        break;
                                    }
                                    k++;
                                }
                                _posPts.Add(pAtL0);
                                // intSkpMmr stops the closing step from recomputing the first
                                // point, which was already found by look-back.
                                intSkpMmr = true;
                            }
                            intS = true;
                            prevPtSB = pAtL0;
                        }
                    }
                }
                if (j == _segments.Length - 1) // Last iteration
                {
                    // Closing step: the same dot-product test checks the edge from the last corner
                    // back to the first point against the normal of the last side.
                    Point3d crvStart = _posPts[0];
                    Line inspectLine = new Line(prevPtSB, crvStart);
                    Vector3d vector3d = ConstructNormal(inspectLine, Vector3d.ZAxis);
                    Vector3d _oS0 = ConstructNormal(l0, Vector3d.ZAxis);
                    if (Vector3d.Multiply(vector3d, _oS0) > 0)
                    {
                        _posPts.Add(crvStart);
                    }
                    else
                    {
                        // If that edge runs backwards, the last corner is dropped and, unless the
                        // first corner came from a look-back, the first point is replaced by the
                        // intersection of l1 with side 0; the outline is then closed by repeating
                        // its first point.
                        _posPts.Remove(prevPtSB);
                        Line l2 = _segments[0];
                        if (Angle(l1, l2) && !intSkpMmr)
                        {
                            Intersection.LineLine(l1, l2, out double a1, out double b1);
                            crvStart = l2.PointAt(b1);
                            Point3d pAtL1 = l1.PointAt(a1);
                            if (pAtL1.DistanceTo(l2.PointAt(b1)) <= 0.001)
                            {
                                if (_posPts.Count > 0)
                                {
                                    _posPts.RemoveAt(0);
                                }
                                _posPts.Insert(0, crvStart);
                            }
                        }
                        if (_posPts.Count > 0)
                        {
                            _posPts.Add(_posPts[0]);
                        }
                    }
                }
                // The latest corner becomes prevPt for the next side's direction test.
                prevPt = prevPtSB;
            }


            // A PolylineCurve whose points do not close is replaced by an empty one, so callers
            // receive either a closed outline or an empty curve.
            PolylineCurve polyCrv = new PolylineCurve(_posPts);
            if (!polyCrv.IsClosed)
            {
                polyCrv = new PolylineCurve();
            }

            return new GH_Curve(polyCrv);
        }

        /// <summary>
        /// Moves a line sideways by _offset along its ConstructNormal normal. Example: on Rhino 6
        /// or later, the line (0,10)→(10,10) with offset 5 moves to (0,5)→(10,5); below version 6
        /// the sign flips and it moves to y = 15.
        /// </summary>
        private Line ParallelOffsetLineXY(Line _line, double _offset)
        {
            Vector3d _testZ2 = new Vector3d(0, 0, 1);
            Vector3d _fixedNormal2 = ConstructNormal(_line, _testZ2);
            // Transforming a vector ignores the scale centre, so this only stretches the unit
            // normal to length _offset.
            _fixedNormal2.Transform(Transform.Scale(_line.PointAt(0.5), _offset));
            // The direction sign depends on the running Rhino version: +1 from version 6, -1
            // below.
            int rhinoVersion = Rhino.RhinoApp.ExeVersion < 6 ? -1 : 1;
            // Line is a struct, so _line0 is a copy and the argument stays unchanged.
            Line _line0 = _line;
            _line0.Transform(Transform.Translation(Vector3d.Multiply(_fixedNormal2, rhinoVersion)));
            return _line0;
        }

        /// <summary>
        /// Returns the unit normal of a plane at the line end with the line direction as X and _v
        /// as Y, i.e. the direction crossed with _v. With _v = +Z, a line heading along +X gives
        /// (0, -1, 0): the normal points to the right of the direction of travel.
        /// </summary>
        private Vector3d ConstructNormal(Line _line, Vector3d _v)
        {
            Plane _plane = new Plane(_line.To, _line.UnitTangent, _v);

            return _plane.Normal;
        }

        /// <summary>
        /// Offsets several polygons segment by segment, reading distances from values through a
        /// counter that advances once per segment processed, across all polygons. Each polygon
        /// yields a polyline built from the corners of consecutive offset segments, or an empty
        /// polyline when its centroid is nearer a segment than that segment's distance; null or
        /// empty inputs return null.
        /// </summary>
        private List<Polyline> CustomOffset(List<Curve> polygons, List<double> values)
        {
            List<Polyline> results = new List<Polyline>();
            int rhino6 = (Rhino.RhinoApp.ExeVersion >= 6) ? 1 : -1;
            int countAll = 0;
            if ((polygons != null) && (values != null) && (polygons.Count != 0) && (values.Count != 0))
            {
                foreach (var p in polygons)
                {
                        List<Curve> crvSegments = new List<Curve>();
                        // CurveSegments with recursive set splits the polygon into its individual
                        // segments.
                        CurveSegments(crvSegments, p, true);
                            List<Line> offsetLines = new List<Line>();
                            Polyline _plTmp = new Polyline();
                            p.TryGetPolyline(out _plTmp);
                            Point3d plotCenter = AreaMassProperties.Compute(p).Centroid;
                            bool isInside = false;
                            for (int j = 0; j < crvSegments.Count(); j++)
                            {
                                // A zero distance keeps the segment as a line between its ends.
                                if (values[countAll] != 0)
                                {
                                    double paramIW = 0;
                                    crvSegments[j].ClosestPoint(plotCenter, out paramIW);
                                    // A centroid nearer to a segment than its offset distance
                                    // marks the polygon as too small and stops its segment loop.
                                    if (plotCenter.DistanceTo(crvSegments[j].PointAt(paramIW)) < values[countAll])
                                    {
                                        isInside = true;
                                        break;
                                    }
                                    else
                                    {
                                    // The segment is offset in a plane built from three fixed
                                    // points, with the distance sign flipped by Rhino version as
                                    // in ParallelOffsetLineXY; only the first resulting curve is
                                    // turned into a line.
                                    Curve[] offsets = crvSegments[j].Offset(new Plane(new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 0)), values[countAll] * rhino6, 0, CurveOffsetCornerStyle.Sharp);
                                        offsetLines.Add(new Line(offsets[0].PointAtStart, offsets[0].PointAtEnd));
                                    }
                                }
                                else
                                {
                                    offsetLines.Add(new Line(crvSegments[j].PointAtStart, crvSegments[j].PointAtEnd));
                                }
                                countAll++;
                            }
                            if (!isInside)
                            {
                                Polyline output = new Polyline();
                                // Corners come from intersecting each offset line with the next;
                                // pairs that Angle treats as parallel add no point.
                                for (int i = 0; i < offsetLines.Count() - 1; i++)
                                {
                                if (Angle(offsetLines[i], offsetLines[i + 1]))
                                {
                                    Intersection.LineLine(offsetLines[i], offsetLines[i + 1], out double z, out double a);
                                    output.Add(offsetLines[i].PointAt(z));
                                }
                            }
                                // The corner between the first and last lines is added after all
                                // others.
                                if (Angle(offsetLines[0], offsetLines[offsetLines.Count - 1]))
                                {
                                    Intersection.LineLine(offsetLines[0], offsetLines[offsetLines.Count - 1], out double b, out double c);
                                    output.Add(offsetLines[0].PointAt(b));
                                }
                                // Repeating the first point closes the polyline.
                                output.Add(output.PointAt(0));
                                results.Add(output);
                            }
                            else
                            {
                                results.Add(new Polyline());
                            }
                }
                return results;
            }
            return null;
        }

        /// <summary>
        /// Reports whether two lines differ in heading by a meaningful angle. It subtracts their
        /// Atan2 headings in XY, truncates the difference to two decimals and returns false only
        /// when the truncated value is zero, i.e. the headings differ by less than 0.01 radian.
        /// Example: 0.0099 becomes 0.99, then 0, so false; 0.012 becomes 1.2, then 1, then 0.01, so
        /// true.
        /// </summary>
        public bool Angle(Line l, Line k)
        {
            double xl1 = l.FromX;
            double xl2 = l.ToX;
            double xk1 = k.FromX;
            double xk2 = k.ToX;
            double yl1 = l.FromY;
            double yl2 = l.ToY;
            double yk1 = k.FromY;
            double yk2 = k.ToY;
            double maxAngleTol = 0.01;

            // Headings are compared as signed directions, so lines running in opposite directions
            // (difference about ±π) count as having an angle.
            double angle = Math.Atan2(yl2 - yl1, xl2 - xl1) - Math.Atan2(yk2 - yk1, xk2 - xk1);

            // This is incredibly hacky, but it will work for practical intents and purposes
            angle = angle * 100;
            angle = (int)angle;
            angle /= 100;
            if (angle > -maxAngleTol && angle < maxAngleTol)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Appends the pieces of crv to L, trying specific curve types in order; with recursive
        /// set, polycurves are flattened and polylines split into one LineCurve per span, otherwise
        /// a polyline stays one curve.
        /// </summary>
        protected void CurveSegments(List<Curve> L, Curve crv, Boolean recursive)
        {
            PolyCurve ply = crv as PolyCurve;
            if (ply != null)
            {
                // RemoveNesting turns nested polycurves into one flat list before exploding.
                if (recursive) ply.RemoveNesting();
                Curve[] segs = ply.Explode();
                foreach (Curve c in segs)
                {
                    L.Add(c.DuplicateShallow() as Curve);
                }
                return;
            }
            PolylineCurve plC = crv as PolylineCurve;
            if (plC != null)
            {
                if (recursive)
                {
                    for (int i = 0; i < plC.PointCount - 1; i++)
                    {
                        L.Add(new LineCurve(plC.Point(i), plC.Point(i + 1)));
                    }
                }
                else
                    L.Add(plC.DuplicateCurve());
                return;
            }

            // Any other curve that converts to a polyline is handled like a PolylineCurve.
            Polyline pL;
            if (crv.TryGetPolyline(out pL))
            {
                if (recursive)
                {
                    for (int i = 0; i < pL.Count - 1; i++)
                    {
                        L.Add(new LineCurve(pL[i], pL[i + 1]));
                    }
                }
                else
                    L.Add(new PolylineCurve(pL));
                return;
            }

            LineCurve lnC = crv as LineCurve;
            if (lnC != null)
            {
                L.Add(lnC.DuplicateCurve());
                return;
            }

            ArcCurve arc = crv as ArcCurve;
            if (arc != null)
            {
                L.Add(arc.DuplicateCurve());
                return;
            }

            // Remaining curves are converted to NURBS and cut at each C1 discontinuity between S
            // and E.
            NurbsCurve cnv = crv.ToNurbsCurve();
            double S = cnv.Domain.Min;
            double E = cnv.Domain.Max;
            Interval I;

            int count = L.Count;
            double mP;
            while (cnv.GetNextDiscontinuity(Continuity.C1_locus_continuous, S, E, out mP))
            {
                I = new Interval(S, mP);
                // Intervals shorter than 1e-10 are skipped so no degenerate piece is trimmed out.
                if (I.Length < 1.0E-10)
                {
                    S = mP;
                    continue;
                }
                Curve C = cnv.DuplicateCurve().Trim(I);
                if (C.IsValid) L.Add(C);
                S = mP;
            }

            // If no piece was added, the whole NURBS curve is appended, so a smooth curve goes in
            // unsplit.
            if (L.Count == count) L.Add(cnv);
        }

        /// <summary>
        /// Even-odd point-in-polygon test in the XY plane, with points on the outline counted as
        /// inside; Z is ignored. Example: for the square (0,0), (10,0), (10,10), (0,10) and point
        /// (5,5), only the edges x = 0 and x = 10 span y = 5; the right edge lies wholly to the
        /// right and is skipped, and the left edge crosses at x = 0 &lt; 5, toggling inside to
        /// true.
        /// </summary>
        private bool IsInside(Point3d _pt, Polyline _crv)
        {
            bool inside = false;

            for (int i = 0; i < _crv.SegmentCount; i++)
            {
                Point3d p2 = _crv.SegmentAt(i).From;
                Point3d p3 = _crv.SegmentAt(i).To;
                // The half-open test (one end below, the other at or above) counts a vertex lying
                // exactly at the point's height once rather than twice.
                if ((p2[1] < _pt[1] && p3[1] >= _pt[1]) || (p3[1] < _pt[1] && p2[1] >= _pt[1]))
                {
                    // An edge wholly to the right of the point cannot cross to its left.
                    if (p2[0] > _pt[0] && p3[0] > _pt[0])
                    {
                        continue;
                    }
                    // Toggles when the edge's x at the point's height lies left of the point.
                    inside ^= p3[0] + (_pt[1] - p3[1]) * (p2[0] - p3[0]) / (p2[1] - p3[1]) < _pt[0];
                }
            }
            // Points not found inside count as inside when they lie within 1e-10 of any segment of
            // the outline.
            if (!inside)
            {
                double minDist = 1E10;
                for (int i = 0; i < _crv.SegmentCount; i++)
                {
                    Point3d test = _crv.SegmentAt(i).ClosestPoint(_pt, true);
                    minDist = Math.Min(minDist, test.DistanceTo(_pt));
                }
                if (minDist < 1E-10)
                {
                    return true;
                }
            }
            if (inside) return true;
            return false;
        }

        /// <summary>
        /// Builds a tree with path {a, b} for the b-th item of the a-th list; an empty inner list
        /// adds no branch.
        /// </summary>
        private GH_Structure<GH_Curve> BuildTreeFromList(List<List<GH_Curve>> _treeToBuild)
        {
            GH_Structure<GH_Curve> _builtTree = new GH_Structure<GH_Curve>();

            int a = 0;
            foreach (var j in _treeToBuild)
            {
                int b = 0;
                foreach (var k in j)
                {
                    var path = new GH_Path(new int[] { a, b });
                    _builtTree.Append(k, path);
                    b++;
                }
                a++;
            }

            return _builtTree;
        }

        /// <summary>
        /// Builds a tree with each item on its own path {i}.
        /// </summary>
        private GH_Structure<GH_Curve> BuildTreeFromList(List<GH_Curve> _treeToBuild)
        {
            GH_Structure<GH_Curve> _builtTree = new GH_Structure<GH_Curve>();

            for (int i = 0; i < _treeToBuild.Count; i++)
            {
                GH_Path path = new GH_Path(i);
                _builtTree.Append(_treeToBuild[i], path);
            }

            return _builtTree;
        }

        /// <summary>
        /// Icon shown for the component in Grasshopper, taken from the SharedResources resources.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return SharedResources.Properties.Resources.buildable_area;
            }
        }

        /// <summary>
        /// Grasshopper identifies the component in saved definitions by this GUID, so it must stay
        /// fixed.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("aea0f9c2-6217-4ca2-a5e5-e374c29d6a14");
            }
        }
    }
}
