using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using SharedResources;


namespace BuildingGeneration
{

	public class BuildingGenerationComponent : GH_Component
	{
		public XElement meta;

		/// <summary>
		/// Initializes a new instance of the BuildingGenerationComponent class.
		/// </summary>
		public BuildingGenerationComponent() : base("", "", "", "", "")
		{
			// The handler is added on every construction, so it can run several times per assembly
			// lookup.
			AppDomain.CurrentDomain.AssemblyResolve += SharedUtils.resolve;
			// Names and texts come from shared XML metadata; an element it lacks makes Value throw
			// here.
			meta = SharedUtils.getXML("UrbanSynthesis", "BuildingGeneration");

			Name = meta.Element("name").Value;
			NickName = meta.Element("nickname").Value;
			Description = meta.Element("description").Value;
			Category = meta.Element("category").Value;
			SubCategory = meta.Element("subCategory").Value;
		}


		protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
		{
			meta = SharedUtils.getXML("UrbanSynthesis", "BuildingGeneration");
			// Inputs are added in the fixed order 0–9 used by the GetDataTree indices in
			// CreateBuildings. Reordering the XML changes only the labels.
			List<XElement> inputs = meta.Element("inputs").Elements("input").ToList();

			pManager.AddCurveParameter((string)inputs[0].Attribute("name"), (string)inputs[0].Attribute("nickname"), (string)inputs[0].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddCurveParameter((string)inputs[1].Attribute("name"), (string)inputs[1].Attribute("nickname"), (string)inputs[1].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddCurveParameter((string)inputs[2].Attribute("name"), (string)inputs[2].Attribute("nickname"), (string)inputs[2].Attribute("description"), GH_ParamAccess.tree);
			// Defaults are: inputs 3 and 4 (depth and length) 10 and 20, type 0, input 8 at 0, and
			// input 9 at 4.
			pManager.AddNumberParameter((string)inputs[3].Attribute("name"), (string)inputs[3].Attribute("nickname"), (string)inputs[3].Attribute("description"), GH_ParamAccess.tree, 10);
			pManager.AddNumberParameter((string)inputs[4].Attribute("name"), (string)inputs[4].Attribute("nickname"), (string)inputs[4].Attribute("description"), GH_ParamAccess.tree, 20);
			pManager.AddIntegerParameter((string)inputs[5].Attribute("name"), (string)inputs[5].Attribute("nickname"), (string)inputs[5].Attribute("description"), GH_ParamAccess.tree, 0);
			pManager.AddPointParameter((string)inputs[6].Attribute("name"), (string)inputs[6].Attribute("nickname"), (string)inputs[6].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddNumberParameter((string)inputs[7].Attribute("name"), (string)inputs[7].Attribute("nickname"), (string)inputs[7].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddNumberParameter((string)inputs[8].Attribute("name"), (string)inputs[8].Attribute("nickname"), (string)inputs[8].Attribute("description"), GH_ParamAccess.tree, 0);
			pManager.AddNumberParameter((string)inputs[9].Attribute("name"), (string)inputs[9].Attribute("nickname"), (string)inputs[9].Attribute("description"), GH_ParamAccess.tree, 4);

			// All inputs are optional, so the solver runs without them. CreateBuildings then
			// returns empty trees when any curve input is empty.
			pManager[0].Optional = true;
			pManager[1].Optional = true;
			pManager[2].Optional = true;
			pManager[3].Optional = true;
			pManager[4].Optional = true;
			pManager[5].Optional = true;
			pManager[6].Optional = true;
			pManager[7].Optional = true;
			pManager[8].Optional = true;
			pManager[9].Optional = true;
		}

		protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
		{
			meta = SharedUtils.getXML("UrbanSynthesis", "BuildingGeneration");
			List<XElement> outputs = meta.Element("outputs").Elements("output").ToList();

			// Output 0 holds footprint curves, output 1 floor counts, output 2 heights, output 3
			// the actual ratio and output 4 the gross floor area.
			pManager.Register_GenericParam((string)outputs[0].Attribute("name"), (string)outputs[0].Attribute("nickname"), (string)outputs[0].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddIntegerParameter((string)outputs[1].Attribute("name"), (string)outputs[1].Attribute("nickname"), (string)outputs[1].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddNumberParameter((string)outputs[2].Attribute("name"), (string)outputs[2].Attribute("nickname"), (string)outputs[2].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddNumberParameter((string)outputs[3].Attribute("name"), (string)outputs[3].Attribute("nickname"), (string)outputs[3].Attribute("description"), GH_ParamAccess.tree);
			pManager.AddNumberParameter((string)outputs[4].Attribute("name"), (string)outputs[4].Attribute("nickname"), (string)outputs[4].Attribute("description"), GH_ParamAccess.tree);
		}

		protected override void SolveInstance(IGH_DataAccess DA)
		{
			CreateBuildings(DA);
		}


		/*
		 * This method gets and creates the buildings based on the rule-based approach
		 */
		private void CreateBuildings(IGH_DataAccess DA)
		{
			// Create a data tree outputs; and initialize input variables
			GH_Structure<IGH_GeometricGoo> buildingVolumeTree = new GH_Structure<IGH_GeometricGoo>();
			List<List<GH_Curve[]>> nList = new List<List<GH_Curve[]>> ();
			List<List<int[]>> indexList = new List<List<int[]>> ();

			GH_Structure<GH_Integer> floorCount = new GH_Structure<GH_Integer>();

			List<GH_Curve> voids = new List<GH_Curve>();

			GH_Structure<GH_Brep> masseTree = new GH_Structure<GH_Brep>();

			GH_Structure<GH_Number> fHeight = new GH_Structure<GH_Number>();
			GH_Structure<GH_Number> lHeight = new GH_Structure<GH_Number>();

			GH_Structure<GH_Curve> bl = new GH_Structure<GH_Curve> ();
			GH_Structure<GH_Curve> nBl = new GH_Structure<GH_Curve> ();
			GH_Structure<GH_Curve> nPl = new GH_Structure<GH_Curve> ();

			GH_Structure<GH_Number> bHeight = new GH_Structure<GH_Number> ();
			GH_Structure<GH_Number> GFA = new GH_Structure<GH_Number> ();

			GH_Structure<GH_Number> fsi = new GH_Structure<GH_Number> ();
			GH_Structure<GH_Number> coverage = new GH_Structure<GH_Number> ();

			GH_Structure<GH_Integer> type = new GH_Structure<GH_Integer> ();

			GH_Structure<GH_Point> location = new GH_Structure<GH_Point> ();

			GH_Structure<GH_Number> planOrientation = new GH_Structure<GH_Number> ();
			GH_Structure<GH_Number> angleTolerance = new GH_Structure<GH_Number> ();

			GH_Structure<GH_Number> totalS = new GH_Structure<GH_Number> ();

			bool reference = true;

			// get input data into fresh variables
			if (!DA.GetDataTree(0, out bl))
				return;

			if (!DA.GetDataTree(1, out nPl))
				return;

			if (!DA.GetDataTree(2, out nBl))
				return;

			if (!DA.GetDataTree(3, out totalS))
				return;

			if (!DA.GetDataTree(4, out fHeight))
				return;

			if (!DA.GetDataTree(5, out type))
				return;

			// Location and orientation may be missing; their failures are ignored so the defaults
			// can apply.
			DA.GetDataTree(6, out location);
			DA.GetDataTree(7, out planOrientation);

			if (!DA.GetDataTree(8, out angleTolerance))
				return;

			if (!DA.GetDataTree(9, out lHeight))
				return;
				
			// If there is a plot defined, proceed
			if (nBl.DataCount != 0 && nPl.DataCount != 0 && bl.DataCount != 0) 
			{
				// Initialize lists to store the resulting output structures
				List<GH_Curve> buildableArea = new List<GH_Curve> ();

				// Create a list of list structure based on input plot
				List<List<GH_Curve>> plotList = new List<List<GH_Curve>> ();
				List<List<GH_Curve>> blockList = new List<List<GH_Curve>>();

				// Create a list of list structure based on input buildable
				List<List<int[]>> bIndexList = new List<List<int[]>> ();

				plotList = BuildTreeStructure (nBl, nPl, out indexList, out buildableArea);

				// This branch never runs, because bl was already checked to be non-empty.
				// blockList and bIndexList always come from ReBuildTreeStructure.
				if (bl.DataCount == 0)
					blockList = plotList;
				else 
				{
					// Create a new list structure based on the one provided.
					blockList = ReBuildTreeStructure(plotList, bl, indexList, out bIndexList);
				}

				// Examine the input variables for inconsistency
				List<List<GH_Integer>> typeCheck = CheckIntegerTreeStructure (blockList, type);
				List<List<GH_Number>> totalCheckCheck = CheckNumberTreeStructure (blockList, totalS);
				List<List<GH_Number>> fHeightCheck = CheckNumberTreeStructure (blockList, fHeight);
				List<List<GH_Number>> planOrientationCheck = CheckNumberTreeStructure (blockList, planOrientation);
				List<List<GH_Point>> locationCheck = CheckPointTreeStructure (blockList, location);
				List<List<GH_Number>> angleCheck = CheckNumberTreeStructure (blockList, angleTolerance);
				List<List<GH_Number>> lHeightCheck = CheckNumberTreeStructure (blockList, lHeight);

				for (int i = 0; i < blockList.Count; i++) 
				{
					List<Line> longestLines = new List<Line> ();

					List<GH_Curve[]> bMasse = new List<GH_Curve[]> ();

					for (int j = 0; j < blockList [i].Count; j++) 
					{
						// Get the buildable area for this plot
						int[] indxs = bIndexList [i] [j];

						GH_Curve buildZone = blockList [i] [j];
						GH_Path path = new GH_Path(i, j);

						// Plots without a valid buildable area get a null entry. This keeps nList
						// aligned with plotList for the floor calculation.
						if (indxs != null && buildZone != null && buildZone.IsValid) 
						{
							// Find longest segment
							Line il = FindLongestSegment (buildZone, indxs);
							GH_Line lin = new GH_Line (il);
							longestLines.Add(il);

							GH_Point midPt = new GH_Point(il.PointAt(0.5));

							// 1 builds rows, 2 builds perimeter blocks, and any other value,
							// including the default 0, builds a single building.
							int tp = typeCheck [i] [j].Value;
							GH_Number orient = planOrientationCheck [i] [j];
							GH_Point ll = locationCheck [i] [j];
							GH_Number tt = totalCheckCheck [i] [j];
							GH_Number ff = fHeightCheck [i] [j];

							// If the type is 1, create building rows
							if (tp == 1) 
							{
								// If an orientation is specified, create a row with that orientation
								if (orient.IsValid && planOrientation.DataCount != 0) 
								{
									// If there are no locations specified, use the midpoint of the longest segment as the location
									if (ll != null && ll.IsValid) 
									{
										// tt comes from input 3 and ff from input 4. They are
										// passed as depth and length, in that order.
										GH_Curve building = CalculateRow (buildZone, orient, ll, lin, tt, ff, reference);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									} 
									else 
									{
										GH_Curve building = CalculateRow (buildZone, orient, midPt, lin, tt, ff, reference);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									}
								} 
								else 
								{
									// If no orientation is specified, create a row along the longest segment

									// If there are no locations specified, use the midpoint of the longest segment as the location
									if (ll != null && ll.IsValid) 
									{
										GH_Curve building = CalculateRow (buildZone, ll, lin, tt, ff);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									}
									else 
									{
										GH_Curve building = CalculateRow (buildZone, midPt, lin, tt, ff);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									}
								}
							}

							// If the type is 2 and the building area is valid, create blocks
							else if (tp == 2) 
							{
								if (indxs.Length != 0)
								{
									List<GH_Curve> blocks = CreateBlocks (buildZone, indxs, tt);

									if (blocks.Count != 0) 
									{
										// One footprint entry per plot, holding all its blocks
										bMasse.Add (blocks.ToArray());
										// Create the maximum number of blocks
										for (int k = 0; k < blocks.Count; k++) 
										{
											buildingVolumeTree.Append (blocks[k], path);
										}
									} 
									else 
									{
										// The empty curve fails IsValid in the floor calculation,
										// so this plot adds no area.
										bMasse.Add( new GH_Curve[] {new GH_Curve()} );
									}
								}
								else
								{
									// A plot without road edges gets no block and adds no area.
									bMasse.Add( new GH_Curve[] {new GH_Curve()} );
								}
							}

							// Default type 
							else 
							{
								// If an orientation is specified, create a default building with that orientation
								if (orient.IsValid && planOrientation.DataCount != 0) 
								{
									// If there are no locations specified, use the midpoint of the longest segment as the location
									if (ll != null && ll.IsValid) 
									{
										GH_Curve building = CalculateDefaultBuilding (buildZone, orient, ll, lin, tt, ff, reference);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									} 
									else 
									{
										GH_Curve building = CalculateDefaultBuilding (buildZone, orient, midPt, lin, tt, ff, reference);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									}
								}
								else 
								{
									// If there are no locations specified, use the midpoint of the longest segment as the location
									if (ll != null && ll.IsValid) 
									{
										GH_Curve building = CalculateDefaultBuilding (buildZone, ll, lin, tt, ff, reference);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									}
									else 
									{
										GH_Curve building = CalculateDefaultBuilding (buildZone, midPt, lin, tt, ff, reference);
										bMasse.Add (new GH_Curve[] {building});
										buildingVolumeTree.Append (building, path);
									}
								}
							}
						}
						else 
						{
							bMasse.Add (null);
						}
					}

					// Store building footprints in list
					nList.Add (bMasse);
				}

				List<List<GH_Number>> heights = new List<List<GH_Number>> ();

				// The angle tolerance tree serves as the floor-area ratio and the input-9 tree as
				// the floor height. Floor counts, ratios and heights refer to plotList, the plots,
				// not to the buildable areas.
				floorCount = CalculateNoOfFloors (plotList, nList, angleCheck, lHeightCheck, out fsi, out GFA, out bHeight, out heights, out coverage);

				// Set the data in each time slot
				DA.SetDataTree (0, buildingVolumeTree);
				DA.SetDataTree (1, floorCount);
				DA.SetDataTree (2, bHeight);
				DA.SetDataTree (3, fsi);
				DA.SetDataTree (4, GFA);
			}

			// If no plot is defined, skip all processes and create empty data trees
			else 
			{
				DA.SetDataTree (0, new GH_Structure<IGH_GeometricGoo> ());
				DA.SetDataTree (1, new GH_Structure<GH_Integer> ());
				DA.SetDataTree (2, new GH_Structure<GH_Number> ());
				DA.SetDataTree (3, new GH_Structure<GH_Number> ());
				DA.SetDataTree (4, new GH_Structure<GH_Number> ());
			}
		}

		/*
		 * Core algorithm for building buildings on plot
		 */
		private GH_Curve CalculateDefaultBuilding(GH_Curve _area, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length, bool reference)
		{
			// Create a base footprint of square
			Point3d[] baseSquare = new Point3d[5];

			// Create the initial base square by assuming the point provided as the centerpoint of a square with the given values
			// Variables
			Line longestSegment = _segment.Value;

			Curve c = _area.Value;

			if (c != null && c.IsValid) 
			{
				Polyline polyline = new Polyline ();
				c.TryGetPolyline (out polyline);

				Point3d centerPoint = _location.Value;
				double buildingDepth = Math.Abs (_depth.Value);
				double buildingLength = Math.Abs (_length.Value);

				// Find atan of segment
				double angle = Math.Atan2(longestSegment.From.Y - longestSegment.To.Y, longestSegment.From.X - longestSegment.To.X);
				double angleOffset = 0;

				// Find the normal
				Vector3d vector1 = new Vector3d (0, 0, 1);
				Vector3d normal1 = ConstructNormal (longestSegment, vector1);

				// The rectangle is built axis-aligned, with its length along X and its depth along
				// Y and z fixed at 0, centred on the location. It is rotated afterwards.
				baseSquare [0] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0);
				baseSquare [1] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0);
				baseSquare [2] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0);
				baseSquare [3] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0);
				baseSquare [4] = baseSquare [0];

				Polyline baseSquarePoly = new Polyline (baseSquare);
				baseSquarePoly.Transform (Transform.Rotation (angle, centerPoint));

				// Calculate Offset
				if (longestSegment.DistanceTo (centerPoint, true) <= 0.01)
					angleOffset = buildingDepth / 2;	
				else 
					angleOffset = 0;
				
				// Apply offset to offset from longest line
				Point3d closestPoint = longestSegment.ClosestPoint (polyline.CenterPoint (), false);
				Line centerLine = new Line (closestPoint, polyline.CenterPoint ());
				int directionFlag = 0;

				if (Vector3d.Multiply (centerLine.UnitTangent, normal1) < 0)
					directionFlag = -1; 
				else
					directionFlag = 1;

				Vector3d normalTransform = Vector3d.Multiply (normal1, directionFlag);

				// Scaling a vector multiplies its length by angleOffset; the centre point plays no
				// part in that. With angleOffset 0, the footprint does not move.
				normalTransform.Transform (Transform.Scale(centerPoint, angleOffset));

				baseSquarePoly.Transform (Transform.Translation(normalTransform));

				// Cut against area
				Line[] finalArray = baseSquarePoly.GetSegments ();

				Point3d[] finalMasseArray = new Point3d[5];

				// The footprint is rebuilt from segments 0 and 2, its two long sides. Taking one
				// reversed gives a consistent ring of four corners.
				Line final1 = finalArray [0];
				Line final2 = finalArray [2];

				finalMasseArray [0] = final1.To;
				finalMasseArray [1] = final1.From;
				finalMasseArray [2] = final2.To;
				finalMasseArray [3] = final2.From;
				finalMasseArray [4] = finalMasseArray [0];

				PolylineCurve plineFinal = new PolylineCurve (finalMasseArray);

				// Clip the polyline against the polygon
				Curve[] clip = Curve.CreateBooleanIntersection (c, plineFinal);

				// Since everything is planar, we simply get the first polyline as the building mass
				GH_Curve b = new GH_Curve (clip.Length != 0 ? clip [0] : plineFinal);

				// If the resulting polyline is invalid, we pass back an invalid mass
				if (!b.IsValid)
					b = new GH_Curve (plineFinal);

				return b;
			}

			return new GH_Curve ();
		}

		/* Core algorithm for building buildings on plot
		 * Overload with given orientation
		*/
		private GH_Curve CalculateDefaultBuilding(GH_Curve _area, GH_Number _orientation, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length, bool reference)
		{
			// Create a base footprint of square
			Point3d[] baseSquare = new Point3d[5];

			// Create the initial base square by assuming the point provided as the centerpoint of a square with the given values
			// Variables
			Line longestSegment = _segment.Value;

			Curve c = _area.Value;
			Polyline polyline = new Polyline ();

			c.TryGetPolyline (out polyline);

			double _orient = _orientation.Value;

			Point3d centerPoint = _location.Value;
			double buildingDepth = Math.Abs (_depth.Value);
			double buildingLength = Math.Abs (_length.Value);

			// Normalize values
			_orient = _orient % Math.PI;

			// Find atan of segment
			double angle = Math.Atan2(longestSegment.From.Y - longestSegment.To.Y, longestSegment.From.X - longestSegment.To.X);
			double angleSegment = 0;

			// The overload is always called with reference set to true, so the orientation is
			// taken as an absolute heading from world X. Only when the flag is false is it added
			// to the segment angle.
			if (!reference)
				angleSegment = angle + _orient;
			else
				angleSegment = _orient;

			double angleOffset = 0;

			// Find the normal
			Vector3d vector1 = new Vector3d (0, 0, 1);
			Vector3d normal1 = ConstructNormal (longestSegment, vector1);

			baseSquare [0] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0);
			baseSquare [1] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0);
			baseSquare [2] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0);
			baseSquare [3] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0);
			baseSquare [4] = baseSquare [0];

			Polyline baseSquarePoly = new Polyline (baseSquare);
			// Unlike the overload without orientation, the rotation is about the rectangle's own
			// centre, which here equals the location.
			baseSquarePoly.Transform (Transform.Rotation (angleSegment, baseSquarePoly.CenterPoint ()));

			// Calculate Offset
			if (longestSegment.DistanceTo (centerPoint, true) <= 0.01) 
			{
				// Half the extent of the rotated rectangle across the segment direction. For
				// example, with alpha 0, length 20 and depth 10, the offset is 5; with alpha π/2,
				// it is 10. This keeps a rotated footprint from crossing the segment when its
				// location sits on it.
				if (!reference)
					angleOffset = Math.Abs (Math.Sin(_orient) * buildingLength / 2.0) + Math.Abs (Math.Cos(_orient) * buildingDepth / 2.0);
				else 
				{
					double alpha = angle - _orient;
					angleOffset = Math.Abs (Math.Sin(alpha) * buildingLength / 2.0) + Math.Abs (Math.Cos(alpha) * buildingDepth / 2.0);
				}
			}
			else 
				angleOffset = 0;

			// Apply offset to offset from longest line
			Point3d closestPoint1 = longestSegment.ClosestPoint (polyline.CenterPoint (), false);
			Line centerLine = new Line (closestPoint1, polyline.CenterPoint ());
			int directionFlag = 0;

			if (Vector3d.Multiply (centerLine.UnitTangent, normal1) < 0)
				directionFlag = -1; 
			else
				directionFlag = 1;

			Vector3d normalTransform = Vector3d.Multiply (normal1, directionFlag);
			normalTransform.Transform (Transform.Scale(centerPoint, angleOffset));

			baseSquarePoly.Transform (Transform.Translation(normalTransform));

			// Cut against area
			Line[] finalArray = baseSquarePoly.GetSegments ();

			Point3d[] finalMasseArray = new Point3d[5];

			Line final1 = finalArray [0];
			Line final2 = finalArray [2];

			finalMasseArray [0] = final1.To;
			finalMasseArray [1] = final1.From;
			finalMasseArray [2] = final2.To;
			finalMasseArray [3] = final2.From;
			finalMasseArray [4] = finalMasseArray [0];

			PolylineCurve plineFinal = new PolylineCurve (finalMasseArray);

			// Clip the polyline against the polygon
			Curve[] clip = Curve.CreateBooleanIntersection (c, plineFinal);

			// Since everything is planar, we simply get the first polyline as the building mass
			return new GH_Curve (clip.Length != 0 ? clip [0] : plineFinal);
		}


		/*
		 * Core algorithm for building buildings within the extents of the plot
		 */
		private GH_Curve CalculateRow(GH_Curve _area, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length)
		{
			// Create a base footprint of square
			Point3d[] baseSquare = new Point3d[5];

			// Create the initial base square by assuming the point provided as the centerpoint of a square with the given values
			// Variables
			Line longestSegment = _segment.Value;

			Curve c = _area.Value;
			Polyline polyline = new Polyline ();
			c.TryGetPolyline (out polyline);

			Point3d centerPoint = _location.Value;
			double buildingDepth = Math.Abs (_depth.Value);
			double buildingLength = Math.Abs (_length.Value);

			// If the points are on the baseline, then project onto boundaries
			if (longestSegment.DistanceTo (centerPoint, true) <= 0.01) 
			{
				double scaleX = buildingDepth / 2;

				// Find the normal
				Vector3d vector1 = new Vector3d (0, 0, 1);
				Vector3d normal1 = ConstructNormal (longestSegment, vector1);

				// normal1 has unit length, so this turns it into a vector of length depth/2.
				normal1.Transform (Transform.Scale (centerPoint, scaleX));

				Point3d closestPoint = longestSegment.ClosestPoint (polyline.CenterPoint (), false);
				Line centerLine = new Line (closestPoint, polyline.CenterPoint ());
				int directionFlag = 0;

				if (Vector3d.Multiply (centerLine.UnitTangent, normal1) < 0)
					directionFlag = -1; 
				else
					directionFlag = 1;

				Vector3d normalTransform = Vector3d.Multiply (normal1, directionFlag);

				centerPoint.Transform (Transform.Translation (normalTransform));
			}

			baseSquare [0] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0);
			baseSquare [1] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0);
			baseSquare [2] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0);
			baseSquare [3] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0);
			baseSquare [4] = baseSquare [0];

			Polyline baseSquarePoly = new Polyline (baseSquare);

			// First Transformation	
			// Find atan of segment
			double angle = Math.Atan2(longestSegment.From.Y - longestSegment.To.Y, longestSegment.From.X - longestSegment.To.X);

			baseSquarePoly.Transform (Transform.Rotation (angle, centerPoint));

			// Cut against area
			Line[] finalArray = baseSquarePoly.GetSegments ();

			// The two long sides are stretched through the plot's bounding box, so the row spans
			// the whole plot along the segment direction. Its final ends come from clipping to the
			// plot.
			BoundingBox bb = c.GetBoundingBox (Plane.WorldXY);
			finalArray [0].ExtendThroughBox (bb);
			finalArray [2].ExtendThroughBox (bb);

			Point3d[] finalMasseArray = new Point3d[5];

			Line final1 = finalArray [0];
			Line final2 = finalArray [2];

			finalMasseArray [0] = final1.To;
			finalMasseArray [1] = final1.From;
			finalMasseArray [2] = final2.To;
			finalMasseArray [3] = final2.From;
			// Segment 0's end points are taken in reverse and segment 2's as stored. After
			// extension they form a ring with the long sides opposite each other.
			finalMasseArray [4] = finalMasseArray [0];

			Polyline pmasse1 = new Polyline (finalMasseArray);
			Curve plineFinal = new PolylineCurve (finalMasseArray.ToList());

			// Clip the polyline against the polygon
			Curve[] clip = Curve.CreateBooleanIntersection (c, plineFinal);

			// Since everything is planar, we simply get the first polyline as the building mass
			Curve b = clip.Length != 0 ? clip [0] : plineFinal;
			GH_Curve bFinal = new GH_Curve (b);

			// A clip result that reduces to a straight line has no area, so an empty curve is
			// returned instead.
			if (b.IsLinear ()) 
				bFinal = new GH_Curve ();
			
			return bFinal;
		}

		/* Core algorithm for building buildings on plot
		 * Overload with given orientation and reference boolean as flag for whether orientation is reference heading or relative
		*/
		private GH_Curve CalculateRow(GH_Curve _area, GH_Number _orientation, GH_Point _location, GH_Line _segment, GH_Number _depth, GH_Number _length, bool _reference)
		{
			// Create a base footprint of square
			Point3d[] baseSquare = new Point3d[5];

			// Create the initial base square by assuming the point provided as the centerpoint of a square with the given values
			// Variables
			Line longestSegment = _segment.Value;

			Curve c = _area.Value;
			Polyline polyline = new Polyline ();
			c.TryGetPolyline (out polyline);

			double _orient = _orientation.Value;

			Point3d centerPoint = _location.Value;
			double buildingDepth = Math.Abs (_depth.Value);
			double buildingLength = Math.Abs (_length.Value);

			// Normalize values
			_orient = _orient % Math.PI;

			// Find atan of segment
			double angle = Math.Atan2(longestSegment.From.Y - longestSegment.To.Y, longestSegment.From.X - longestSegment.To.X);
			double angleSegment = 0;

			if (!_reference)
				angleSegment = angle + _orient;
			else
				angleSegment = _orient;
			
			double angleOffset = 0;

			// Find the normal
			Vector3d vector1 = new Vector3d (0, 0, 1);
			Vector3d normal1 = ConstructNormal (longestSegment, vector1);

			baseSquare [0] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0.0);
			baseSquare [1] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y + buildingDepth / 2.0, 0.0);
			baseSquare [2] = new Point3d (centerPoint.X + buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0.0);
			baseSquare [3] = new Point3d (centerPoint.X - buildingLength / 2.0, centerPoint.Y - buildingDepth / 2.0, 0.0);
			baseSquare [4] = baseSquare [0];

			Polyline baseSquarePoly = new Polyline (baseSquare);
			baseSquarePoly.Transform (Transform.Rotation (angleSegment, baseSquarePoly.CenterPoint ()));

			// Calculate Offset
			if (longestSegment.DistanceTo (centerPoint, true) <= 0.01) 
			{
				if (!_reference)
					angleOffset = Math.Abs (Math.Sin(_orient) * buildingLength / 2.0) + Math.Abs (Math.Cos(_orient) * buildingDepth / 2.0);
				else
				{
					double alpha = angle - _orient;
					angleOffset = Math.Abs (Math.Sin(alpha) * buildingLength / 2.0) + Math.Abs (Math.Cos(alpha) * buildingDepth / 2.0);
				}
			}
			else 
				angleOffset = 0;


			// Apply offset to offset from longest line
			Point3d closestPoint1 = longestSegment.ClosestPoint (polyline.CenterPoint (), false);
			Line centerLine = new Line (closestPoint1, polyline.CenterPoint ());
			int directionFlag = 0;

			if (Vector3d.Multiply (centerLine.UnitTangent, normal1) < 0)
				directionFlag = -1; 
			else
				directionFlag = 1;

			Vector3d normalTransform = Vector3d.Multiply (normal1, directionFlag);
			normalTransform.Transform (Transform.Scale (centerPoint, angleOffset));

			baseSquarePoly.Transform (Transform.Translation(normalTransform));

			// Cut against area
			Line[] finalArray = baseSquarePoly.GetSegments ();

			BoundingBox bb = c.GetBoundingBox (Plane.WorldXY);
			// As in the other row overload, only the long sides are extended across the plot; the
			// depth stays fixed.
			finalArray [0].ExtendThroughBox (bb);
			finalArray [2].ExtendThroughBox (bb);

			Point3d[] finalMasseArray = new Point3d[5];

			Line final1 = finalArray [0];
			Line final2 = finalArray [2];

			finalMasseArray [0] = final1.To;
			finalMasseArray [1] = final1.From;
			finalMasseArray [2] = final2.To;
			finalMasseArray [3] = final2.From;
			finalMasseArray [4] = finalMasseArray [0];

			PolylineCurve plineFinal = new PolylineCurve (finalMasseArray);

			// Clip the polyline against the polygon
			Curve[] clip = Curve.CreateBooleanIntersection (c, plineFinal);

			// Since everything is planar, we simply get the first polyline as the building mass
			Curve b = clip.Length != 0 ? clip [0] : plineFinal;
			GH_Curve bFinal = new GH_Curve (b);

			if (b.IsLinear ()) 
				bFinal = new GH_Curve ();

			return bFinal;
		}

		/*
		 * Method for creating blocks within plots
		 */
		private List<GH_Curve> CreateBlocks(GH_Curve _plot, int[] _indices, GH_Number _depth)
		{
			// place holder for blocks
			List<GH_Curve> results = new List<GH_Curve> ();
			Polyline polygon = new Polyline ();

			_plot.Value.TryGetPolyline (out polygon);

			// The segment order of the plot polyline must match the indices computed for it. Index
			// i refers to segment i of this polyline.
			Line[] segments = polygon.GetSegments ();

			//Get the needed reference info for the main block.
			List<Line> buildableSegments = new List<Line> ();

			double factor = 0.05;

			// List of new depths
			List<double> newDepths = new List<double> ();

			// Create a collection of new depths based on the segments that work..
			for (int i = 0; i < segments.Length; i++) 
			{
				// Only buildable segments are offset by the depth. Other segments get 0, so they
				// stay where they are.
				if (_indices.Contains (i)) 
				{
					newDepths.Add (_depth.Value);
					buildableSegments.Add(segments [i]);
				}
				else 
				{
					newDepths.Add (0.0);
				}
			}

			// Offset lines inwards
			bool flagCenter = false;
			List<Curve> plotAsList = new List<Curve>() { _plot.Value };
			// The inset ring marks the inner edge of a perimeter block. Subtracting it from the
			// plot below leaves a ring of buildings of the given depth along the buildable edges.
			List<Polyline> insetPolylines = CustomOffset (plotAsList, newDepths, out flagCenter);

			Point3d massCenter = AreaMassProperties.Compute (_plot.Value).Centroid;

			// Clip each polyline against boundary
			for (int i = 0; i < insetPolylines.Count; i++) 
			{
				// Check for self-intersection
				CurveIntersections int1 = Intersection.CurveSelf (insetPolylines [i].ToNurbsCurve (), 0.1);
				List<Curve> insetPolys = new List<Curve> ();

				if (int1.Count > 0) 
				{
					Curve inPoly = insetPolylines [i].ToNurbsCurve ();
					List<PolyCurve> detanlges = new List<PolyCurve> ();

					detanlges = DetangleIntersection (inPoly);

					// Points on each detangled curve closest to the center of mass
					Point3d[] detProjectedPoints = new Point3d[detanlges.Count];

					// With detanlges[d] replaced below, the loop is sequential.
					for (int d = 0; d < detanlges.Count; d++) // cannot be parallel because the ListNeedsClipping property changes upon iteration
					{
						if (detanlges [d].IsValid) 
						{
							// Clip against main polygon
							Curve[] temp2NotPoly = Curve.CreateBooleanIntersection (_plot.Value, detanlges [d]);

							// Each loop is clipped to the plot, and only the first piece is kept.
							if (temp2NotPoly.Length != 0) 
							{
								detanlges [d] = new PolyCurve ();
								detanlges [d].Append (temp2NotPoly [0]);
							}

							// If the curve is at least one intersection away from the center, store its projected center point
							if (flagCenter) 
							{
								double paramProj = 0;
								detanlges [d].ClosestPoint (massCenter, out paramProj);
								detProjectedPoints [d] = detanlges [d].PointAt (paramProj);
							}
							// Get the result that contains the center of mass
							else 
							{
								// Without the overlap flag, the loop that contains the plot's
								// centroid is the courtyard, and the search stops at the first
								// match.
								if (detanlges [d].Contains (massCenter) == PointContainment.Inside) 
								{
									insetPolys.Add (detanlges [d]);
									break; // break/exit loop is there is one that contains the centerpoint.
								}
							}
						}
					}

					// If the list needs clipping if flagged as true, then clip against segments.
					if (insetPolys.Count == 0 && flagCenter)
					{
						bool flag1 = false;

						for (int d = 0; d < detProjectedPoints.Length; d++) 
						{
							// MakeClosed uses the depth as its gap tolerance, so only loops whose
							// gap is smaller than the depth get closed.
							if (!detanlges[d].IsClosed && detanlges[d].IsClosable(_depth.Value)) 
								detanlges [d].MakeClosed (_depth.Value);
							
							if (detanlges[d].IsClosed && IsInside(detProjectedPoints[d], polygon))
							{
								flag1 = false;

								for (int k = 0; k < buildableSegments.Count; k++) 
								{
									double dist = buildableSegments [k].MinimumDistanceTo (detProjectedPoints[d]);
									double dist2 = buildableSegments [k].MinimumDistanceTo (AreaMassProperties.Compute (detanlges [d]).Centroid);

									if (dist >= (_depth.Value - factor) && dist2 >= (_depth.Value - factor)) 
									{
										flag1 = true;
									} 
									else 
									{
										flag1 = false;
										break;
									}
								}

								if (flag1) 
								{
									insetPolys.Add(detanlges[d]);
								}
							}

							if(insetPolys.Count != 0) break;
						}
					}
				}

				// If there are no intersections, it could either need to be clipped to the centerpoint or just automatically accepted
				else if (flagCenter) 
				{
					bool flag1 = false;
					Point3d projPt = insetPolylines [i].ClosestPoint (massCenter);

					if (IsInside(projPt, polygon)) 
					{
						flag1 = false;

						for (int p = 0; p < buildableSegments.Count; p++) 
						{
							if (buildableSegments [p].MinimumDistanceTo (projPt) >= (_depth.Value - 0.05)) 
							{
								flag1 = true;
							} 
							else 
							{
								flag1 = false;
								break;
							}
						}

						if(flag1)
							insetPolys.Add (insetPolylines[i].ToNurbsCurve ());
					}
				}

				else 
				{
					insetPolys.Add (insetPolylines [i].ToNurbsCurve ());
				}

				// Add block to results
				if (insetPolys.Count == 0)
					results.Add (new GH_Curve (_plot.Value));
				else 
				{
					for (int i2 = 0; i2 < insetPolys.Count; i2++)
					{
						Curve[] difference = Curve.CreateBooleanDifference (_plot.Value, insetPolys [i2]);

						if (difference.Length > 1)
							System.Console.WriteLine ("More than 1 difference created.");

						for (int i3 = 0; i3 < difference.Length; i3++) 
						{
							results.Add (new GH_Curve (difference [i3]));
						}

						// When the difference returns nothing, the inset itself is stored as the
						// footprint.
						if (difference.Length == 0)
							results.Add (new GH_Curve (insetPolys[i2]));
					}
				}
			}

			return results;
		}


		/*
		 *  Dethreading method for self intersecting polyline
		 */
		private List<PolyCurve> DetangleIntersection(Curve _curve)
		{
			List<PolyCurve> _nonIntersecting = new List<PolyCurve> ();
			PolyCurve _final = new PolyCurve ();
			Curve[] _segments = _curve.DuplicateSegments ();

			// A naive O(n²) scan for the first crossing between segments that are not adjacent.
			// Segment j starts at i+2, so neighbours sharing an end point are skipped. For i equal
			// to 0 the last segment is skipped too, since it closes onto segment 0.
			for (int i = 0; i < _segments.Length - 1; i++) 
			{
				Line _curL = new Line(_segments[i].PointAtStart, _segments[i].PointAtEnd);

				// Test against the rest
				int oMin = _segments.Length;

				if (i == 0)
					oMin--;

				for (int j = (i + 2); j < oMin; j++)
				{
					Line _curR = new Line (_segments [j].PointAtStart, _segments [j].PointAtEnd);
					double aI, bI;
					Intersection.LineLine (_curL, _curR, out aI, out bI);

					if (aI >= 0.0 && aI <= 1.0 && bI >= 0.0 && bI <= 1.0) 
					{
						// A hit at parameter 0 on both lines is taken as shared corners, not a
						// real crossing, and ends the scan for this segment.
						if (aI == 0.0 && bI == 0.0)
							break;
						
						Point3d intPtL = _curL.PointAt (aI);
						Point3d intPtR = _curR.PointAt (bI);

						// Split lines into 2 polycurves
						PolyCurve temp1 = new PolyCurve ();
						PolyCurve temp2 = new PolyCurve ();

						// At the crossing the ring is split into two loops. temp1 keeps the
						// segments outside the range i to j, and temp2 keeps those inside it, with
						// segments i and j cut at the crossing point.
						for (int k = 0; k < _segments.Length; k++) 
						{
							if (k == i) {
								Line newL1 = new Line (_segments [k].PointAtStart, intPtL);
								temp1.Append (newL1);

								Line newL2 = new Line (intPtL, _segments [k].PointAtEnd);
								temp2.Append (newL2);
							} 
							else if (k == j) 
							{
								Line newL1 = new Line (intPtR, _segments [k].PointAtEnd);
								temp1.Append (newL1);

								Line newL2 = new Line (_segments [k].PointAtStart, intPtR);
								temp2.Append (newL2);
							}
							else if (k < i || k > j) {
								temp1.Append (_segments [k]);
							}
							else if (k > i && k < j) {
								temp2.Append (_segments [k]);
							}
						}

						// Recursively check for self-intersection
						// Branch 1
						CurveIntersections temp1Detangle = Intersection.CurveSelf (temp1, 0.1);
						// Each half is checked again; one that still crosses itself is split
						// recursively, and only closed pieces are kept.
						if (temp1Detangle.Count > 0) 
						{
							List<PolyCurve> newBranches = DetangleIntersection (temp1);

							// Add to placeholder if closed
							for (int d = 0; d < newBranches.Count; d++) {
								if (newBranches [d].IsClosed)
									_nonIntersecting.Add (newBranches [d]);
							}
						} 
						else 
						{
							// Counter-clockwise loops are reversed so every returned loop runs
							// clockwise.
							if (temp1.ClosedCurveOrientation (Vector3d.ZAxis) == CurveOrientation.CounterClockwise)
								temp1.Reverse ();
							
							if (temp1.IsClosed)
								_nonIntersecting.Add (temp1);
						}

						// Branch 2
						CurveIntersections temp2Detangle = Intersection.CurveSelf (temp2, 0.1);
						if (temp2Detangle.Count > 0) 
						{
							List<PolyCurve> newBranches = DetangleIntersection (temp2);

							// Add to placeholder if closed
							for (int d = 0; d < newBranches.Count; d++) {
								if (newBranches [d].IsClosed)
									_nonIntersecting.Add (newBranches [d]);
							}
						} 
						else 
						{
							if (temp2.ClosedCurveOrientation (Vector3d.ZAxis) == CurveOrientation.CounterClockwise)
								temp2.Reverse ();
							
							if (temp2.IsClosed)
								_nonIntersecting.Add (temp2);
						}
							
						// After the first crossing, only the split pieces are returned, never the
						// partly built _final.
						return _nonIntersecting;
					}
				}

				// Add segments to polycurve
				_final.Append (_segments[i]);
			}

			// Without a crossing, this returns the segments appended so far. The loop appends none
			// from the last index onward, so this ring lacks the closing segment.
			_nonIntersecting.Add (_final);

			return _nonIntersecting;
		}


		/*
		 *	Calculates the number of floors, gross floor area, floor area ratio, building height and coverage per plot
		 */
		private GH_Structure<GH_Integer> CalculateNoOfFloors(List<List<GH_Curve>> _plot, List<List<GH_Curve[]>> _footprint, List<List<GH_Number>> _far, List<List<GH_Number>> _fHeight, out GH_Structure<GH_Number> newFar, out GH_Structure<GH_Number> GFA, out GH_Structure<GH_Number> _bHeight, out List<List<GH_Number>> _lHeight, out GH_Structure<GH_Number> _coverage)
		{
			// Set up output variable
			GH_Structure<GH_Integer> _counts = new GH_Structure<GH_Integer> ();
			GH_Structure<GH_Number> _newFar = new GH_Structure<GH_Number> ();
			GH_Structure<GH_Number> _GFA = new GH_Structure<GH_Number> ();
			GH_Structure<GH_Number> _buildingH = new GH_Structure<GH_Number> ();
			GH_Structure<GH_Number> _fsi = new GH_Structure<GH_Number> ();

			_lHeight = new List<List<GH_Number>> ();

			for (int i = 0; i < _plot.Count; i++) 
			{
				List<GH_Number> _lhGHList = new List<GH_Number> ();

				for (int j = 0; j < _plot [i].Count; j++) 
				{
					GH_Curve crv1 = _plot [i][j];

					GH_Path p = new GH_Path (i, j);

					// Get total square footage of plot
					// Check first if both totalArea and FAR are provided

					// There was a check that matched the count of _far to _plot, but this happens with requesting data tree in GH. 
					if (_footprint.Count > i && _far.Count > i && _fHeight.Count > i && _footprint [i].Count > j && _far [i].Count > j && _fHeight [i].Count > j) 
					{
						GH_Number fsi = _far [i] [j];
						GH_Number bHeight = _fHeight [i][j];
						double _fsi1 = 0;

						if (fsi != null && bHeight != null && _footprint[i][j] != null) 
						{
							// Compute footprint
							double area1 = 0;

							for (int k = 0; k < _footprint [i] [j].Length; k++) 
							{
								GH_Curve ft = _footprint [i] [j] [k];

								if (ft != null && ft.IsValid && ft.Value.IsValid) 
								{
									area1 += AreaMassProperties.Compute (ft.Value).Area;
								}
							}

							// Plots with no footprint area get no entries in any output at their
							// path.
							if (area1 != 0)
							{
								double area = AreaMassProperties.Compute (crv1.Value).Area;
								// Floors follow from the target ratio: plot area × ratio /
								// footprint area. For example, a 1000 m² plot at ratio 2 with a
								// 400 m² footprint gives 5 floors. The result is rounded up, so
								// the real ratio can exceed the target.
								_fsi1 = (area * fsi.Value) / area1;

								// This branch never runs, because area1 is non-zero and a zero
								// ratio already gives 0. Zero floors remain possible.
								if (_fsi1 == 0 && fsi.Value == 0)
									_fsi1 = 1;
								
								int noOfFloorsA = (int) Math.Ceiling(_fsi1);

								GH_Integer noOfFloors = new GH_Integer(noOfFloorsA);
								_counts.Append (noOfFloors, p);

								// Gross floor area
								GH_Number n_FAR = new GH_Number(noOfFloors.Value * area1);
								_GFA.Append (n_FAR, p);

								// New FAR
								GH_Number n_FAR2 = new GH_Number((noOfFloors.Value * area1) / AreaMassProperties.Compute (crv1.Value).Area);
								_newFar.Append (n_FAR2, p);

								// Building Height
								GH_Number bhh = new GH_Number (noOfFloors.Value * bHeight.Value);
								_buildingH.Append (bhh, p);
								_lhGHList.Add (bhh);

								// Coverage
								GH_Number coverage = new GH_Number (area1 / area);
								_fsi.Append (coverage, p);
							}
							else
							{
								_fsi1 = 0;
							}
						}
						else 
						{
							_fsi1 = 0;
						}
					}
				}

				_lHeight.Add (_lhGHList);
			}

			newFar = _newFar;
			GFA = _GFA;
			_bHeight = _buildingH;
			_coverage = _fsi;

			return _counts;
		}


		/*
		 *	Calculates the building volume by extruding the footprints
		 */
		private GH_Brep BlockBuildingVolume(GH_Curve[] _footPrint, GH_Number _buildingHeight)
		{
			// Variables
			List<Brep> massList = new List<Brep> ();

			for (int i = 0; i < _footPrint.Length; i++) 
			{
				// Extrude each block by a specific height.
				Polyline dummyPolyline = new Polyline ();

				// The first footprint that is not a polyline stops all further extrusion,
				// including the footprints after it.
				if (!_footPrint [i].Value.IsPolyline ()) 
					break;

				_footPrint [i].Value.TryGetPolyline (out dummyPolyline);

				foreach (Brep brep in Brep.CreatePlanarBreps(_footPrint[i].Value))
				{
					BrepFaceList bfl = brep.Faces;
					// Extrusion runs along a vertical path from the footprint's centre at z=0 up
					// to the given height.
					PolylineCurve tallestEdge = new PolylineCurve (new Point3d[] { dummyPolyline.CenterPoint (), new Point3d (dummyPolyline.CenterPoint().X, dummyPolyline.CenterPoint().Y, _buildingHeight.Value)});

					if (bfl.Count > 0) 
					{
						Brep bpl = bfl [0].CreateExtrusion (tallestEdge, true);
						massList.Add (bpl.CapPlanarHoles (0.1));
					}
				}
			}

			// Outputs
			if (massList.Count > 1) 
			{
				Brep[] massDiffed = Brep.CreateBooleanDifference (massList [0], massList [1], 0.1);

				if (massDiffed != null && massDiffed.Length != 0)
					return new GH_Brep (massDiffed [0]);
				else
					return new GH_Brep (massList [0]);
			}
			else 
			{
				// An empty massList throws here.
				return new GH_Brep(massList [0]);
			}
		}


		/*
		 * Method for flattening a nested list of curve arrays into a list of lists
		 */
		private List<List<GH_Curve>> BuildListofTree(List<List<GH_Curve[]>> _treeToBuild)
		{
			List<List<GH_Curve>> _finalT = new List<List<GH_Curve>> ();

			for (int i = 0; i < _treeToBuild.Count; i++) 
			{
				for (int j = 0; j < _treeToBuild [i].Count; j++) 
				{
					List<GH_Curve> _fItem = new List<GH_Curve> ();

					for (int p = 0; p < _treeToBuild [i][j].Length; p++)
						_fItem.Add (_treeToBuild [i] [j] [p]);
					
					_finalT.Add (_fItem);
				}

			}

			return _finalT;
		}

		/*
		 * Method for creating GH data trees from two-level list structures
		 */
		private GH_Structure<GH_Curve> BuildTreeFromList_L2(List<List<GH_Curve>> _treeToBuild)
		{
			GH_Structure<GH_Curve> _finalT = new GH_Structure<GH_Curve> ();

			for (int i = 0; i < _treeToBuild.Count; i++) 
			{
				for (int j = 0; j < _treeToBuild [i].Count; j++) 
				{
					_finalT.Append (_treeToBuild [i] [j], new GH_Path (i, j));
				}
			}

			return _finalT;
		}



		/*
		 * Method for creating GH data trees from list structures
		*/
		private GH_Structure<GH_Curve> BuildTreeFromList_L3(List<List<GH_Curve[]>> _treeToBuild)
		{
			GH_Structure<GH_Curve> _finalT = new GH_Structure<GH_Curve> ();

			for (int i = 0; i < _treeToBuild.Count; i++) 
			{
				for (int j = 0; j < _treeToBuild [i].Count; j++) 
				{
					for(int k = 0; k < _treeToBuild[i][j].Length; k++)
						_finalT.Append (_treeToBuild[i][j][k], new GH_Path (i, j, k));		
				}
			}

			return _finalT;
		}


		/*
		 * Parallel Offset with given Line with 2 points
		 */
		private Line ParallelOffsetLineXY(Line _line, double _offset, Point3d _point)
		{
			// Create a baseline normal
			Vector3d baseNormal = new Vector3d (0, 0, 1);
			Vector3d normal1 = ConstructNormal(_line, baseNormal);

			// Scale the normal and the original (for interior and exterior) based on offset
			Vector3d normal2 = normal1;
			// The scale is centred at the line's midpoint, but applied to a vector it only
			// multiplies the length. This gives normal2 a length equal to _offset, while normal1
			// keeps unit length for the side test.
			normal2.Transform( Transform.Scale(_line.PointAt(0.5), _offset) );

			Point3d projectedPointOnLine1 = _line.ClosestPoint(_point, false);
			Line centerLine = new Line(projectedPointOnLine1, _point);

			int directionFlag = 0;

			// The dot product with the vector from the line to _point picks the side: the offset
			// is moved toward _point.
			if (Vector3d.Multiply (centerLine.UnitTangent, normal1) < 0)
				directionFlag = -1; else
					directionFlag = 1;

			// Dummy variables
			Line outLine = _line;
			outLine.Transform (Transform.Translation(Vector3d.Multiply(normal2, directionFlag)));

			return outLine;
		}


		/*
		 * Method for creating a normal with respect to example line in the XY plane
		 */
		private Vector3d ConstructNormal(Line _line, Vector3d _v)
		{
			// The plane's X axis is the line direction and its Y axis is _v. With _v along world
			// Z, the returned normal lies in the XY plane, perpendicular to the line. Its side
			// depends only on the line's direction, so callers flip it toward the plot themselves.
			Plane p = new Plane (_line.To, _line.UnitTangent, _v);
			return p.Normal;
		}


		/*
		 * Method for finding the longest segment from a list of segments given class of curve container
		 * Does not check for duplicates
		*/
		private Line FindLongestSegment(GH_Curve _curve, int[] _idx)
		{
			Line _line = Line.Unset;
			Polyline _poly = new Polyline ();

			// Only polylines with at least three segments count. For anything else the result
			// stays Line.Unset, which callers pass on unchanged.
			if(_curve.Value.TryGetPolyline(out _poly) && _poly.IsValid && _poly.SegmentCount > 2)
			{
				Line[] segments = _poly.GetSegments();

				// A plot without road edges lists no segment, so the longest of all its segments
				// is taken.
				if (_idx.Length == 0)
					_idx = Enumerable.Range (0, segments.Length).ToArray ();

				for (int i = 0; i < _idx.Length; i++) 
				{
					// Indices are assumed ascending; the first one past the segment count ends the
					// search instead of skipping that index.
					if (segments.Length <= _idx [i])
						break;
					
					if (_line.IsValid) 
					{
						// A strict comparison, so among equal lengths the first index listed wins.
						if (_line.Length < segments [_idx[i]].Length)
							_line = segments [_idx[i]];
					} 
					else 
					{
						_line = segments [_idx[i]];
					}
				} 
			}

			return _line;
		}


		/* Given a list of open curves that form a polyline, offset those curves inwards by a given value.
		 * Change in version for GH 1.0, since RhinoCommon bug has fixed this.
		 */
		private List<Polyline> CustomOffset(List<Curve> polygons, List<double> values, out bool overlap)
		{
			List<Polyline> columns = new List<Polyline>();

			//GH 1.0 uses Rhino 6, which does NOT have the offset bug. GH 0.9 uses Rhino 5.
			int offsetSign = Rhino.RhinoApp.ExeVersion >= 6 ? 1 : -1;
			overlap = false;
			// k is shared across all polygons, so values must hold one entry per segment of every
			// polygon in order. With a single polygon, values.Count must equal its segment count,
			// or values[k] goes out of range.
			int k = 0;
			if (polygons != null && values != null && polygons.Count != 0 && values.Count != 0)
			{
				foreach (Curve pl in polygons)
				{
					// Deconstruct 'pl' into segments
					List<Curve> allCurves = new List<Curve>();
					CurveSegments(allCurves, pl, true);

					List<Line> newLines = new List<Line>();
					Polyline outer = new Polyline();
					pl.TryGetPolyline(out outer);

					Point3d massCenter = AreaMassProperties.Compute(pl).Centroid;

					int c = 0;
					for (int j = 0; j < allCurves.Count(); j++)
					{
						if (values[k] != 0)
						{
							double paramX = 0;
							allCurves[j].ClosestPoint(massCenter, out paramX);
							double distC = massCenter.DistanceTo(allCurves[j].PointAt(paramX));
							// c counts how many offsets would reach the centroid. A segment adds 1
							// when the offset is at least its distance to the centroid, and 2 when
							// the offset is at least twice that distance. With c above 2, the
							// inset is dropped and the original outline is returned.
							if (distC <= values[k])
							{
								c += 1;
								if (distC *2 <= values[k])
								{
									c += 1;
								}
							}
							// The plane built from (1,0,0), (0,1,0) and (0,0,0) lies in world XY.
							// Its normal direction, together with offsetSign, decides which side
							// counts as inward.
							Curve[] offsetResultL = allCurves[j].Offset(new Plane(new Point3d(1, 0, 0),
								new Point3d(0, 1, 0),
								new Point3d(0, 0, 0)),
								values[k] * offsetSign, 0.0,
								CurveOffsetCornerStyle.Sharp);
							// Only the first offset result is used. The offset curve is reduced to
							// a straight line between its end points, so each offset segment stays
							// a single line.
							newLines.Add(new Line(offsetResultL[0].PointAtStart, offsetResultL[0].PointAtEnd));
						}
						else
						{
							newLines.Add(new Line(allCurves[j].PointAtStart, allCurves[j].PointAtEnd));
						}
						k++;
					}

					if (c <= 2)
					{
						Polyline interPoints = new Polyline();

						// Intersect the newly created lines and have them form a polyline.
						for (int i = 0; i < newLines.Count - 1; i++)
						{
							// Check if angle is non-parallel
							if (Angle(newLines[i], newLines[i + 1]))
							{
								double a, b;
								Intersection.LineLine(newLines[i], newLines[i + 1], out a, out b);
								interPoints.Add(newLines[i].PointAt(a));
							}
							else
							{
								interPoints.Add(newLines[i].To);
								interPoints.Add(newLines[i + 1].From);
							}
						}

						// Connect by finding the last two
						if (Angle(newLines[0], newLines[newLines.Count - 1]))
						{
							double a, b;
							Intersection.LineLine(newLines[0], newLines[newLines.Count - 1], out a, out b);
							interPoints.Add(newLines[0].PointAt(a));
						}
						else
						{
							interPoints.Add(newLines[newLines.Count - 1].To);
							interPoints.Add(newLines[0].From);
						}

						// Repeats the first corner at the end so the polyline is closed.
						interPoints.Add(interPoints.PointAt(0));

						// Create new polyline - no need to make simple since not flagged for overlap.
						Polyline temp = new Polyline(interPoints);
						columns.Add(temp);
						// overlap is set only when one or two offset reaches of the centroid were
						// counted. CreateBlocks reads this flag to choose inset candidates by
						// distance rather than by containing the centroid.
						if (c <= 2 && c >= 1)
						{
							overlap = true;
						}
					}
					else
						columns.Add(outer);
				}

				return columns;
			}
			else
				return null;
		}



		public bool Angle(Line l, Line k)
		{
			double xa1 = l.FromX;
			double xb1 = l.ToX;
			double xa2 = k.FromX;
			double xb2 = k.ToX;

			double ya1 = l.FromY;
			double yb1 = l.ToY;
			double ya2 = k.FromY;
			double yb2 = k.ToY;

			double threshold = 0.05;
			// The difference of the two Atan2 results can lie anywhere in (-2π, 2π). It is
			// brought into [-π, π], so parallel lines lie near 0 and antiparallel lines near π
			// or -π.
			double angle = Math.Atan2(yb1 - ya1, xb1 - xa1) - Math.Atan2(yb2 - ya2, xb2 - xa2);
			angle = Math.IEEERemainder(angle, 2 * Math.PI);

			// Truncates toward zero to two decimals. For example, 3.1459 becomes 3.14 and -3.1459
			// becomes -3.14.
			angle *= 100;
			angle = (int)angle;
			angle /= 100;

			// Returns false when the lines are treated as parallel or antiparallel within 0.05
			// radians, so that callers skip the line-line intersection, which has no stable result
			// for such pairs.
			if (angle > -threshold && angle < threshold || angle > Math.PI - threshold || angle < threshold - Math.PI)
			{
				return false;
			}

			return true;
		}



		/*
		 * Introduced in version 1.0 of GH to get around a bug that causes Offset to create a skewed polygon.
		 */
		protected void CurveSegments(List<Curve> L, Curve crv, bool recursive)
		{
			// If a polyline is planar and horizontal, curve.DuplicateSegments will fail.

			// polycurves
			PolyCurve polycrv = crv as PolyCurve;
			if (null != polycrv)
			{
				if (recursive)
					polycrv.RemoveNesting();

				Curve[] segs = polycrv.Explode();
				IEnumerable<Curve> _segs = segs.ToList();

				foreach (Curve s in segs)
				{
					L.Add(s.DuplicateShallow() as Curve);
				}
				return;
			}

			// polylinecurves are the polyline subclass for piece-wise curves that don't have the curvature continuities of nurbs and polycurves
			PolylineCurve pline = crv as PolylineCurve;
			if (null != pline)
			{
				if (recursive)
				{
					// recursion results in linesegments

					for (int s = 0; s < pline.PointCount - 1; s++)
					{
						Curve seg = new LineCurve(pline.Point(s), pline.Point(s + 1));
						L.Add(seg);
					}
					return;
				}
				else
				{
					// not recursive - result is more subcurves

					Curve dup = pline.DuplicateCurve();
					L.Add(dup);
					return;
				}

			}

			// we test for polyline - this is mostly just for closed polyline
			Polyline pl;
			if (crv.TryGetPolyline(out pl))
			{
				if (recursive)
				{
					// recursion results in linesegments
					for (int s = 0; s < pl.Count - 1; s++)
					{
						Curve seg = new LineCurve(pl[s], pl[s + 1]);
						L.Add(seg);
					}
					return;
				}
				else
				{
					// not recursive - result is more subcurves
					Curve dup = new PolylineCurve(pl);
					L.Add(dup);
					return;
				}
			}

			// now lines are also a subclass of polyline - not sure this last test is even needed
			LineCurve line = crv as LineCurve;
			if (null != line)
			{
				// not recursive - result is more subcurves

				Curve dup = line.DuplicateCurve();
				L.Add(dup);
				return;
			}

			// arcs are also polyline - not sure this last test is even needed
			ArcCurve arc = crv as ArcCurve;
			if (null != arc)
			{
				// not recursive - result is more subcurves

				Curve dup = arc.DuplicateCurve();
				L.Add(dup);
				return;
			}

			// not sure we need this anymore, but this will convert any unforseen type to a nurbscurve and return and piecewise linear and curved segments 

			NurbsCurve nurb = crv.ToNurbsCurve();

			double t0 = nurb.Domain.Min;
			double t1 = nurb.Domain.Max;

			int subInitialCount = L.Count;

			// explode at C1 discontinuity, excludes internal duplicate points
			Interval ivSpan;
			double t;
			while (nurb.GetNextDiscontinuity(Continuity.C1_locus_continuous, t0, t1, out t))
			{
				ivSpan = new Interval(t0, t);
				if (ivSpan.Length < 1e-10) // skip empty spans
				{
					t0 = t;
					continue;
				}

				Curve dup = nurb.DuplicateCurve().Trim(ivSpan);
				if (dup.IsValid)
					L.Add(dup);
				t0 = t;
			}

			if (L.Count == subInitialCount)
			{
				L.Add(nurb); // the fully built object is returned when there are no segments
			}
		}

		/*
		 * Method for assigning the plots to their blocks and finding the buildable segments of each plot
		 */
		private List<List<GH_Curve>> BuildTreeStructure(GH_Structure<GH_Curve> _blocks, GH_Structure<GH_Curve> _plots, out List<List<int[]>> _indices, out List<GH_Curve> _nBlocks)
		{
			// Initialize lists to store results
			List<List<GH_Curve>> blockListStructure = new List<List<GH_Curve>> ();
			List<GH_Curve> nonBuildableAreas = new List<GH_Curve> ();

			// Store buildable 
			_indices = new List<List<int[]>>();

			// Create lists
			List<GH_Curve> bFlattened = _blocks.FlattenData();
			List<GH_Curve> aFlattened = _plots.FlattenData();

			double inc = 0.5;

			int blockCount = 0;

			// We need a bool to track whether topology is found, and then add a default if it is not
			foreach (GH_Curve block in bFlattened) 
			{
				string condition;

				if (block == null) 
				{
					condition = "Block curve in path {" + blockCount + "} is null.";
					this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);

					// Null or invalid blocks still add one placeholder entry, so block indices
					// stay aligned with the input order.
					nonBuildableAreas.Add (new GH_Curve ());
					blockListStructure.Add (new List<GH_Curve> () { new GH_Curve () });
					_indices.Add( new List<int[]>() { new int[0] } );
				} 
				else if (!block.IsValid) 
				{
					condition = "Block curve in path {" + blockCount + "} is not valid: " + block.IsValidWhyNot; 
					this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);

					nonBuildableAreas.Add (new GH_Curve ());
					blockListStructure.Add (new List<GH_Curve> () { new GH_Curve () });
					_indices.Add( new List<int[]>() { new int[0] } );
				} 
				else 
				{
					List<GH_Curve> plotParent = new List<GH_Curve> ();
					List<int[]> indices = new List<int[]>();

					// Store some base info about the original boundary
					Polyline b = new Polyline ();

					// A block that is not a polyline with at least three segments is reported and
					// gets the same placeholder entry as an invalid block; later blocks go on.
					if (block.Value.TryGetPolyline(out b) && b.IsValid && b.SegmentCount > 2) 
					{
						nonBuildableAreas.Add (block);
					} 
					else 
					{
						System.Exception x = new System.Exception ("Block is either invalid or not a polyline.");
						this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, "Block curve in path {" + blockCount + "}: " + x.Message);
						nonBuildableAreas.Add (new GH_Curve ());
						blockListStructure.Add (new List<GH_Curve> () { new GH_Curve () });
						_indices.Add( new List<int[]>() { new int[0] } );
						blockCount++;
						continue;
					}

					int plotCount = 0;

					foreach (GH_Curve plot in aFlattened) 
					{
						if (plot == null) 
						{
							condition = "Plot curve (count = " + plotCount + ") is null.";
							this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);
						} 
						else if (!plot.IsValid) 
						{
							condition = "Plot curve (count = " + plotCount + ") is not valid: " + plot.IsValidWhyNot;
							this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);
						} 
						else
						{
							// Mask the block inside the plot shape
							Curve p = plot.Value;
							double tol2 = 10;

							// Plots are forced to clockwise order, so segment indices follow the
							// same direction as the offsets in CreateBlocks.
							if (p.ClosedCurveOrientation (Plane.WorldXY) == CurveOrientation.CounterClockwise)
								p.Reverse();
							
							// Remove short segments
							p.RemoveShortSegments (0.001);

							// Close curves if they aren't close to see if they are inside.
							bool flagForClosedPlot = p.IsClosed;

							// or can be turned into a closed curve, if not...
							if (!flagForClosedPlot && p.IsClosable(tol2))
							{
								flagForClosedPlot = p.MakeClosed (tol2);
							}

							// Check if plot center is within the block curve
							Polyline po = new Polyline ();

							// A plot belongs to a block when its polyline centre lies inside the
							// block. Plots that fail this test are left out, so plot index j
							// within a block does not match input order.
							if (p.TryGetPolyline (out po) && po.IsValid && po.SegmentCount > 2 && b.IsValid && IsInside (po.CenterPoint (), b)) 
							{
								// If it is closed, then we return an indices list
								if (flagForClosedPlot) 
								{
									// Get the lines and check if they are on the lines of segments
									Line[] ls = po.GetSegments ();

									// Store the buildable segments
									List<int> indexList = new List<int> ();

									for (int i = 0; i < ls.Length; i++) 
									{
										Point3d c1 = b.ClosestPoint (ls [i].From);
										Point3d c2 = b.ClosestPoint (ls [i].To);
										Point3d c3 = b.ClosestPoint (ls [i].PointAt (0.5));

										double d1 = c1.DistanceTo (ls [i].From);
										double d2 = c2.DistanceTo (ls [i].To);
										double d3 = c3.DistanceTo (ls [i].PointAt (0.5));

										// A plot segment counts as buildable, facing the block
										// edge, when its start, end and midpoint all lie within
										// 0.5 of the block outline.
										if (Math.Abs (d1) <= inc && Math.Abs (d2) <= inc && Math.Abs (d3) <= inc) 
										{
											indexList.Add (i);
										}
									}

									// Store the indices and the associated buildable area
									plotParent.Add (new GH_Curve (p));
									indices.Add (indexList.ToArray());
								} 
								else 
								{
									// If the plot is not closed, store an invalid boundary - we do not compute a building for this
									condition = "Plot curve in path {" + blockCount + ", " + plotCount + "} cannot be closed and will not be computed.";
									this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);

									// Store a default for the curve
									plotParent.Add (new GH_Curve ());
									indices.Add (new int[0]);
								}
							}
						}

						plotCount++;
					}

					_indices.Add (indices);
					blockListStructure.Add (plotParent);
				}

				blockCount++;
			}

			// Output buildable area
			_nBlocks = nonBuildableAreas;

			return blockListStructure;
		}

		/*
		 * Method for assigning the buildable areas to their plots
		 */
		private List<List<GH_Curve>> ReBuildTreeStructure(List<List<GH_Curve>> _plots, GH_Structure<GH_Curve> _buildable, List<List<int[]>> _indices, out List<List<int[]>> _bIndices)
		{
			List<List<GH_Curve>> structure = new List<List<GH_Curve>> ();
			_bIndices = new List<List<int[]>> ();

			// Flatten pool of buildable areas
			List<GH_Curve> aList = _buildable.FlattenData();

			for (int i = 0; i < _plots.Count; i++) 
			{
				List<GH_Curve> plotRe = new List<GH_Curve> ();
				List<int[]> bIndices = new List<int[]> ();

				for (int j = 0; j < _plots[i].Count; j++) 
				{
					GH_Curve plot = _plots [i] [j];

					if (plot != null && plot.IsValid) 
					{
						// Mask the buildable area inside the plot shape
						Curve p = plot.Value;
						
						// Clockwise order is forced so that segment indices from
						// BuildTreeStructure still point at the same edges.
						if (p.ClosedCurveOrientation (Plane.WorldXY) == CurveOrientation.CounterClockwise)
							p.Reverse();
						
						// Remove short segments
						p.RemoveShortSegments (0.001);

						// Check if the plot is a closed polyline. If not, then it will crash - need to handle in the solve instance here.
						Polyline po = new Polyline ();

						if (p.TryGetPolyline (out po) && po.IsValid && po.SegmentCount > 2) 
						{
							// Check if any of the buildable area crvs are inside
							bool dx = false;
							int k = 0;
							// The first buildable area whose centroid lies in the plot, and whose
							// polyline centre also lies in it, is assigned to the plot. Each plot
							// can take any area in the pool, so one area can serve several plots.
							foreach (GH_Curve a in aList) 
							{
								Curve t = a.Value;

								if (t == null) 
								{
									string condition = "Buildable area curve (count = " + k + ") is null.";
									this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);
								} 
								else if (!t.IsValid) 
								{
									string condition = "Buildable area curve (count = " + k + ") is not valid: " + plot.IsValidWhyNot;
									this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);
								} 
								else 
								{
									// Create variable to store centerpoint based on spacer
									Point3d bCenter = new Point3d ();

									if (t.ClosedCurveOrientation (Plane.WorldXY) == CurveOrientation.CounterClockwise)
										t.Reverse ();

									// Check if buildable area closed at first
									bool cA1 = t.IsClosed;
									double tol2 = 10;

									// If closed, get the centroid, Otherwise, close it with a tolerance.
									if (!cA1) 
									{
										// Open areas within a gap of 10 are closed before their
										// centroid is taken. Otherwise the bounding-box centre is
										// used.
										if (t.IsClosable (tol2))
										{
											t.MakeClosed (tol2);
											bCenter = AreaMassProperties.Compute (t).Centroid;
										} 
										else 
										{
											bCenter = t.GetBoundingBox (false).Center;
										}
									} 
									else 
									{
										bCenter = AreaMassProperties.Compute (t).Centroid;
									}


									// Check if plot center is within the buildable curve
									if (IsInside (bCenter, po)) 
									{
										Polyline pol = new Polyline ();

										if (t.TryGetPolyline (out pol) && pol.IsValid && pol.SegmentCount > 2) 
										{
											// Detangle buildable area - if it is a detangled area that is too small, skip
											if (!IsInside (pol.CenterPoint (), po)) 
											{
												k++;
												continue;
											}

											// If the plot is within the buildable area do this
											plotRe.Add (new GH_Curve (t));

											int[] plotIndicesReturned = CheckIndices (po, pol, _indices[i][j]);
											bIndices.Add (plotIndicesReturned);
											dx = true;
											break; // break if a match is found
										} 
										else 
										{
											// A centroid match whose curve is not a polyline adds
											// a placeholder as the plot's one entry, and the
											// search ends.
											plotRe.Add (new GH_Curve ());
											bIndices.Add (new int[0]);
											dx = true;
											break;
										}
									}
								}

								k++;
							}

							if (!dx) 
							{
								// This means that no buildable area is assocaited with the plot curve. 
								string condition = "Buildable area not specified for plot in path {" + i + ", " + j + "}. A building cannot be computed for this plot." + plot.IsValidWhyNot;
								this.AddRuntimeMessage (GH_RuntimeMessageLevel.Warning, condition);

								plotRe.Add (new GH_Curve ());
								bIndices.Add (new int[0]);
							}

						} 
						else 
						{
							// No index entry is added here, so bIndices falls one entry behind
							// plotRe for the plots that follow.
							plotRe.Add (new GH_Curve ());
						}
					} 
					else 
					{
						plotRe.Add (new GH_Curve ());
						bIndices.Add (new int[0]);
					}
				}

				structure.Add (plotRe);
				_bIndices.Add (bIndices);
			}

			return structure; 
		}

		private int[] CheckIndices(Polyline _plot, Polyline _buildable, int[] _indices)
		{
			// Explode both into lines
			Line[] plotLines = _plot.GetSegments ();
			Line[] bLines = _buildable.GetSegments ();

			// If same count
			if (plotLines.Length == bLines.Length)
				return _indices;

			// if not the same
			int[] indcs1 = _indices;

			// placeHolder of new indices
			List<int> newIndices = new List<int>();

			for (int i = 0; i < indcs1.Length; i++) 
			{
				// Get construct bounds of polyline
				Vector3d unitTanPlot = plotLines [indcs1[i]].UnitTangent;

				// Get all parallel building area segments
				List<int> parallelIndices = new List<int>();

				for (int j = 0; j < bLines.Length; j++) 
				{
					Vector3d unitTanBuild = bLines [j].UnitTangent;

					// Buildable-area segments parallel to a buildable plot segment and running the
					// same way are candidates. A segment already assigned is not taken again.
					if ( unitTanBuild.IsParallelTo (unitTanPlot, 0.01) == 1 && ( !newIndices.Contains ( j ) ) )
						parallelIndices.Add (j);
				}

				// if more than one parallel segment
				if (parallelIndices.Count > 1) 
				{
					List<double> distToClosestPoint = new List<double> ();

					for (int n = 0; n < parallelIndices.Count; n++) 
					{
						// Get the buildable area line
						Line tOne = bLines [parallelIndices [n]];

						// Get the distance from the plot segment
						double dO = plotLines [indcs1[i]].MinimumDistanceTo (tOne.To);
						distToClosestPoint.Add (dO);
					}

					// Using the distance, find the closest one
					int indexOfClosest = distToClosestPoint.IndexOf (distToClosestPoint.Min ());
					newIndices.Add (parallelIndices [indexOfClosest]);
				} 
				else if (parallelIndices.Count == 1) 
				{
					newIndices.Add (parallelIndices [0]);
				}
			}

			// Return the outputs
			return newIndices.ToArray();
		}

		/*
		 *	Method for making point trees conform to a certain structure.
		 */
		private List<List<GH_Point>> CheckPointTreeStructure(List<List<GH_Curve>> _example, GH_Structure<GH_Point> _tree1)
		{
			List<List<GH_Point>> plotOuts = new List<List<GH_Point>> ();

			// Lingering complexity: ease of use for various nested structures;
			foreach (List<GH_Curve> var in _example) 
			{
				List<GH_Point> cList = new List<GH_Point> ();

				// We're not considering the path, that's why we need to duplicate, otherwise, it alters how the population works
				GH_Structure<GH_Point> c = _tree1.Duplicate();

				foreach (GH_Curve item in var)
				{
					// Undefined placeholders as None;
					if (item != null && item.IsValid)
					{
						bool tagged = false;

						Polyline poly = new Polyline ();
						if (item.Value.TryGetPolyline (out poly)) 
						{
							// get_DataItem(j) takes a flat item index, so the loop runs over all
							// the items, and the first point inside the plot is used.
							for (int j = 0; j < c.DataCount; j++)
							{
								Point3d pt = c.get_DataItem (j).Value;

								if (pt.IsValid && IsInside (pt, poly)) 
								{
									cList.Add (c.get_DataItem (j));
									tagged = true;
									break;
								}
							}

							// With no points given at all, the entry is null, so the caller falls
							// back to the midpoint of the longest segment.
							if (c.PathCount == 0) 
							{
								// If structure is not populated, just pass on None
								cList.Add (null);
								tagged = true;
							}
						}

						// Items not tagged get the center point of the curve
						if (!tagged) 
						{
							GH_Point p = new GH_Point (poly.CenterPoint ());
							cList.Add (p);
						}
					} 
					else 
					{
						cList.Add (null);	
					}
				}

				plotOuts.Add (cList);
			}

			return plotOuts;
		}

		/*
		 * 	Method for making number trees conform to a certain structure. 
		 */
		private List<List<GH_Number>> CheckNumberTreeStructure(List<List<GH_Curve>> _example, GH_Structure<GH_Number> _tree1)
		{
			List<List<GH_Number>> plotOuts = new List<List<GH_Number>> ();

			List<GH_Number> flatten = _tree1.FlattenData ();

			int itemCount = 0;
			int branchCount = 0;
			foreach (List<GH_Curve> var in _example) 
			{
				List<GH_Number> cList = new List<GH_Number> ();

				/* There are three cases. The path is either: equal count to preset data (equal), 0 (no input || outofrange), || 0 < length(preset) < length(structure) (single type)
				 */
				// Equals case
				if (flatten.Count == _example.Count) 
				{
					foreach (GH_Curve item in var) 
					{
						cList.Add (flatten [branchCount]);
						itemCount++;
					}
				} 
				// Empty case
				else if (flatten.Count == 0) 
				{
					foreach (GH_Curve item in var) 
					{
						cList.Add (new GH_Number ());
						itemCount++;
					}
				} 
				// Single data case
				else 
				{
					foreach (GH_Curve item in var) 
					{
						// Otherwise values are cycled across all plots in order. With values {a,b}
						// and plots p0, p1 and p2, they get a, b and a.
						cList.Add (flatten [itemCount % flatten.Count]);
						itemCount++;
					}
				}

				branchCount++;

				plotOuts.Add (cList);
			}

			return plotOuts;
		}

		/*
		 *	Method for making integer trees conform to a certain structure.
		 */
		private List<List<GH_Integer>> CheckIntegerTreeStructure(List<List<GH_Curve>> _example, GH_Structure<GH_Integer> _tree1)
		{
			List<List<GH_Integer>> plotOuts = new List<List<GH_Integer>> ();

			List<GH_Integer> flatten = _tree1.FlattenData ();

			int itemCount = 0;
			int branchCount = 0;
			foreach (List<GH_Curve> var in _example) 
			{
				List<GH_Integer> cList = new List<GH_Integer> ();

				/* There are three cases. The path is either: equal count to preset data (equal), 0 (no input || outofrange), || 0 < length(preset) < length(structure) (single type)
				 */
				// Equals case
				if (flatten.Count == _example.Count) 
				{
					foreach (GH_Curve item in var) 
					{
						cList.Add (flatten [branchCount]);
						itemCount++;
					}
				} 
				// Empty case
				else if (flatten.Count == 0) 
				{
					foreach (GH_Curve item in var) 
					{
						cList.Add (new GH_Integer ());
						itemCount++;
					}
				} 
				// Single data case
				else 
				{
					foreach (GH_Curve item in var) 
					{
						cList.Add (flatten [itemCount % flatten.Count]);
						itemCount++;
					}
				}

				branchCount++;

				plotOuts.Add (cList);
			}

			return plotOuts;
		}


		/*
		 * Checks if a point is within a polyline.
		 */
		public static bool IsInside(Point3d _pt, Polyline _crv)
		{
			bool result = false;

			//translated code from the web
			for (int i = 0; i < _crv.SegmentCount; i++)
			{
				Line seg = _crv.SegmentAt(i);
				Point3d from = seg.From;
				Point3d to = seg.To;
				// Even-odd ray cast: each edge whose Y range straddles the point's Y and whose
				// crossing lies left of the point flips the result. The half-open >= / <
				// comparison keeps a vertex exactly at the point's Y from counting twice.
				if ((from[1] < _pt[1] && to[1] >= _pt[1]) || (to[1] < _pt[1] && from[1] >= _pt[1]))
				{
					if (from[0] <= _pt[0] || to[0] <= _pt[0])
					{
						result ^= (to[0] + (_pt[1] - to[1]) * (from[0] - to[0]) / (from[1] - to[1]) < _pt[0]);
					}
				}
			}

			// If false, then check if the point is on or close to at least one segment:
			if (!result)
			{
				// A point on the boundary can come out as outside from the ray cast. Any point
				// within 1e-10 of some segment is therefore also reported as inside.
				double closestDist = 10000000000;

				for (int i = 0; i < _crv.SegmentCount; i++)
				{
					Line seg = _crv.SegmentAt(i);
					Point3d cp = seg.ClosestPoint(_pt, true);

					closestDist = Math.Min(closestDist, cp.DistanceTo(_pt));
				}

				if (closestDist < 0.0000000001)
				{
					return true;
				}
			}

			if (result)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Provides an Icon for the component.
		/// </summary>
		protected override System.Drawing.Bitmap Icon
		{
			get
			{
				return SharedResources.Properties.Resources.buildings;
			}
		}

		/// <summary>
		/// Gets the unique ID for this component. Do not change this ID after release.
		/// </summary>
		public override Guid ComponentGuid
		{
			// This ID identifies the component in saved documents, so changing it breaks existing
			// definitions.
			get { return new Guid("76a35721-adba-4ebc-a831-d9ad72b52f74"); }
		}
	}
}
