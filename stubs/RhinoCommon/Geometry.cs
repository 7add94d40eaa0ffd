// Stand-in for the Rhino host's RhinoCommon geometry (Rhino.Geometry): the plain value types and curves that the
// plug-ins and the host's part (GhRun) call. Not the host's code; written from the project's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rhino.Geometry
{
  [Serializable]
  public struct Point3d : IEquatable<Point3d>
  {
    public double X, Y, Z;
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public bool IsValid => X != RhinoMath.UnsetValue && !double.IsNaN(X) && !double.IsNaN(Y) && !double.IsNaN(Z);
    public double this[int index]
    {
      get => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException();
      set { if (index == 0) X = value; else if (index == 1) Y = value; else if (index == 2) Z = value; else throw new IndexOutOfRangeException(); }
    }
    public void Transform(Transform xform) => this = xform * this;
    public double DistanceTo(Point3d other) => (this - other).Length;
    public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
    public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);
    public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3d operator *(Point3d a, double f) => new Point3d(a.X * f, a.Y * f, a.Z * f);
    public static Point3d operator -(Point3d a) => new Point3d(-a.X, -a.Y, -a.Z);
    public static Point3d operator /(Point3d a, double f) => new Point3d(a.X / f, a.Y / f, a.Z / f);
    public static bool operator ==(Point3d a, Point3d b) => a.Equals(b);
    public static bool operator !=(Point3d a, Point3d b) => !a.Equals(b);
    public bool Equals(Point3d o) => X == o.X && Y == o.Y && Z == o.Z;
    public override bool Equals(object obj) => obj is Point3d p && Equals(p);
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  public struct Vector3d : IEquatable<Vector3d>
  {
    public double X, Y, Z;
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Point3d p) : this(p.X, p.Y, p.Z) { }
    public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
    /// <summary>The angle between two vectors in radians (0 to pi).</summary>
    public static double VectorAngle(Vector3d a, Vector3d b)
    {
      double l = a.Length * b.Length;
      if (l <= 0) return RhinoMath.UnsetValue;
      return Math.Acos(Math.Max(-1, Math.Min(1, (a * b) / l)));
    }
    /// <summary>The angle from a to b measured counter-clockwise about the plane's normal, 0 to 2 pi.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
    {
      double x1 = a * plane.XAxis, y1 = a * plane.YAxis, x2 = b * plane.XAxis, y2 = b * plane.YAxis;
      if ((x1 == 0 && y1 == 0) || (x2 == 0 && y2 == 0)) return RhinoMath.UnsetValue;
      double angle = Math.Atan2(y2, x2) - Math.Atan2(y1, x1);
      return angle < 0 ? angle + 2 * Math.PI : angle;
    }
    public static Vector3d Multiply(Vector3d v, double f) => v * f;
    public static double Multiply(Vector3d a, Vector3d b) => a * b;
    /// <summary>Applies the linear part of a transformation (vectors are not moved).</summary>
    public void Transform(Transform xform) => this = xform * this;
    /// <summary>1 when parallel, -1 when anti-parallel, 0 otherwise, within an angle tolerance in radians.</summary>
    public int IsParallelTo(Vector3d other, double angleTolerance)
    {
      double angle = VectorAngle(this, other);
      if (angle == RhinoMath.UnsetValue) return 0;
      return angle <= angleTolerance ? 1 : angle >= Math.PI - angleTolerance ? -1 : 0;
    }
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    public double this[int index] => index == 0 ? X : index == 1 ? Y : index == 2 ? Z : throw new IndexOutOfRangeException();
    public bool Unitize()
    {
      double l = Length;
      if (l <= 0) return false;
      X /= l; Y /= l; Z /= l;
      return true;
    }
    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
    public static Vector3d operator *(Vector3d a, double f) => new Vector3d(a.X * f, a.Y * f, a.Z * f);
    public static Vector3d operator *(double f, Vector3d a) => a * f;
    public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static Vector3d operator /(Vector3d a, double f) => new Vector3d(a.X / f, a.Y / f, a.Z / f);
    public static Vector3d CrossProduct(Vector3d a, Vector3d b) =>
      new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    public static bool operator ==(Vector3d a, Vector3d b) => a.Equals(b);
    public static bool operator !=(Vector3d a, Vector3d b) => !a.Equals(b);
    public bool Equals(Vector3d o) => X == o.X && Y == o.Y && Z == o.Z;
    public override bool Equals(object obj) => obj is Vector3d v && Equals(v);
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  [Serializable]
  public struct Interval
  {
    public double T0, T1;
    public Interval(double t0, double t1) { T0 = t0; T1 = t1; }
    /// <summary>T0 at index 0, T1 at index 1.</summary>
    public double this[int index] => index == 0 ? T0 : index == 1 ? T1 : throw new IndexOutOfRangeException();
    public double Min => Math.Min(T0, T1);
    public double Max => Math.Max(T0, T1);
    public double Length => T1 - T0;
    public double Mid => (T0 + T1) / 2.0;
    public bool IsValid => !double.IsNaN(T0) && !double.IsNaN(T1);
    public double ParameterAt(double normalized) => T0 + normalized * (T1 - T0);
    public double NormalizedParameterAt(double t) => T1 == T0 ? 0 : (t - T0) / (T1 - T0);
    public bool IncludesParameter(double t) => t >= Min && t <= Max;
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0} To {1}", T0, T1);
  }

  [Serializable]
  public struct Line
  {
    public Point3d From, To;
    public Line(Point3d from, Point3d to) { From = from; To = to; }
    public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
    public Line(double x0, double y0, double z0, double x1, double y1, double z1)
      : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }
    public double FromX => From.X;
    public double FromY => From.Y;
    public double ToX => To.X;
    public double ToY => To.Y;
    public double Length => From.DistanceTo(To);
    public Vector3d Direction => To - From;
    public Vector3d UnitTangent { get { var d = Direction; d.Unitize(); return d; } }
    public bool IsValid => From.IsValid && To.IsValid && From != To;
    /// <summary>The parameter of the closest point on the unbounded line.</summary>
    public double ClosestParameter(Point3d p)
    {
      var d = Direction;
      double l2 = d * d;
      return l2 > 0 ? ((p - From) * d) / l2 : 0;
    }
    public Point3d ClosestPoint(Point3d p, bool limitToFiniteSegment)
    {
      double t = ClosestParameter(p);
      return PointAt(limitToFiniteSegment ? Math.Max(0, Math.Min(1, t)) : t);
    }
    public double DistanceTo(Point3d p, bool limitToFiniteSegment) => p.DistanceTo(ClosestPoint(p, limitToFiniteSegment));
    public double MinimumDistanceTo(Point3d p) => DistanceTo(p, true);
    public double MinimumDistanceTo(Line other) => ClosestPoints(other, out _, out _);
    /// <summary>The closest pair of points of two segments; returns their distance.</summary>
    internal double ClosestPoints(Line other, out Point3d onThis, out Point3d onOther)
    {
      if (Rhino.Geometry.Intersect.Intersection.LineLine(this, other, out double a, out double b) && a >= 0 && a <= 1 && b >= 0 && b <= 1)
      {
        onThis = PointAt(a); onOther = other.PointAt(b);
        return onThis.DistanceTo(onOther);
      }
      var pairs = new[] { Tuple.Create(From, other.ClosestPoint(From, true)), Tuple.Create(To, other.ClosestPoint(To, true)),
                          Tuple.Create(ClosestPoint(other.From, true), other.From), Tuple.Create(ClosestPoint(other.To, true), other.To) };
      var best = pairs.OrderBy(p => p.Item1.DistanceTo(p.Item2)).First();
      onThis = best.Item1; onOther = best.Item2;
      return onThis.DistanceTo(onOther);
    }
    public bool Transform(Transform xform) { From = xform * From; To = xform * To; return true; }
    /// <summary>Makes the line run from side to side of a box (its flat directions ignored).</summary>
    public bool ExtendThroughBox(BoundingBox box)
    {
      var d = Direction;
      double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
      for (int i = 0; i < 3; i++)
      {
        if (Math.Abs(d[i]) < 1e-12) continue;
        double a = (box.Min[i] - From[i]) / d[i], b = (box.Max[i] - From[i]) / d[i];
        if (box.Max[i] - box.Min[i] < 1e-12) continue;
        t0 = Math.Max(t0, Math.Min(a, b));
        t1 = Math.Min(t1, Math.Max(a, b));
      }
      if (double.IsInfinity(t0) || double.IsInfinity(t1) || t1 < t0) return false;
      var from = PointAt(t0);
      To = PointAt(t1);
      From = from;
      return true;
    }
    public Point3d PointAt(double t) => From + (To - From) * t;
    internal double ClosestPointDistance(Point3d p)
    {
      var d = To - From;
      double l2 = d * d, t = l2 > 0 ? Math.Max(0, Math.Min(1, ((p - From) * d) / l2)) : 0;
      return p.DistanceTo(PointAt(t));
    }
    public LineCurve ToNurbsCurve() => new LineCurve(this);
    public override string ToString() => "{" + From + "} > {" + To + "}";
  }

  public enum PointContainment { Unset, Inside, Outside, Coincident }

  public static class RhinoMath
  {
    public const double UnsetValue = -1.23432101234321E+308;
    public const double ZeroTolerance = 1.0e-12;
    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
    public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
  }

  [Serializable]
  public class Polyline : List<Point3d>
  {
    public Polyline() { }
    public Polyline(IEnumerable<Point3d> points) : base(points) { }
    public bool IsClosed => Count > 2 && this[0].DistanceTo(this[Count - 1]) <= RhinoMath.ZeroTolerance;
    public Point3d First => this[0];
    public Point3d Last => this[Count - 1];
    public bool IsValid => Count > 1;
    public int SegmentCount => Math.Max(0, Count - 1);
    public double Length
    {
      get { double l = 0; for (int i = 1; i < Count; i++) l += this[i - 1].DistanceTo(this[i]); return l; }
    }
    public Line[] GetSegments() => Enumerable.Range(1, SegmentCount).Select(i => new Line(this[i - 1], this[i])).ToArray();
    public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
    public NurbsCurve ToNurbsCurve() => new NurbsCurve(this);
    public Polyline Duplicate() => new Polyline(this);
    public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);
    /// <summary>The point at a parameter: segment i runs from i to i + 1.</summary>
    public Point3d PointAt(double t)
    {
      if (Count == 1) return this[0];
      int i = Math.Max(0, Math.Min(Count - 2, (int)Math.Floor(t)));
      return SegmentAt(i).PointAt(t - i);
    }
    public Point3d ClosestPoint(Point3d p)
    {
      if (Count == 1) return this[0];
      return GetSegments().Select(s => s.ClosestPoint(p, true)).OrderBy(c => c.DistanceTo(p)).First();
    }
    /// <summary>The length-weighted average of the segments' midpoints (the vertex when there is one).</summary>
    public Point3d CenterPoint()
    {
      double total = Length;
      if (total <= 0) return Count == 0 ? Point3d.Unset : this[0];
      return GetSegments().Aggregate(Point3d.Origin, (c, s) => c + s.PointAt(0.5) * (s.Length / total));
    }
    public bool Transform(Transform xform)
    {
      for (int i = 0; i < Count; i++) this[i] = xform * this[i];
      return true;
    }
  }

  /// <summary>Base of all geometry: only what the project calls.</summary>
  [Serializable]
  public abstract class GeometryBase
  {
    public virtual bool IsValid => true;
    public abstract GeometryBase Duplicate();
  }

  /// <summary>A curve; the stand-in's curves are polylines (a line is a two-point polyline).</summary>
  [Serializable]
  public abstract partial class Curve : GeometryBase
  {
    /// <summary>The curve's points; parameter t runs over the domain, segment i covers [i, i+1] scaled to it.</summary>
    internal abstract Polyline Points { get; }
    public Interval Domain { get; set; }
    public Point3d PointAtStart => Points[0];
    public Point3d PointAtEnd => Points[Points.Count - 1];
    public bool IsClosed => Points.IsClosed;
    public Point3d PointAt(double t)
    {
      var pts = Points;
      if (pts.Count == 1) return pts[0];
      double s = Domain.NormalizedParameterAt(t) * (pts.Count - 1);
      int i = Math.Max(0, Math.Min(pts.Count - 2, (int)Math.Floor(s)));
      return new Line(pts[i], pts[i + 1]).PointAt(s - i);
    }
    public double GetLength() => Points.Length;
    public bool TryGetPolyline(out Polyline polyline) { polyline = Points.Duplicate(); return true; }
    /// <summary>Where a point lies against this closed curve, in the XY plane.</summary>
    public PointContainment Contains(Point3d testPoint)
    {
      var p = Points;
      if (!IsClosed) return PointContainment.Unset;
      bool inside = false;
      for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
      {
        if (new Line(p[j], p[i]).ClosestPointDistance(testPoint) <= 1e-9) return PointContainment.Coincident;
        if ((p[i].Y > testPoint.Y) != (p[j].Y > testPoint.Y) &&
            testPoint.X < (p[j].X - p[i].X) * (testPoint.Y - p[i].Y) / (p[j].Y - p[i].Y) + p[i].X)
          inside = !inside;
      }
      return inside ? PointContainment.Inside : PointContainment.Outside;
    }
    public Curve DuplicateCurve() => (Curve)Duplicate();
    public Curve DuplicateShallow() => DuplicateCurve();
    /// <summary>Valid with two points at least, not all at one place.</summary>
    public override bool IsValid => Points.Count > 1 && Points.Length > 0;
    public bool IsPolyline() => true;
    public int SpanCount => Math.Max(0, Points.Count - 1);
    public NurbsCurve ToNurbsCurve() => new NurbsCurve(Points) { Domain = Domain };
    public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Points);
    /// <summary>The box of the points in world coordinates (the stand-in's planes are world-aligned).</summary>
    public BoundingBox GetBoundingBox(Plane plane) => new BoundingBox(Points);
    public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);
    public virtual bool Reverse() { Points.Reverse(); return true; }
    /// <summary>Drops points closer than the tolerance to the last point kept; the end point stays.</summary>
    public bool RemoveShortSegments(double tolerance)
    {
      var pts = Points;
      if (pts.Count < 2) return false;
      var kept = new Polyline { pts[0] };
      for (int i = 1; i < pts.Count; i++)
        if (pts[i].DistanceTo(kept.Last) >= tolerance) kept.Add(pts[i]);
      if (kept.Count == 1) kept.Add(pts[pts.Count - 1]); else kept[kept.Count - 1] = pts[pts.Count - 1];
      bool changed = kept.Count != pts.Count;
      pts.Clear();
      pts.AddRange(kept);
      return changed;
    }
    /// <summary>False for an empty curve, as in the host.</summary>
    public bool IsLinear()
    {
      var pts = Points;
      if (pts.Count == 0) return false;
      var far = pts.OrderByDescending(p => p.DistanceTo(pts[0])).First();
      var line = new Line(pts[0], far);
      return line.Length == 0 || pts.All(p => line.DistanceTo(p, false) <= 1e-9);
    }
    public bool IsClosable(double tolerance) => !IsClosed && Points.Count > 2 && PointAtStart.DistanceTo(PointAtEnd) <= tolerance;
    /// <summary>Moves the end onto the start when they are within the tolerance.</summary>
    public bool MakeClosed(double tolerance)
    {
      if (IsClosed) return true;
      if (!IsClosable(tolerance)) return false;
      Points[Points.Count - 1] = Points[0];
      return true;
    }
    /// <summary>Clockwise or counter-clockwise seen from the plane's normal (only for closed curves).</summary>
    public CurveOrientation ClosedCurveOrientation(Plane plane) => ClosedCurveOrientation(plane.ZAxis);
    public CurveOrientation ClosedCurveOrientation(Vector3d upDirection)
    {
      if (!IsClosed) return CurveOrientation.Undefined;
      double area = AreaMassProperties.SignedArea(Points) * Math.Sign(upDirection.Z);
      return area > 0 ? CurveOrientation.CounterClockwise : area < 0 ? CurveOrientation.Clockwise : CurveOrientation.Undefined;
    }
    public Curve[] DuplicateSegments() => Points.GetSegments().Select(l => (Curve)new LineCurve(l)).ToArray();
    /// <summary>The closest pair of points between this curve and another.</summary>
    public bool ClosestPoints(Curve other, out Point3d pointOnThisCurve, out Point3d pointOnOtherCurve)
    {
      double best = double.MaxValue;
      pointOnThisCurve = pointOnOtherCurve = Point3d.Unset;
      var mine = Points.Count == 1 ? new[] { new Line(Points[0], Points[0]) } : Points.GetSegments();
      var theirs = other.Points.Count == 1 ? new[] { new Line(other.Points[0], other.Points[0]) } : other.Points.GetSegments();
      foreach (var a in mine)
        foreach (var b in theirs)
        {
          double distance = a.ClosestPoints(b, out var pa, out var pb);
          if (distance < best) { best = distance; pointOnThisCurve = pa; pointOnOtherCurve = pb; }
        }
      return best < double.MaxValue;
    }

    /// <summary>The stand-in's interpolated curve is the polyline through the points, whatever the degree.</summary>
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => new PolylineCurve(points);

    /// <summary>The parameter of the point on the curve closest to a test point.</summary>
    public bool ClosestPoint(Point3d testPoint, out double t)
    {
      var pts = Points;
      double best = double.MaxValue, s = 0;
      for (int i = 0; i + 1 < pts.Count; i++)
      {
        var d = pts[i + 1] - pts[i];
        double len2 = d * d, f = len2 > 0 ? Math.Max(0, Math.Min(1, ((testPoint - pts[i]) * d) / len2)) : 0;
        double dist = testPoint.DistanceTo(pts[i] + d * f);
        if (dist < best) { best = dist; s = i + f; }
      }
      t = Domain.ParameterAt(pts.Count > 1 ? s / (pts.Count - 1) : 0);
      return pts.Count > 0;
    }

    /// <summary>The part of the curve between two parameters (null when empty).</summary>
    public Curve Trim(double t0, double t1)
    {
      var pts = Points;
      if (pts.Count < 2 || t1 <= t0) return null;
      double s0 = Domain.NormalizedParameterAt(t0) * (pts.Count - 1), s1 = Domain.NormalizedParameterAt(t1) * (pts.Count - 1);
      var part = new Polyline { PointAt(t0) };
      for (int i = (int)Math.Floor(s0) + 1; i < s1; i++) part.Add(pts[i]);
      part.Add(PointAt(t1));
      return part[0].DistanceTo(part[part.Count - 1]) > 0 || part.Count > 2 ? new PolylineCurve(part) : null;
    }

    /// <summary>Joins curves whose ends meet (within a small tolerance) into as few curves as possible; a null curve
    /// throws, as in the host.</summary>
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves)
    {
      const double tolerance = 1e-6;
      var open = inputCurves.Select(c => c.Points.Duplicate()).ToList();
      var joined = new List<Polyline>();
      while (open.Count > 0)
      {
        var current = open[0];
        open.RemoveAt(0);
        bool grown = true;
        while (grown)
        {
          grown = false;
          for (int i = 0; i < open.Count && !grown; i++)
          {
            var o = open[i];
            if (current[current.Count - 1].DistanceTo(o[0]) < tolerance) { current.AddRange(o.Skip(1)); grown = true; }
            else if (current[current.Count - 1].DistanceTo(o[o.Count - 1]) < tolerance) { o.Reverse(); current.AddRange(o.Skip(1)); grown = true; }
            else if (current[0].DistanceTo(o[o.Count - 1]) < tolerance) { current.InsertRange(0, o.Take(o.Count - 1)); grown = true; }
            else if (current[0].DistanceTo(o[0]) < tolerance) { o.Reverse(); current.InsertRange(0, o.Take(o.Count - 1)); grown = true; }
            if (grown) open.RemoveAt(i);
          }
        }
        joined.Add(current);
      }
      return joined.Select(p => (Curve)new PolylineCurve(p)).ToArray();
    }
    public override string ToString() => string.Join(" > ", Points.Select(p => "{" + p + "}"));
  }

  [Serializable]
  public class PolylineCurve : Curve
  {
    readonly Polyline points;
    public PolylineCurve() : this(new Point3d[0]) { }
    public PolylineCurve(IEnumerable<Point3d> points)
    {
      this.points = new Polyline(points);
      Domain = new Interval(0, Math.Max(1, this.points.Count - 1));
    }
    internal override Polyline Points => points;
    public int PointCount => points.Count;
    public Point3d Point(int index) => points[index];
    public override GeometryBase Duplicate() => new PolylineCurve(points) { Domain = Domain };
  }

  /// <summary>The stand-in's NURBS curve: degree 1 through its points.</summary>
  [Serializable]
  public partial class NurbsCurve : PolylineCurve
  {
    public NurbsCurve(IEnumerable<Point3d> points) : base(points) { }
    /// <summary>The stand-in's curve of any degree runs through its control points.</summary>
    public static NurbsCurve Create(bool periodic, int degree, IEnumerable<Point3d> points) => new NurbsCurve(points);
    public override GeometryBase Duplicate() => new NurbsCurve(Points) { Domain = Domain };
  }

  [Serializable]
  public class LineCurve : Curve
  {
    readonly Polyline points;
    public Line Line => new Line(points[0], points[points.Count - 1]);
    public LineCurve(Line line) { points = new Polyline { line.From, line.To }; Domain = new Interval(0, line.Length); }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
    internal override Polyline Points => points;
    public override GeometryBase Duplicate() => new LineCurve(Line) { Domain = Domain };
  }
}

namespace Rhino.Geometry
{
  /// <summary>
  /// A surface through a grid of points (rows of points), evaluated bilinearly between them: a plain stand-in for the
  /// host's NURBS surfaces.
  /// </summary>
  public class Surface : GeometryBase
  {
    readonly Point3d[][] rows;
    readonly Interval[] domains = { new Interval(0, 1), new Interval(0, 1) };
    public Surface(IEnumerable<IEnumerable<Point3d>> rows)
    {
      this.rows = rows.Select(r => r.ToArray()).ToArray();
    }
    public int RowCount => rows.Length;
    public int ColumnCount => rows.Length == 0 ? 0 : rows[0].Length;
    public override bool IsValid => RowCount > 1 && ColumnCount > 1 && rows.All(r => r.Length == ColumnCount);
    /// <summary>Direction 0 runs along the rows (u), direction 1 along the columns (v).</summary>
    public int Degree(int direction) => 1;
    public int SpanCount(int direction) => (direction == 0 ? RowCount : ColumnCount) - 1;
    public Interval Domain(int direction) => domains[direction];
    public bool SetDomain(int direction, Interval domain) { domains[direction] = domain; return true; }
    public Point3d PointAt(double u, double v)
    {
      double su = Math.Max(0, Math.Min(1, domains[0].NormalizedParameterAt(u))) * (RowCount - 1);
      double sv = Math.Max(0, Math.Min(1, domains[1].NormalizedParameterAt(v))) * (ColumnCount - 1);
      int i = Math.Min(RowCount - 2, (int)Math.Floor(su)), j = Math.Min(ColumnCount - 2, (int)Math.Floor(sv));
      double fu = su - i, fv = sv - j;
      Point3d a = rows[i][j] * ((1 - fu) * (1 - fv)), b = rows[i + 1][j] * (fu * (1 - fv));
      Point3d c = rows[i][j + 1] * ((1 - fu) * fv), d = rows[i + 1][j + 1] * (fu * fv);
      return a + b + c + d;
    }
    /// <summary>Resamples the surface on a grid of the given point counts (the degrees stay 1); null, as the host's, for
    /// fewer points than degree + 1.</summary>
    public Surface Rebuild(int uDegree, int vDegree, int uPointCount, int vPointCount)
    {
      if (uPointCount <= uDegree || vPointCount <= vDegree) return null;
      int nu = Math.Max(2, uPointCount), nv = Math.Max(2, vPointCount);
      return new Surface(Enumerable.Range(0, nu).Select(i => Enumerable.Range(0, nv).Select(j =>
        PointAt(domains[0].ParameterAt(i / (nu - 1.0)), domains[1].ParameterAt(j / (nv - 1.0))))));
    }
    public override GeometryBase Duplicate()
    {
      var s = new Surface(rows);
      s.domains[0] = domains[0]; s.domains[1] = domains[1];
      return s;
    }
    public override string ToString() => $"Surface ({RowCount} x {ColumnCount} points)";
  }

  public enum PipeCapMode { None = 0, Flat = 1, Round = 2 }

  [Serializable]
  public struct Point3f
  {
    public float X, Y, Z;
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
  }

  /// <summary>A face of three (C = D) or four vertex indices.</summary>
  [Serializable]
  public struct MeshFace
  {
    public int A, B, C, D;
    public MeshFace(int a, int b, int c) : this(a, b, c, c) { }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public bool IsQuad => C != D;
    public bool IsTriangle => C == D;
  }

  [Serializable]
  public class MeshVertexList : List<Point3f>
  {
    public int Add(double x, double y, double z) { Add(new Point3f((float)x, (float)y, (float)z)); return Count - 1; }
  }

  [Serializable]
  public class MeshFaceList : List<MeshFace>
  {
    public int AddFace(int a, int b, int c) { Add(new MeshFace(a, b, c)); return Count - 1; }
    public int AddFace(int a, int b, int c, int d) { Add(new MeshFace(a, b, c, d)); return Count - 1; }
    /// <summary>Splits each quad into two triangles (A B C and A C D).</summary>
    public bool ConvertQuadsToTriangles()
    {
      var faces = this.SelectMany(f => f.IsQuad ? new[] { new MeshFace(f.A, f.B, f.C), new MeshFace(f.A, f.C, f.D) } : new[] { f }).ToList();
      Clear();
      AddRange(faces);
      return true;
    }
  }

  /// <summary>A polygon mesh: vertices and faces of three or four vertex indices.</summary>
  [Serializable]
  public class Mesh : GeometryBase
  {
    public MeshVertexList Vertices { get; } = new MeshVertexList();
    public MeshFaceList Faces { get; } = new MeshFaceList();
    public override bool IsValid => Vertices.Count > 2 && Faces.Count > 0;
    /// <summary>Adds another mesh's vertices and faces.</summary>
    public void Append(Mesh other)
    {
      int offset = Vertices.Count;
      Vertices.AddRange(other.Vertices);
      Faces.AddRange(other.Faces.Select(f => new MeshFace(f.A + offset, f.B + offset, f.C + offset, f.D + offset)));
    }
    public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices.Select(v => (Point3d)v));
    public bool Transform(Transform xform)
    {
      for (int i = 0; i < Vertices.Count; i++)
      {
        var p = xform * (Point3d)Vertices[i];
        Vertices[i] = new Point3f((float)p.X, (float)p.Y, (float)p.Z);
      }
      return true;
    }
    /// <summary>Scales about the origin.</summary>
    public bool Scale(double factor) => Transform(Geometry.Transform.Scale(Point3d.Origin, factor));
    public override GeometryBase Duplicate()
    {
      var m = new Mesh();
      m.Vertices.AddRange(Vertices);
      m.Faces.AddRange(Faces);
      return m;
    }
    public override string ToString() => $"Mesh ({Vertices.Count} vertices, {Faces.Count} faces)";
  }

  public struct BoundingBox
  {
    public Point3d Min, Max;
    public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }
    public BoundingBox(IEnumerable<Point3d> points)
    {
      var list = points.ToList();
      Min = list.Count == 0 ? Point3d.Unset : new Point3d(list.Min(p => p.X), list.Min(p => p.Y), list.Min(p => p.Z));
      Max = list.Count == 0 ? Point3d.Unset : new Point3d(list.Max(p => p.X), list.Max(p => p.Y), list.Max(p => p.Z));
    }
    public Point3d Center => (Min + Max) / 2;
    public Vector3d Diagonal => Max - Min;
    /// <summary>A corner: each flag picks the minimum (true) or the maximum of its coordinate.</summary>
    public Point3d Corner(bool minX, bool minY, bool minZ) => new Point3d(minX ? Min.X : Max.X, minY ? Min.Y : Max.Y, minZ ? Min.Z : Max.Z);
    public bool IsValid => Min.IsValid && Max.IsValid;
    public Point3d[] GetCorners()
    {
      var a = Min; var b = Max;
      return new[] { new Point3d(a.X, a.Y, a.Z), new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z),
                     new Point3d(a.X, a.Y, b.Z), new Point3d(b.X, a.Y, b.Z), new Point3d(b.X, b.Y, b.Z), new Point3d(a.X, b.Y, b.Z) };
    }
    /// <summary>The twelve edges of the box.</summary>
    public Line[] GetEdges()
    {
      var c = GetCorners();
      return new[] { new Line(c[0], c[1]), new Line(c[1], c[2]), new Line(c[2], c[3]), new Line(c[3], c[0]),
                     new Line(c[4], c[5]), new Line(c[5], c[6]), new Line(c[6], c[7]), new Line(c[7], c[4]),
                     new Line(c[0], c[4]), new Line(c[1], c[5]), new Line(c[2], c[6]), new Line(c[3], c[7]) };
    }
  }

  /// <summary>A 4x4 affine transformation (row-major), applied to points as column vectors.</summary>
  public struct Transform
  {
    public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;
    public static Transform Identity => new Transform { M00 = 1, M11 = 1, M22 = 1, M33 = 1 };
    public static Transform Translation(Vector3d motion)
    {
      var t = Identity;
      t.M03 = motion.X; t.M13 = motion.Y; t.M23 = motion.Z;
      return t;
    }
    public static Transform Scale(Point3d anchor, double factor)
    {
      var t = Identity;
      t.M00 = t.M11 = t.M22 = factor;
      t.M03 = anchor.X * (1 - factor); t.M13 = anchor.Y * (1 - factor); t.M23 = anchor.Z * (1 - factor);
      return t;
    }
    /// <summary>A rotation about the Z axis through a center.</summary>
    public static Transform Rotation(double angleRadians, Point3d rotationCenter)
    {
      double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
      var t = Identity;
      t.M00 = c; t.M01 = -s; t.M10 = s; t.M11 = c;
      t.M03 = rotationCenter.X - c * rotationCenter.X + s * rotationCenter.Y;
      t.M13 = rotationCenter.Y - s * rotationCenter.X - c * rotationCenter.Y;
      return t;
    }
    public static Vector3d operator *(Transform t, Vector3d v) =>
      new Vector3d(t.M00 * v.X + t.M01 * v.Y + t.M02 * v.Z, t.M10 * v.X + t.M11 * v.Y + t.M12 * v.Z, t.M20 * v.X + t.M21 * v.Y + t.M22 * v.Z);
    public static Point3d operator *(Transform t, Point3d p) =>
      new Point3d(t.M00 * p.X + t.M01 * p.Y + t.M02 * p.Z + t.M03, t.M10 * p.X + t.M11 * p.Y + t.M12 * p.Z + t.M13,
                  t.M20 * p.X + t.M21 * p.Y + t.M22 * p.Z + t.M23);
  }

  public struct Plane
  {
    public Point3d Origin;
    public Vector3d XAxis, YAxis, ZAxis;
    public Plane(Point3d origin, Vector3d normal)
    {
      Origin = origin;
      ZAxis = normal;
      ZAxis.Unitize();
      XAxis = Vector3d.CrossProduct(Math.Abs(ZAxis.Z) < 0.9 ? Vector3d.ZAxis : Vector3d.XAxis, ZAxis);
      XAxis.Unitize();
      YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
    }
    /// <summary>A plane through an origin with an X direction and a direction in the plane toward Y.</summary>
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
    {
      Origin = origin;
      XAxis = xDirection;
      XAxis.Unitize();
      ZAxis = Vector3d.CrossProduct(xDirection, yDirection);
      ZAxis.Unitize();
      YAxis = Vector3d.CrossProduct(ZAxis, XAxis);
    }
    public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }
    public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis);
    public Vector3d Normal => ZAxis;
    public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;
    public override string ToString() => $"Plane {{{Origin}}} normal <{ZAxis}>";
  }

  public struct Circle
  {
    public Plane Plane;
    public double Radius;
    public Circle(Plane plane, double radius) { Plane = plane; Radius = radius; }
    public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }
    public Point3d Center => Plane.Origin;
  }

  public struct Cone
  {
    public Plane Plane;
    public double Height, Radius;
    public Cone(Plane plane, double height, double radius) { Plane = plane; Height = height; Radius = radius; }
  }

  public struct Cylinder
  {
    public Circle BaseCircle;
    public double Height;
    public Cylinder(Circle baseCircle, double height) { BaseCircle = baseCircle; Height = height; }
  }

  public struct Box
  {
    public Plane Plane;
    public Interval X, Y, Z;
    public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { Plane = basePlane; X = xSize; Y = ySize; Z = zSize; }
    public Brep ToBrep() => new Brep($"box at {{{Plane.Origin}}} {X} x {Y} x {Z}");
  }

  /// <summary>A boundary representation: in the stand-in a single face (a surface or a planar region bounded by closed
  /// curves), or a plain solid known by its description (pipe, cone, cylinder, box, shell).</summary>
  public partial class Brep : GeometryBase
  {
    public Brep() { }
    internal Brep(string solid) { Solid = solid; }
    /// <summary>The description of a plain stand-in solid.</summary>
    public string Solid { get; private set; }
    public Surface Surface { get; private set; }
    public static Brep CreateFromCone(Cone cone, bool capBottom) =>
      new Brep($"cone at {{{cone.Plane.Origin}}} axis <{cone.Plane.ZAxis}> height {cone.Height} radius {cone.Radius}");
    public static Brep CreateFromCylinder(Cylinder cylinder, bool capBottom, bool capTop) =>
      new Brep($"cylinder at {{{cylinder.BaseCircle.Center}}} radius {cylinder.BaseCircle.Radius} height {cylinder.Height}");
    public static Brep[] CreatePipe(Curve rail, double radius, bool localBlending, PipeCapMode cap, bool fitRail, double absoluteTolerance, double angleToleranceRadians) =>
      new[] { new Brep($"pipe along {rail} radius {radius}") };
    /// <summary>A shell of the given thickness with the listed faces removed.</summary>
    public static Brep[] CreateShell(Brep brep, IEnumerable<int> facesToRemove, double distance, double tolerance) =>
      new[] { new Brep($"shell of {brep.Solid} without faces {string.Join(",", facesToRemove)} thickness {distance}") };
    public List<Curve> Boundaries { get; } = new List<Curve>();
    public override bool IsValid => Solid != null || (Surface != null ? Surface.IsValid : Boundaries.Count > 0);
    public static Brep CreateFromSurface(Surface surface) => new Brep { Surface = surface };
    /// <summary>One planar brep per closed planar curve.</summary>
    public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops)
    {
      var breps = new List<Brep>();
      foreach (var loop in inputLoops)
        if (loop != null && loop.IsClosed)
        {
          var b = new Brep();
          b.Boundaries.Add(loop.DuplicateCurve());
          breps.Add(b);
        }
      return breps.ToArray();
    }
    public override GeometryBase Duplicate()
    {
      var b = new Brep(Solid) { Surface = (Surface)Surface?.Duplicate() };
      b.Boundaries.AddRange(Boundaries.Select(c => c.DuplicateCurve()));
      return b;
    }
    public override string ToString() => Solid != null ? "Brep " + Solid : Surface != null ? "Brep on " + Surface : "Planar Brep " + string.Join(" | ", Boundaries);
  }
}

// Imported by the plug-ins, which call nothing of it.
namespace Rhino.Geometry.Collections { internal static class NamespaceDeclaration { } }

namespace Rhino.Collections
{
  public class CurveList : List<Rhino.Geometry.Curve> { }
}
