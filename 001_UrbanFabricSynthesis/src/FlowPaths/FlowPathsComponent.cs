/*
 * Traces downhill water flow paths on a surface and returns them as polylines. SolveInstance
 * samples an h by w grid of points on the surface, which it first rebuilds at lower resolution
 * when asked. It then starts at the highest unvisited sample and keeps stepping to the steepest
 * lower neighbour that GetSteepestNeighbour finds, until no lower neighbour exists, a visited
 * sample is reached or a grid edge is hit. highestIdx picks each new start, and visited samples
 * have their height set to Double.MinValue so they stop competing. Each path becomes a degree-1
 * curve, and a second list joins a path that ran into an earlier one to that earlier path's
 * downstream remainder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters.Hints;
using Grasshopper.Kernel.Data;
using Rhino.Geometry;
using System.Security.Principal;
using SharedResources;
using SharedResources.Properties;
using Grasshopper.Kernel.Types.Transforms;
using Grasshopper.Kernel.Special;


namespace FlowPaths
{
    public class FlowPathsComponent : GH_Component
    {
        /// <summary>
        /// Metadata element reloaded in the constructor and in both registration methods, which
        /// read parameter attributes from it by position.
        /// </summary>
        public XElement meta;
        public static string c_id = "FlowPaths";

        public FlowPathsComponent()
          : base("", "", "", "", "")
        {
            // Read from SharedResources to get Component configuration //
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            // Mandatory
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            // The version marker is appended to the description read from metadata.
            Description = meta.Element("description").Value + "\nv.1";
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Retrieve Input Metadata //
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            // Parameters are registered by position: inputs[0] is the surface, inputs[1] the
            // resolution factor (default 1.0), and inputs[2] and inputs[3] the two sample counts
            // (default 50 each). The metadata must list at least four input elements or the
            // indexing throws.
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
            // Add Input Parameters //
            pManager.AddSurfaceParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.item);
            pManager.AddNumberParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.item, 1.0);
            pManager.AddIntegerParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.item, 50);
            pManager.AddIntegerParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.item, 50);
            // Make non-essential input parameters optional //
            pManager[1].Optional = true;
            // Only the surface is required; the other three use their registered defaults when
            // left unconnected.
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Retrieve Output Metadata //
            meta = SharedUtils.getXML("HydrologyAnalysis", c_id);
            // Output order is fixed because SolveInstance writes by index: 0 is the raw flow
            // curves, 1 the joined curves and 2 the sampled surface.
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();
            // Add Output Parameters //
            pManager.AddCurveParameter((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddCurveParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddSurfaceParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input Variables //
            Surface surface = null;
            DA.GetData(0, ref surface);
            // A missing or invalid surface ends the solve with no outputs set.
            if (surface == null) return;
            if (!surface.IsValid) return;

            double res = 1.0;
            DA.GetData(1, ref res);
            // The resolution factor is clamped to 0..1: 1.7 becomes 1.0, which means no rebuild,
            // and -0.2 becomes 0.
            if (res > 1.0) res = 1.0;
            if (res < 0) res = 0;

            int w = 50;
            // Input 3 sets w, the number of samples along v and so the length of one grid row;
            // input 2 sets h, the number of rows along u.
            DA.GetData(3, ref w);
            int h = 50;
            DA.GetData(2, ref h);

            // Sample Points //
            List<Point3d> pts = new List<Point3d>();
            List<double> heights = new List<double>();
            List<int> idxToDownStream = new List<int>();

            // Control point count per direction is (spans + 3) * res, rounded; for example 10
            // spans at res 0.5 gives 7 points. It is never below degree + 1, the fewest a surface
            // can be rebuilt with.
            if (res != 1.0) surface = surface.Rebuild(surface.Degree(0), surface.Degree(1), Math.Max(surface.Degree(0) + 1, (int)Math.Round((surface.SpanCount(0) + 3)*res)), Math.Max(surface.Degree(1) + 1, (int)Math.Round((surface.SpanCount(1) + 3)*res)));
            // A unit domain in both directions lets the loop below turn grid steps straight into
            // parameters: with h = 50, row i = 49 gives u = 49/49 = 1.0.
            surface.SetDomain(0, new Interval(0.0, 1.0));
            surface.SetDomain(1, new Interval(0.0, 1.0));

            // Samples are stored row by row, so sample (i, j) sits at index i*w + j.
            // GetSteepestNeighbour and the edge tests rely on this layout; with w = 50, index 123
            // is row 2, column 23.
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    pts.Add(surface.PointAt(i / ((double)h - 1), j / ((double)w - 1)));
                    // heights mirrors the Z values so it can be overwritten with visited marks
                    // while pts keeps the real positions.
                    heights.Add(pts[pts.Count - 1].Z);
                    // -1 means the sample is on no path yet; it is replaced by the id of the path
                    // that visits it.
                    idxToDownStream.Add(-1);
                }
            }

            // Water Flow Paths //
            List<List<Point3d>> downStreamContours = new List<List<Point3d>>();
            List<List<int>> downStreamIdx = new List<List<int>>();

            int nextPt = highestIdx(heights);
            List<Point3d> curCntr = new List<Point3d>();
            List<int> curIdx = new List<int>();
            // Id of the path being built; it equals that path's index in downStreamContours once
            // the path is stored.
            int curOrgCntr = 0;
            curCntr.Add(pts[nextPt]);
            curIdx.Add(nextPt);

            // The loop takes one step per sample, and each step marks the current sample visited.
            for (int i = 0; i < pts.Count; i++)
            {
                int steepestNeighbourIndex = GetSteepestNeighbour(nextPt, pts, w);
                // The visited mark stops highestIdx from picking this sample again while any
                // unvisited one is higher, and lets the test below see that a path reached it.
                heights[nextPt] = Double.MinValue;
                idxToDownStream[nextPt] = curOrgCntr;

                // The edge test applies only after a path has moved, so a start on the grid border
                // can still flow inward.
                if (curCntr.Count > 1)
                {
                    // Check for corner //
                    if (nextPt % w == 0 || nextPt % w == w - 1 || nextPt >= pts.Count - w || nextPt <= w)
                    {
                        // Reaching column 0, column w-1, the last row, or an index of w or less
                        // ends the path here.
                        steepestNeighbourIndex = -1;
                    }
                }
                

                // A path ends when there is no lower neighbour or when the steepest one already
                // belongs to a path.
                if (steepestNeighbourIndex < 0 || heights[steepestNeighbourIndex] == Double.MinValue)
                {
                    // When the path ends on a visited sample, that sample is appended so the curve
                    // touches the path it ran into; the path id recorded for it is used later for
                    // joining.
                    if (steepestNeighbourIndex >= 0)
                    {
                        curCntr.Add(pts[steepestNeighbourIndex]);
                        curIdx.Add(steepestNeighbourIndex);
                    }
                    
                    // Copies are stored because curCntr and curIdx are cleared and reused for the
                    // next path.
                    downStreamContours.Add(new List<Point3d>(curCntr));
                    downStreamIdx.Add(new List<int>(curIdx));
                    curCntr.Clear();
                    curIdx.Clear();
                    curOrgCntr++;
                    nextPt = highestIdx(heights);
                }
                else
                {
                    nextPt = steepestNeighbourIndex;
                }
                // In both branches the new current sample is appended here, either as the next
                // step or as the start of a new path.
                curCntr.Add(pts[nextPt]);
                curIdx.Add(nextPt);
            }
            // The last path is still open when the loop ends and is stored as it is.
            downStreamContours.Add(curCntr);
            downStreamIdx.Add(curIdx);

            // Convert to Rhino Curves //
            List<Curve> crvs = new List<Curve>();
            List<Curve> trimmedCrvs = new List<Curve>();

            for (int i = 0; i < downStreamContours.Count; i++)
            {
                List<Point3d> curPts = downStreamContours[i];

                int numOfPts = downStreamContours[i].Count;
                // A single-point path yields a null in both lists, so crvs[i] and trimmedCrvs[i]
                // stay aligned with path id i.
                if (numOfPts > 1)
                {
                    // Degree 1 makes the curve a polyline through the sample points.
                    crvs.Add(Curve.CreateInterpolatedCurve(curPts, 1));
                    int lastPointMain = downStreamIdx[i][numOfPts - 1];

                    // This is the id of the path that first visited this path's end sample; it is
                    // lower than i when this path ran into an earlier one.
                    int nextContour = idxToDownStream[lastPointMain];
                    if (nextContour < i && trimmedCrvs.Count > nextContour && lastPointMain % w != 0 && lastPointMain % w != w - 1 && lastPointMain < pts.Count - w && lastPointMain > w)
                    {
                        // Add Trimmed Curve //
                        // Trim pt from contour case//
                        Curve curve = trimmedCrvs[nextContour];
                        if(curve != null)
                        {
                            // The stored earlier curve is reparameterised to 0..1 in place, so the
                            // trim keeps the part from the meeting point to that curve's end.
                            curve.Domain = new Interval(0.0, 1.0);
                            curve.ClosestPoint(pts[lastPointMain], out double t);
                            curve = curve.Trim(t, 1.0);
                            // JoinCurves can return more than one curve, which would shift the
                            // index alignment for later paths. A path that ends at the end of the
                            // earlier one leaves nothing to join (the trim is null).
                            trimmedCrvs.AddRange(curve == null ? new[] { crvs[crvs.Count - 1] } : Curve.JoinCurves(new[] { crvs[crvs.Count - 1] , curve }));
                        }
                        else
                        {
                            // An earlier entry that is null, from a one-point path, gives nothing
                            // to join, so the current curve is stored alone.
                            trimmedCrvs.Add(crvs[crvs.Count - 1]);
                        }
                        
                    }
                    else
                    {
                        // Paths that do not meet an earlier interior path are stored unchanged.
                        trimmedCrvs.Add(crvs[crvs.Count - 1]);
                    }
                    
                }
                else
                {
                    crvs.Add(null);
                    trimmedCrvs.Add(null);
                }
            }


            DA.SetDataList(0, crvs);
            DA.SetDataList(1, trimmedCrvs);

            // The surface sent out is the one that was sampled: rebuilt when res is below 1, and
            // with unit domains.
            DA.SetData(2, surface);
        }

        /// <summary>
        /// Returns the index of the largest height and keeps the first one on ties, because the
        /// comparison is strict. It returns 0 for an empty list and also once every height is
        /// Double.MinValue. For example, {2, 5, 5} gives 1.
        /// </summary>
        private int highestIdx(List<double> heights)
        {
            if (heights.Count > 0)
            {
                int idx = 0;
                double curLow = heights[0];
                for (int i = 1; i < heights.Count; i++)
                {
                    if (heights[i] > curLow)
                    {
                        idx = i;
                        curLow = heights[i];
                    }
                }
                return idx;
            }
            else
            {
                return 0;
            }

        }


        /// <summary>
        /// For each of the eight grid neighbours of idx, in rows u long, it measures the angle
        /// between +Z and the vector to that neighbour; the angle exceeds π/2 only when the
        /// neighbour lies lower. It returns the index with the largest such angle, or -1 when no
        /// neighbour is lower.
        /// </summary>
        private int GetSteepestNeighbour(int idx, List<Point3d> pts, int u)
        {
            // -1 marks a neighbour that is not measured; it can never pass the π/2 test.
            double[] angles = new double[] { -1, -1, -1, -1, -1, -1, -1, -1 };
            // Neighbour order: the next row (left, same, right), same row right, the previous row
            // (right, same, left), then same row left.
            int[] indices = new int[] { idx + u - 1, idx + u, idx + u + 1, idx + 1, idx + 1 - u, idx - u, idx - u - 1, idx - 1 };

            // Each guard keeps its index inside pts and stops a column step from wrapping into the
            // adjacent row; some border samples skip further neighbours under these tests.
            if (idx % u != 0 && idx < pts.Count - u) angles[0] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx + u - 1] - pts[idx]));
            if (idx % u != 0 && idx % u != u - 1 && idx < pts.Count - u) angles[1] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx + u] - pts[idx]));
            if (idx % u != u - 1 && idx < pts.Count - u) angles[2] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx + u + 1] - pts[idx]));
            if (idx % u != u - 1 && idx < pts.Count - u && idx > u) angles[3] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx + 1] - pts[idx]));
            if (idx % u != u - 1 && idx > u) angles[4] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx + 1 - u] - pts[idx]));
            if (idx % u != 0 && idx % u != u - 1 && idx > u) angles[5] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx - u] - pts[idx]));
            if (idx % u != 0 && idx > u) angles[6] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx - u - 1] - pts[idx]));
            if (idx % u != 0 && idx < pts.Count - u && idx > u) angles[7] = Vector3d.VectorAngle(Vector3d.ZAxis, new Vector3d(pts[idx - 1] - pts[idx]));


            int maxIdx = -1;
            double maxAngle = 0;
            for (int i = 0; i < angles.Length; i++)
            {
                // A neighbour one unit across and one unit lower gives 135° (3π/4). That beats one
                // two units across and one lower, at about 116.6°. Equal angles keep the earlier
                // neighbour.
                if (angles[i] > maxAngle && angles[i] > Math.PI / 2)
                {
                    maxAngle = angles[i];
                    maxIdx = indices[i];
                }
            }
            return maxIdx;
        }


        protected override Bitmap Icon
        {
            get
            {
                return Resources.FlowPaths;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved definitions to this component by this fixed identifier.
            get { return new Guid("33B3970F-1597-4709-BAB0-0E80FCFD540B"); }
        }
    }
}
