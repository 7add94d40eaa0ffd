// CPlan (a library of the same makers, not in the repo): 2D isovists. An isovist is the region visible from an
// observer among obstacle lines; it is found by casting rays from the observer and is measured by the standard
// isovist measures.
using System;
using System.Collections.Generic;
using System.Linq;
using CPlan.Geometry;
using OpenTK;

namespace CPlan.Isovist2D
{
  /// <summary>Simple: the isovist polygon runs through the ray end points. Refined: the obstacle end points that the
  /// observer sees are added, so that walls and corners are exact.</summary>
  public enum CalculationMethod { Simple, Refined }

  /// <summary>The isovist of one observer.</summary>
  public class Isovist2D
  {
    readonly Vector2d observer;
    readonly List<Line2D> obstacles;

    public Isovist2D(double x, double y, List<Line2D> obstacles)
    {
      observer = new Vector2d(x, y);
      this.obstacles = obstacles ?? new List<Line2D>();
    }

    public CalculationMethod CalculationMethod { get; set; } = CalculationMethod.Simple;
    /// <summary>Share of a full turn that is seen, centred on the viewing direction (1 = all round).</summary>
    public double ViewingAngle { get; set; } = 1;
    public Vector2d ViewingDirection { get; set; } = new Vector2d(0, 1);
    public double ViewingRange { get; set; } = 1000;
    /// <summary>Angle between two rays, in radians.</summary>
    public double Precision { get; set; } = Math.PI / 180;
    /// <summary>Distance below which points count as one, and as lying on an obstacle.</summary>
    public double Tolerance { get; set; } = 1e-6;

    /// <summary>Vertices of the isovist polygon in angular order (for a partial view the observer comes first).</summary>
    public List<Vector2d> PerimeterPoints { get; } = new List<Vector2d>();
    /// <summary>End point of every ray.</summary>
    public List<Vector2d> AllPerimeterPoints { get; } = new List<Vector2d>();
    /// <summary>For each obstacle line, the number of rays that end on it.</summary>
    public List<int> NrOfRaysHittingAnObstacle { get; } = new List<int>();
    /// <summary>Edges of the polygon that lie on an obstacle.</summary>
    public List<Line2D> RealSurfacePerimeterLines { get; } = new List<Line2D>();
    /// <summary>Edges of the polygon that cross open space behind an obstacle edge (occluding radials).</summary>
    public List<Line2D> OccludingPerimeterLines { get; } = new List<Line2D>();

    public double Area { get; private set; }
    /// <summary>Mean distance of the isovist's area from the observer.</summary>
    public double AreaDistWeight { get; private set; }
    public double Perimeter { get; private set; }
    /// <summary>4 pi Area / Perimeter^2: 1 for a circle.</summary>
    public double Compactness { get; private set; }
    /// <summary>Perimeter^2 / (4 pi Area): 1 for a circle, larger for jagged shapes.</summary>
    public double Circularity { get; private set; }
    /// <summary>(convex hull area - Area) / convex hull area.</summary>
    public double ConvexDeficiency { get; private set; }
    /// <summary>Total length of the occluding edges.</summary>
    public double Occlusivity { get; private set; }
    public double MinRadialLength { get; private set; }
    public double MaxRadialLength { get; private set; }
    public double MeanRadialLength { get; private set; }
    /// <summary>Standard deviation, variance and skewness of the radial (ray) lengths.</summary>
    public double StandardDeviation { get; private set; }
    public double Variance { get; private set; }
    public double Skewness { get; private set; }
    /// <summary>Standard deviation over mean of the radial lengths.</summary>
    public double Dispersion { get; private set; }
    /// <summary>Square root of the ratio of the principal second moments of the isovist area.</summary>
    public double Elongation { get; private set; }
    /// <summary>Distance from the observer to the centroid of the isovist, and its direction in degrees.</summary>
    public double DriftMagnitude { get; private set; }
    public double DriftAngle { get; private set; }

    struct Sample { public double Angle; public Vector2d Point; }

    public void Calculate()
    {
      PerimeterPoints.Clear(); AllPerimeterPoints.Clear(); NrOfRaysHittingAnObstacle.Clear();
      RealSurfacePerimeterLines.Clear(); OccludingPerimeterLines.Clear();
      NrOfRaysHittingAnObstacle.AddRange(obstacles.Select(o => 0));

      bool full = ViewingAngle >= 1 - 1e-12;
      double span = 2 * Math.PI * Math.Min(1, Math.Max(0, ViewingAngle));
      double start = Math.Atan2(ViewingDirection.Y, ViewingDirection.X) - span / 2;
      int rays = Math.Max(1, (int)Math.Round(span / Precision));
      var samples = new List<Sample>();
      for (int k = 0; k < (full ? rays : rays + 1); k++)
      {
        double a = k * span / rays;
        var dir = new Vector2d(Math.Cos(start + a), Math.Sin(start + a));
        double reach = ViewingRange;
        int hit = -1;
        for (int o = 0; o < obstacles.Count; o++)
        {
          double t = RayHit(observer, dir, obstacles[o]);
          if (t >= 0 && t < reach) { reach = t; hit = o; }
        }
        if (hit >= 0) NrOfRaysHittingAnObstacle[hit]++;
        var end = observer + dir * reach;
        AllPerimeterPoints.Add(end);
        samples.Add(new Sample { Angle = a, Point = end });
      }

      if (CalculationMethod == CalculationMethod.Refined)
        foreach (var corner in obstacles.SelectMany(o => new[] { o.Start, o.End }))
        {
          var d = corner - observer;
          if (d.Length <= Tolerance || d.Length > ViewingRange || !Sees(observer, corner)) continue;
          double a = Normalize(Math.Atan2(d.Y, d.X) - start);
          if (a <= span + 1e-12) samples.Add(new Sample { Angle = full ? a % (2 * Math.PI) : a, Point = corner });
        }

      foreach (var s in samples.OrderBy(s => s.Angle))
        if (PerimeterPoints.Count == 0 || (PerimeterPoints[PerimeterPoints.Count - 1] - s.Point).Length > Tolerance)
          PerimeterPoints.Add(s.Point);
      if (!full) PerimeterPoints.Insert(0, observer);
      if (PerimeterPoints.Count > 1 && (PerimeterPoints[0] - PerimeterPoints[PerimeterPoints.Count - 1]).Length <= Tolerance)
        PerimeterPoints.RemoveAt(PerimeterPoints.Count - 1);

      ClassifyEdges(full);
      Measure();
    }

    /// <summary>Distance along a unit ray to a segment, or -1 when the ray misses it.</summary>
    static double RayHit(Vector2d origin, Vector2d dir, Line2D line)
    {
      var e = line.End - line.Start;
      double denom = Cross(dir, e);
      if (Math.Abs(denom) < 1e-15) return -1;
      var w = line.Start - origin;
      double t = Cross(w, e) / denom, u = Cross(w, dir) / denom;
      return t >= 0 && u >= -1e-12 && u <= 1 + 1e-12 ? t : -1;
    }

    /// <summary>True when no obstacle crosses the segment between two points before its end.</summary>
    internal bool Sees(Vector2d from, Vector2d to)
    {
      var d = to - from;
      double length = d.Length;
      if (length <= Tolerance) return true;
      var dir = d / length;
      foreach (var o in obstacles)
      {
        double t = RayHit(from, dir, o);
        if (t >= 0 && t < length - Tolerance && t > Tolerance) return false;
      }
      return true;
    }

    static double Cross(Vector2d a, Vector2d b) => a.X * b.Y - a.Y * b.X;
    static double Normalize(double a) { a %= 2 * Math.PI; return a < 0 ? a + 2 * Math.PI : a; }

    bool OnObstacle(Vector2d p, Line2D o)
    {
      var e = o.End - o.Start;
      double l2 = Vector2d.Dot(e, e);
      double f = l2 > 0 ? Math.Max(0, Math.Min(1, Vector2d.Dot(p - o.Start, e) / l2)) : 0;
      return (o.Start + e * f - p).Length <= Math.Max(Tolerance, 1e-9 * ViewingRange);
    }

    /// <summary>An edge lies on an obstacle when both its ends do; otherwise, unless it is a side of a partial view or runs
    /// along the range limit, it is an occluding edge.</summary>
    void ClassifyEdges(bool full)
    {
      int n = PerimeterPoints.Count;
      for (int i = 0; i < (full ? n : n - 1) && n > 1; i++)
      {
        var a = PerimeterPoints[i];
        var b = PerimeterPoints[(i + 1) % n];
        var line = new Line2D(a, b);
        if (obstacles.Any(o => OnObstacle(a, o) && OnObstacle(b, o))) RealSurfacePerimeterLines.Add(line);
        else if (!full && (a == observer || b == observer)) continue;
        else if (Math.Abs((a - observer).Length - ViewingRange) > 1e-9 * ViewingRange
                 || Math.Abs((b - observer).Length - ViewingRange) > 1e-9 * ViewingRange)
          OccludingPerimeterLines.Add(line);
      }
    }

    void Measure()
    {
      var poly = PerimeterPoints;
      Area = Math.Abs(SignedArea(poly));
      Perimeter = 0;
      for (int i = 0; i < poly.Count && poly.Count > 1; i++) Perimeter += (poly[(i + 1) % poly.Count] - poly[i]).Length;
      Compactness = Perimeter > 0 ? 4 * Math.PI * Area / (Perimeter * Perimeter) : 0;
      Circularity = Area > 0 ? Perimeter * Perimeter / (4 * Math.PI * Area) : 0;
      double hull = Math.Abs(SignedArea(ConvexHull(poly)));
      ConvexDeficiency = hull > 0 ? (hull - Area) / hull : 0;
      Occlusivity = OccludingPerimeterLines.Sum(l => l.Length);

      var radials = AllPerimeterPoints.Select(p => (p - observer).Length).ToList();
      MinRadialLength = radials.Count > 0 ? radials.Min() : 0;
      MaxRadialLength = radials.Count > 0 ? radials.Max() : 0;
      MeanRadialLength = radials.Count > 0 ? radials.Average() : 0;
      Variance = radials.Count > 0 ? radials.Average(r => (r - MeanRadialLength) * (r - MeanRadialLength)) : 0;
      StandardDeviation = Math.Sqrt(Variance);
      Skewness = StandardDeviation > 0 ? radials.Average(r => Math.Pow(r - MeanRadialLength, 3)) / Math.Pow(StandardDeviation, 3) : 0;
      Dispersion = MeanRadialLength > 0 ? StandardDeviation / MeanRadialLength : 0;

      // Centroid, second moments and the mean distance of the area from the observer, by the fan of triangles
      // from the observer (or from the first vertex) to each edge.
      double cx = 0, cy = 0, weighted = 0, signed = 0;
      var apex = observer;
      for (int i = 0; i < poly.Count && poly.Count > 2; i++)
      {
        var p = poly[i];
        var q = poly[(i + 1) % poly.Count];
        double a = Cross(p - apex, q - apex) / 2;
        var c = (apex + p + q) / 3;
        cx += a * c.X; cy += a * c.Y; signed += a;
        weighted += Math.Abs(a) * (c - observer).Length;
      }
      var centroid = signed != 0 ? new Vector2d(cx / signed, cy / signed) : observer;
      AreaDistWeight = Area > 0 ? weighted / Area : 0;
      DriftMagnitude = (centroid - observer).Length;
      DriftAngle = DriftMagnitude > 0 ? Math.Atan2(centroid.Y - observer.Y, centroid.X - observer.X) * 180 / Math.PI : 0;

      double ixx = 0, iyy = 0, ixy = 0;
      for (int i = 0; i < poly.Count && poly.Count > 2; i++)
      {
        var p = poly[i] - centroid;
        var q = poly[(i + 1) % poly.Count] - centroid;
        double cr = Cross(p, q);
        ixx += cr * (p.Y * p.Y + p.Y * q.Y + q.Y * q.Y);
        iyy += cr * (p.X * p.X + p.X * q.X + q.X * q.X);
        ixy += cr * (p.X * q.Y + 2 * p.X * p.Y + 2 * q.X * q.Y + q.X * p.Y);
      }
      ixx = Math.Abs(ixx / 12); iyy = Math.Abs(iyy / 12); ixy = Math.Abs(ixy / 24);
      double mean = (ixx + iyy) / 2, diff = Math.Sqrt((ixx - iyy) * (ixx - iyy) / 4 + ixy * ixy);
      Elongation = mean - diff > 0 ? Math.Sqrt((mean + diff) / (mean - diff)) : 0;
    }

    internal static double SignedArea(IList<Vector2d> poly)
    {
      double a = 0;
      for (int i = 0; i < poly.Count; i++) a += Cross(poly[i], poly[(i + 1) % poly.Count]);
      return a / 2;
    }

    /// <summary>Convex hull by the monotone chain.</summary>
    static List<Vector2d> ConvexHull(IEnumerable<Vector2d> points)
    {
      var p = points.OrderBy(v => v.X).ThenBy(v => v.Y).ToList();
      if (p.Count < 3) return p;
      var hull = new List<Vector2d>();
      for (int pass = 0; pass < 2; pass++)
      {
        int start = hull.Count;
        foreach (var v in pass == 0 ? p : Enumerable.Reverse(p))
        {
          while (hull.Count >= start + 2 && Cross(hull[hull.Count - 1] - hull[hull.Count - 2], v - hull[hull.Count - 2]) <= 0)
            hull.RemoveAt(hull.Count - 1);
          hull.Add(v);
        }
        hull.RemoveAt(hull.Count - 1);
      }
      return hull;
    }
  }
}
