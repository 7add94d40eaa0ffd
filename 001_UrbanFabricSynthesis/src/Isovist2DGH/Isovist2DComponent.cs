/*
 * Computes 2D isovists, the regions visible from observer points among line obstacles, with the
 * CPlan.Isovist2D library. SolveInstance flattens obstacles and observers to XY and turns the
 * precision input into an angular step. With more than ten observers and analysis enabled, a
 * single IsovistField2D computes measures for all points. Otherwise one Isovist2D per observer
 * yields an outline surface, ray lines, hit counts and 17 measures. Both paths build 17-value rows
 * in one reused buffer, copy them into visAnalysisAllObs and write them to a tree with one branch
 * per observer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Xml.Linq;

using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino.Collections;
using Rhino.Geometry;
using SharedResources;
using SharedResources.Properties;

namespace Isovist2DGH
{
    public class Isovist2DComponent : GH_Component
    {
        public XElement meta;

        public Isovist2DComponent()
          : base("", "", "", "", "")
        {
            // Hooks SharedUtils.resolve into assembly resolution for the whole application domain;
            // the handler is added again on each construction.
            AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
            // Read from SharedResources to get Component configuration //
            meta = SharedUtils.getXML("Visibility", "Isovist");
            // Mandatory
            Name = meta.Element("name").Value;
            NickName = meta.Element("nickname").Value;
            Description = meta.Element("description").Value;
            Category = meta.Element("category").Value;
            SubCategory = meta.Element("subCategory").Value;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Retrieve Input Metadata //
            meta = SharedUtils.getXML("Visibility", "Isovist");
            // Inputs by position: 0 observer points, 1 obstacle lines, 2 viewing directions
            // (default +Y), 3 range (1000), 4 opening angle in degrees (360), 5 rays per full turn
            // (360), 6 outline surface (true), 7 all ray lines (false), 8 field analysis (false).
            // The metadata must list at least nine inputs.
            List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();
            // Add Input Parameters //
            pManager.AddPointParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddLineParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.list);
            pManager.AddVectorParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.list, new Vector3d(0, 1, 0));
            pManager.AddNumberParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.item, 1000);
            pManager.AddNumberParameter((string)inputs[4].Attribute("name"), (string)inputs[4].Attribute("nickname"), (string)inputs[4].Attribute("description"), GH_ParamAccess.item, 360);
            pManager.AddNumberParameter((string)inputs[5].Attribute("name"), (string)inputs[5].Attribute("nickname"), (string)inputs[5].Attribute("description"), GH_ParamAccess.item, 360);
            pManager.AddBooleanParameter((string)inputs[6].Attribute("name"), (string)inputs[6].Attribute("nickname"), (string)inputs[6].Attribute("description"), GH_ParamAccess.item, true);
            pManager.AddBooleanParameter((string)inputs[7].Attribute("name"), (string)inputs[7].Attribute("nickname"), (string)inputs[7].Attribute("description"), GH_ParamAccess.item, false);
            pManager.AddBooleanParameter((string)inputs[8].Attribute("name"), (string)inputs[8].Attribute("nickname"), (string)inputs[8].Attribute("description"), GH_ParamAccess.item, false);

            // Make non-essential input parameters optional //
            pManager[2].Optional = true;
            // Only the observer points and obstacle lines are required.
            pManager[3].Optional = true;
            pManager[4].Optional = true;
            pManager[5].Optional = true;
            pManager[6].Optional = true;
            pManager[7].Optional = true;
            pManager[8].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Retrieve Output Metadata //
            meta = SharedUtils.getXML("Visibility", "Isovist");
            // Outputs by position: 0 is the outline surfaces, 1 the ray lines, 2 the rays hitting
            // obstacles and 3 the analysis measures.
            List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();

            // Add Output Parameters //
            pManager.AddSurfaceParameter((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.list);
            pManager.AddLineParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.tree);
            pManager.AddNumberParameter((string)outputs[3].Attribute("name"), (string)outputs[3].Attribute("nickname"), (string)outputs[3].Attribute("description"), GH_ParamAccess.tree);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Input Variables //
            List<Point3d> observerLocations = new List<Point3d>();
            List<Vector3d> observerDirections = new List<Vector3d>();
            double openAngle = 360;
            double range = 1000;
            double precision = 360;
            List<Line> obstacles = new List<Line>();
            bool showAllPeriphereLines = false;
            bool showPeriphereSurface = true;
            bool performVisAnalysis = false;

            // Get Input Data //
            DA.GetDataList(0, observerLocations);
            DA.GetDataList(1, obstacles);
            DA.GetDataList(2, observerDirections);
            DA.GetData(3, ref range);
            DA.GetData(4, ref openAngle);
            DA.GetData(5, ref precision);
            DA.GetData(6, ref showPeriphereSurface);
            DA.GetData(7, ref showAllPeriphereLines);
            DA.GetData(8, ref performVisAnalysis);

            // Convert Degrees to Rad //
            if (precision > 10 && precision < 3000)
            {
                // The ray count becomes the angle between rays in radians: 360 gives 2π/360 ≈
                // 0.01745 (1°), and 720 gives 0.5°.
                precision = Math.PI * 2 / precision;
            }
            else
            {
                // Counts of 10 or less, or 3000 or more, fall back to a 1° step.
                precision = 1 * 2 * Math.PI / 360;
            }

            // Cast to Lib Format //
            List<CPlan.Geometry.Line2D> obstacles2D = new List<CPlan.Geometry.Line2D>();
            // The library works in 2D, so the Z coordinates of obstacles and observers are
            // dropped.
            foreach (Line line in obstacles)
            {
                obstacles2D.Add(new CPlan.Geometry.Line2D(line.FromX, line.FromY, line.ToX, line.ToY));
            }
            List<OpenTK.Vector2d> observers = new List<OpenTK.Vector2d>();
            foreach (Point3d obs in observerLocations)
            {
                observers.Add(new OpenTK.Vector2d(obs.X,obs.Y));
            }


            // visAnalysisAllObs holds one 17-value row per observer or analysis point;
            // visAnalysisCurResults is the reused buffer for the row being built.
            List<List<Double>> visAnalysisAllObs = new List<List<Double>>();
            List<Double> visAnalysisCurResults = new List<double>();
            DataTree<Double> visAnalysis = new DataTree<double>();

            // isovistSurf gets one entry per observer when outline surfaces are on.
            List<Brep> isovistSurf = new List<Brep>();
            DataTree<Line> allIsovistLines = new DataTree<Line>();
            DataTree<int> nrRaysHittingObstacles = new DataTree<int>();
            DataTree<Line> rlLinesIntersectingWithObs = new DataTree<Line>();
            DataTree<Line> rlLinesNotIntersectingWithObs = new DataTree<Line>();

            // Field Method //
            if (observerLocations.Count > 10 &  performVisAnalysis )
            {
                // The field path produces only measures; surfaces, rays and hit counts stay empty,
                // and the opening angle and directions are not used.
                CPlan.Isovist2D.IsovistField2D isovistField2D = new CPlan.Isovist2D.IsovistField2D(observers, obstacles2D,0.02f);
                isovistField2D.Calculate((float)range, (float)(precision), true);

                foreach(CPlan.Isovist2D.AnalysisPoint analysisPt in isovistField2D.AnalysisPoints)
                    {
                    // This row layout differs from the single-observer one. -1 fills positions 5,
                    // 15 and 16, so both layouts have 17 values and branches of equal length.
                    visAnalysisCurResults.Clear();
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Area]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.MCola]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.CSRG]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.ARC]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Nshv24]);
                    visAnalysisCurResults.Add(-1);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Perimeter]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Compactness]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Dispersion]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Circularity]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Occlusivity]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Convexity]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.SVR]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.LocalConvexity]);
                    visAnalysisCurResults.Add(analysisPt.Results[CPlan.Isovist2D.AnalysisMeasure.Elongation]);
                    visAnalysisCurResults.Add(-1);
                    visAnalysisCurResults.Add(-1);

                    // A copy is stored because the buffer is cleared for the next point.
                    visAnalysisAllObs.Add(new List<Double>(visAnalysisCurResults));
                }

                // Value i of every row j is added to branch {j}, so branch j ends up holding row j
                // in order. The measure count comes from the last row built, and when there are no
                // rows nothing is added.
                for (int i = 0; i < visAnalysisCurResults.Count; i++)
                {
                    for (int j = 0; j < visAnalysisAllObs.Count; j++)
                    {
                        GH_Path pth = new GH_Path(j);
                        visAnalysis.Add(visAnalysisAllObs[j][i], pth);
                    }
                }

            }
            else
            {
                // Single Observer Method //
                for (int j = 0; j < observerLocations.Count; j++)
                {
                    Point3d observerLocation = observerLocations[j];
                    // Each observer gets its own Isovist2D, built from its XY position and the
                    // shared 2D obstacles.
                    CPlan.Isovist2D.Isovist2D isovist2DObj = new CPlan.Isovist2D.Isovist2D(observerLocation.X, observerLocation.Y, obstacles2D);
                    isovist2DObj.CalculationMethod = CPlan.Isovist2D.CalculationMethod.Refined;

                    // Setting Paramaters //
                    if (openAngle > 0 && openAngle <= 360)
                    {
                        // The opening angle becomes a fraction of a full turn: 90 gives 0.25.
                        // Values outside 0 < a ≤ 360 give 1, a full circle.
                        isovist2DObj.ViewingAngle = openAngle / 360;
                    }
                    else
                    {
                        isovist2DObj.ViewingAngle = 1;
                    }

                    // Directions pair with observers only when the counts match; otherwise the
                    // first direction serves every observer, so at least one vector must be
                    // present.
                    if (observerDirections.Count == observerLocations.Count)
                    {
                        isovist2DObj.ViewingDirection = new OpenTK.Vector2d(observerDirections[j].X, observerDirections[j].Y);
                    }
                    else
                    {
                        isovist2DObj.ViewingDirection = new OpenTK.Vector2d(observerDirections[0].X, observerDirections[0].Y);
                    }

                    if (range > 0)
                    {
                        isovist2DObj.ViewingRange = range;
                    }
                    else
                    {
                        // A range of zero or less is replaced with 1000.
                        isovist2DObj.ViewingRange = 1000;
                    }
                    isovist2DObj.Precision = precision;
                    // Calculate runs after every setting is assigned; all results read below come
                    // from it.
                    isovist2DObj.Calculate();

                    // Get Results //
                    List<OpenTK.Vector2d> peripherie = isovist2DObj.PerimeterPoints;

                    // Setting Outputs //
                    if (showPeriphereSurface)
                    {
                        Polyline newPoly = new Polyline();
                        foreach (OpenTK.Vector2d p in peripherie)
                        {
                            newPoly.Add(new Point3d(p.X, p.Y, 0));
                        }
                        // Repeating the first point closes the polyline so that a planar surface
                        // can be made from it.
                        newPoly.Add(new Point3d(peripherie[0].X, peripherie[0].Y, 0));

                        CurveList crList = new CurveList();

                        crList.Add(newPoly.ToNurbsCurve());


                        Brep[] breps = Brep.CreatePlanarBreps(crList);
                        // A null entry is added when no planar Brep results, so the list keeps one
                        // entry per observer.
                        isovistSurf.Add(breps != null && breps.Length > 0 ? breps[0] : null);
                    }
                    // i serves the loops below as both counter and branch index, so it is reset
                    // before each one.
                    int i = 0;
                    if (showAllPeriphereLines)
                    {
                        for (i = 0; i < isovist2DObj.AllPerimeterPoints.Count; i++)
                        {
                            // Rays are grouped by ray index, not by observer: ray i of every
                            // observer goes to branch {i}.
                            GH_Path pth = new GH_Path(i);
                            allIsovistLines.Add(new Line(observerLocation.X, observerLocation.Y, 0, isovist2DObj.AllPerimeterPoints[i].X, isovist2DObj.AllPerimeterPoints[i].Y, 0), pth);
                        }
                    }
                    i = 0;

                    for (i = 0; i < isovist2DObj.NrOfRaysHittingAnObstacle.Count; i++)
                    {
                        // Hit counts are grouped per observer in branch {j}, and the tree is sent
                        // to a number output.
                        GH_Path pth = new GH_Path(j);
                        nrRaysHittingObstacles.Add(isovist2DObj.NrOfRaysHittingAnObstacle[i], pth);
                    }
                    i = 0;
                    if (showPeriphereSurface)
                    {
                        foreach (CPlan.Geometry.Line2D rlLine in isovist2DObj.RealSurfacePerimeterLines)
                        {
                            // Each perimeter line goes to its own branch, numbered by its position
                            // in the library's list.
                            GH_Path pth = new GH_Path(i);
                            rlLinesNotIntersectingWithObs.Add(new Line(rlLine.Start.X, rlLine.Start.Y, 0, rlLine.End.X, rlLine.End.Y, 0), pth);
                            i++;
                        }
                    }

                    i = 0;
                    if (showPeriphereSurface)
                    {
                        foreach (CPlan.Geometry.Line2D rlLine in isovist2DObj.OccludingPerimeterLines)
                        {
                            GH_Path pth = new GH_Path(i);
                            rlLinesIntersectingWithObs.Add(new Line(rlLine.Start.X, rlLine.Start.Y, 0, rlLine.End.X, rlLine.End.Y, 0), pth);
                            i++;
                        }
                    }

                    // The same 17-value length is built here, but in a different measure order
                    // from the field path, so what a position means depends on which path ran.
                    visAnalysisCurResults.Clear();
                    visAnalysisCurResults.Add(isovist2DObj.Area);
                    visAnalysisCurResults.Add(isovist2DObj.AreaDistWeight);
                    visAnalysisCurResults.Add(isovist2DObj.Perimeter);
                    visAnalysisCurResults.Add(isovist2DObj.Compactness);
                    visAnalysisCurResults.Add(isovist2DObj.Circularity);
                    visAnalysisCurResults.Add(isovist2DObj.ConvexDeficiency);
                    visAnalysisCurResults.Add(isovist2DObj.Occlusivity);
                    visAnalysisCurResults.Add(isovist2DObj.MinRadialLength);
                    visAnalysisCurResults.Add(isovist2DObj.MaxRadialLength);
                    visAnalysisCurResults.Add(isovist2DObj.MeanRadialLength);
                    visAnalysisCurResults.Add(isovist2DObj.StandardDeviation);
                    visAnalysisCurResults.Add(isovist2DObj.Variance);
                    visAnalysisCurResults.Add(isovist2DObj.Skewness);
                    visAnalysisCurResults.Add(isovist2DObj.Dispersion);
                    visAnalysisCurResults.Add(isovist2DObj.Elongation);
                    visAnalysisCurResults.Add(isovist2DObj.DriftMagnitude);
                    visAnalysisCurResults.Add(isovist2DObj.DriftAngle);
                    // A copy is stored because the buffer is cleared for the next observer.
                    visAnalysisAllObs.Add(new List<Double>(visAnalysisCurResults));
                }

                for (int i = 0; i < visAnalysisCurResults.Count; i++)
                {
                    for (int j = 0; j < visAnalysisAllObs.Count; j++)
                    {
                        GH_Path pth = new GH_Path(j);
                        // As in the field path, branch {j} ends up with observer j's 17 measures
                        // in order.
                        visAnalysis.Add(visAnalysisAllObs[j][i], pth);
                    }
                }
            }
            // Output Data //
            DA.SetDataList(0, isovistSurf);
            DA.SetDataTree(1, allIsovistLines);
            DA.SetDataTree(2, nrRaysHittingObstacles);
            DA.SetDataTree(3, visAnalysis);
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Resources._2dIso;
            }
        }

        public override Guid ComponentGuid
        {
            // Grasshopper matches saved definitions to this component by this fixed identifier.
            get { return new Guid("{1cd7b734-f8b0-44ac-bb93-35feafca285b}"); }
        }
    }
}
