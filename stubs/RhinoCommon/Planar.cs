// Stand-in for the Rhino host's planar curve operations (RhinoCommon): poly curves, area properties, line and
// self intersections, offsets and booleans of closed planar curves. Exact for polylines; the booleans are handed on
// to Clipper2. Not the host's code; written from the project's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;
using Rhino.Geometry.Intersect;

namespace Rhino.Geometry
{
  public enum CurveOrientation { Undefined = 0, Clockwise = -1, CounterClockwise = 1 }
  public enum CurveOffsetCornerStyle { None = 0, Sharp = 1, Round = 2, Smooth = 3, Chamfer = 4 }
  public enum Continuity { None = 0, C0_continuous = 1, C1_continuous = 2, C0_locus_continuous = 11, C1_locus_continuous = 12 }

  /// <summary>Curves joined end to start; each appended piece stays a segment of its own.</summary>
  [Serializable]
  public class PolyCurve : Curve
  {
    readonly Polyline points = new Polyline();
    /// <summary>The index of the first point of each segment after the first.</summary>
    readonly List<int> joints = new List<int>();
    public PolyCurve() { Domain = new Interval(0, 1); }
    internal override Polyline Points => points;
    public int SegmentCount => points.Count < 2 ? 0 : Explode().Length;

    /// <summary>Appends a piece; its start is matched to the end of the poly curve.</summary>
    public bool Append(Curve curve)
    {
      if (curve == null || IsClosed) return false;
      var pts = curve.Points;
      if (points.Count == 0) points.AddRange(pts);
      else
      {
        joints.Add(points.Count - 1);
        points.AddRange(pts.Skip(1));
      }
      Domain = new Interval(0, Math.Max(1, points.Count - 1));
      return true;
    }
    public bool Append(Line line) => Append(new LineCurve(line));
    public bool RemoveNesting() => false;
    /// <summary>The segments as appended (a segment per line once points have been added or removed).</summary>
    public Curve[] Explode()
    {
      var cuts = new[] { 0 }.Concat(joints).Concat(new[] { points.Count - 1 }).Distinct().ToList();
      if (cuts.Any(c => c >= points.Count) || cuts.Zip(cuts.Skip(1), (a, b) => b <= a).Any(x => x)) return DuplicateSegments();
      return cuts.Zip(cuts.Skip(1), (a, b) => points.Count > 1 && b - a == 1
        ? (Curve)new LineCurve(points[a], points[b]) : new PolylineCurve(points.Skip(a).Take(b - a + 1))).ToArray();
    }
    public override bool Reverse()
    {
      points.Reverse();
      for (int i = 0; i < joints.Count; i++) joints[i] = points.Count - 1 - joints[i];
      joints.Reverse();
      return true;
    }
    public override GeometryBase Duplicate()
    {
      var copy = new PolyCurve { Domain = Domain };
      copy.points.AddRange(points);
      copy.joints.AddRange(joints);
      return copy;
    }
  }

  /// <summary>An arc as the stand-in holds it: the polyline through points on it.</summary>
  [Serializable]
  public class ArcCurve : PolylineCurve
  {
    public ArcCurve(IEnumerable<Point3d> points) : base(points) { }
  }

  public partial class NurbsCurve
  {
    /// <summary>The next parameter after t0 (up to t1) where the curve has a kink.</summary>
    public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
    {
      var pts = Points;
      for (int i = 1; i < pts.Count - 1; i++)
      {
        double ti = Domain.ParameterAt(i / (double)(pts.Count - 1));
        if (ti <= t0 || ti > t1) continue;
        if (Vector3d.VectorAngle(pts[i] - pts[i - 1], pts[i + 1] - pts[i]) > 1e-9) { t = ti; return true; }
      }
      t = RhinoMath.UnsetValue;
      return false;
    }
  }

  public class AreaMassProperties
  {
    public double Area { get; private set; }
    public Point3d Centroid { get; private set; }

    /// <summary>The area and centroid of a closed planar curve (null for an open one).</summary>
    public static AreaMassProperties Compute(Curve closedPlanarCurve)
    {
      if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed) return null;
      var p = closedPlanarCurve.Points;
      double a = SignedArea(p), cx = 0, cy = 0;
      if (a == 0) return new AreaMassProperties { Centroid = p.CenterPoint() };
      for (int i = 0; i + 1 < p.Count; i++)
      {
        double cross = p[i].X * p[i + 1].Y - p[i + 1].X * p[i].Y;
        cx += (p[i].X + p[i + 1].X) * cross;
        cy += (p[i].Y + p[i + 1].Y) * cross;
      }
      return new AreaMassProperties { Area = Math.Abs(a), Centroid = new Point3d(cx / (6 * a), cy / (6 * a), p[0].Z) };
    }

    /// <summary>Positive when the closed polygon runs counter-clockwise in XY.</summary>
    internal static double SignedArea(Polyline p)
    {
      double a = 0;
      for (int i = 0; i + 1 < p.Count; i++) a += p[i].X * p[i + 1].Y - p[i + 1].X * p[i].Y;
      return a / 2;
    }
  }

  public abstract partial class Curve
  {
    /// <summary>Offsets a polyline in a plane: each segment moves to the right of its direction (seen from the plane's
    /// normal) by the distance, and neighbours meet at their intersection (sharp corners).</summary>
    public Curve[] Offset(Plane plane, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle)
    {
      var segments = Points.GetSegments().Where(l => l.Length > 0).Select(l =>
      {
        var side = Vector3d.CrossProduct(l.UnitTangent, plane.ZAxis) * distance;
        return new Line(l.From + side, l.To + side);
      }).ToList();
      if (segments.Count == 0) return new Curve[0];
      bool closed = IsClosed;
      var result = new Polyline();
      for (int i = 0; i < segments.Count; i++)
      {
        if (i == 0 && !closed) { result.Add(segments[0].From); continue; }
        var previous = segments[(i - 1 + segments.Count) % segments.Count];
        result.Add(Intersection.LineLine(previous, segments[i], out double a, out double b) ? segments[i].PointAt(b) : segments[i].From);
      }
      result.Add(closed ? result[0] : segments[segments.Count - 1].To);
      return new Curve[] { new PolylineCurve(result) };
    }

    static PathsD ToPaths(Curve curve) =>
      new PathsD { new PathD(curve.Points.Take(curve.Points.Count - 1).Select(p => new PointD(p.X, p.Y))) };

    static Curve[] FromPaths(PathsD paths, double z) =>
      paths.Where(path => path.Count > 2)
           .Select(path => (Curve)new PolylineCurve(path.Concat(new[] { path[0] }).Select(p => new Point3d(p.x, p.y, z)))).ToArray();

    /// <summary>The regions inside both closed curves (none when either is open).</summary>
    public static Curve[] CreateBooleanIntersection(Curve curveA, Curve curveB)
    {
      if (curveA == null || curveB == null || !curveA.IsClosed || !curveB.IsClosed) return new Curve[0];
      return FromPaths(Clipper.Intersect(ToPaths(curveA), ToPaths(curveB), FillRule.NonZero, 8), curveA.PointAtStart.Z);
    }

    /// <summary>The regions inside the first closed curve and outside the second.</summary>
    public static Curve[] CreateBooleanDifference(Curve curveA, Curve subtractor)
    {
      if (curveA == null || subtractor == null || !curveA.IsClosed || !subtractor.IsClosed) return new Curve[0];
      return FromPaths(Clipper.Difference(ToPaths(curveA), ToPaths(subtractor), FillRule.NonZero, 8), curveA.PointAtStart.Z);
    }
  }

  public class BrepFace
  {
    internal BrepFace(Brep brep) { Brep = brep; }
    internal Brep Brep { get; }
    /// <summary>The face swept along a path: a stand-in solid known by its description.</summary>
    public Brep CreateExtrusion(Curve pathCurve, bool cap) =>
      new Brep($"extrusion of {string.Join(" | ", Brep.Boundaries)} along {pathCurve}" + (cap ? ", capped" : ""));
  }

  public class BrepFaceList : List<BrepFace> { }

  public partial class Brep
  {
    public BrepFaceList Faces
    {
      get { var faces = new BrepFaceList(); if (Solid == null) faces.Add(new BrepFace(this)); return faces; }
    }
    public static Brep[] CreatePlanarBreps(Curve inputLoop) => CreatePlanarBreps(new[] { inputLoop });
    public Brep CapPlanarHoles(double tolerance) => Solid == null ? null : new Brep(Solid + ", capped");
    public static Brep[] CreateBooleanDifference(Brep firstBrep, Brep secondBrep, double tolerance) =>
      new[] { new Brep($"{firstBrep.Solid ?? firstBrep.ToString()} less {secondBrep.Solid ?? secondBrep.ToString()}") };
  }
}

namespace Rhino.Geometry.Intersect
{
  public class IntersectionEvent
  {
    public Point3d PointA { get; internal set; }
    public Point3d PointB { get; internal set; }
    public double ParameterA { get; internal set; }
    public double ParameterB { get; internal set; }
  }

  public class CurveIntersections : List<IntersectionEvent> { }

  public static class Intersection
  {
    /// <summary>The parameters of the closest points of two unbounded lines; false when they are parallel.</summary>
    public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
    {
      Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
      double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w, d = uu * vv - uv * uv;
      if (uu == 0 || vv == 0 || Math.Abs(d) <= 1e-12 * uu * vv) { a = b = 0; return false; }
      a = (uv * vw - vv * uw) / d;
      b = (uu * vw - uv * uw) / d;
      return true;
    }

    /// <summary>Where a polyline meets itself: segments that are not neighbours coming within the tolerance.</summary>
    public static CurveIntersections CurveSelf(Curve curve, double tolerance)
    {
      var events = new CurveIntersections();
      var segments = curve.Points.GetSegments();
      int n = segments.Length;
      bool closed = curve.IsClosed;
      for (int i = 0; i < n; i++)
        for (int j = i + 2; j < n; j++)
        {
          if (closed && i == 0 && j == n - 1) continue;
          if (segments[i].ClosestPoints(segments[j], out var pa, out var pb) > tolerance) continue;
          events.Add(new IntersectionEvent { PointA = pa, PointB = pb,
            ParameterA = i + segments[i].ClosestParameter(pa), ParameterB = j + segments[j].ClosestParameter(pb) });
        }
      return events;
    }
  }
}
