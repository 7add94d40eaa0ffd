// CPlan (a library of the same makers, not in the repo): an isovist field, the isovists of many analysis points
// among the same obstacles, with measures of each point's isovist and of the visibility among the points.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CPlan.Geometry;
using OpenTK;

namespace CPlan.Isovist2D
{
  /// <summary>The measures of a point of an isovist field.</summary>
  public enum AnalysisMeasure
  {
    /// <summary>Area of the isovist.</summary>
    Area,
    /// <summary>Perimeter of the isovist.</summary>
    Perimeter,
    /// <summary>4 pi Area / Perimeter^2.</summary>
    Compactness,
    /// <summary>Perimeter^2 / (4 pi Area).</summary>
    Circularity,
    /// <summary>Standard deviation over mean of the radial lengths.</summary>
    Dispersion,
    /// <summary>Total length of the occluding edges.</summary>
    Occlusivity,
    /// <summary>Area over the area of its convex hull.</summary>
    Convexity,
    /// <summary>Elongation of the isovist (ratio of its principal axes).</summary>
    Elongation,
    /// <summary>Surface to volume ratio of the isovist in the plane: Perimeter / Area.</summary>
    SVR,
    /// <summary>Clustering coefficient of the visibility among the analysis points: the share of pairs of points seen
    /// from this point that also see each other (1 in a convex space).</summary>
    LocalConvexity,
    /// <summary>Mean length of the occluding edges (closed-off lines).</summary>
    MCola,
    /// <summary>Share of the perimeter that is real surface (lies on obstacles).</summary>
    CSRG,
    /// <summary>Area over the area of the full circle of the viewing range (area range coverage).</summary>
    ARC,
    /// <summary>Number of the other analysis points that are seen (visibility connectivity).</summary>
    Nshv24
  }

  public class AnalysisPoint
  {
    public AnalysisPoint(Vector2d position) { Position = position; }
    public Vector2d Position { get; }
    public Dictionary<AnalysisMeasure, double> Results { get; } = new Dictionary<AnalysisMeasure, double>();
  }

  public class IsovistField2D
  {
    readonly List<Line2D> obstacles;
    readonly float tolerance;

    /// <param name="tolerance">Distance below which points count as one and as lying on an obstacle.</param>
    public IsovistField2D(List<Vector2d> points, List<Line2D> obstacles, float tolerance)
    {
      this.obstacles = obstacles ?? new List<Line2D>();
      this.tolerance = tolerance;
      AnalysisPoints = points.Select(p => new AnalysisPoint(p)).ToList();
    }

    public List<AnalysisPoint> AnalysisPoints { get; }

    /// <summary>Computes the all-round refined isovist of every point and its measures.</summary>
    /// <param name="range">Viewing range.</param>
    /// <param name="precision">Angle between two rays, in radians.</param>
    /// <param name="parallel">Compute the points in parallel.</param>
    public void Calculate(float range, float precision, bool parallel)
    {
      int n = AnalysisPoints.Count;
      var isovists = new Isovist2D[n];
      Action<int> one = i =>
      {
        var p = AnalysisPoints[i].Position;
        var iso = new Isovist2D(p.X, p.Y, obstacles)
        {
          CalculationMethod = CalculationMethod.Refined, ViewingRange = range, Precision = precision, Tolerance = tolerance
        };
        iso.Calculate();
        isovists[i] = iso;
      };
      if (parallel) Parallel.For(0, n, one); else for (int i = 0; i < n; i++) one(i);

      var sees = new bool[n, n];
      for (int i = 0; i < n; i++)
        for (int j = i + 1; j < n; j++)
        {
          var a = AnalysisPoints[i].Position;
          var b = AnalysisPoints[j].Position;
          sees[i, j] = sees[j, i] = (b - a).Length <= range && isovists[i].Sees(a, b);
        }

      for (int i = 0; i < n; i++)
      {
        var iso = isovists[i];
        var r = AnalysisPoints[i].Results;
        double hull = iso.Area / Math.Max(1e-300, 1 - iso.ConvexDeficiency);
        var seen = Enumerable.Range(0, n).Where(j => sees[i, j]).ToList();
        int pairs = seen.Count * (seen.Count - 1) / 2, linked = 0;
        for (int a = 0; a < seen.Count; a++)
          for (int b = a + 1; b < seen.Count; b++)
            if (sees[seen[a], seen[b]]) linked++;
        r[AnalysisMeasure.Area] = iso.Area;
        r[AnalysisMeasure.Perimeter] = iso.Perimeter;
        r[AnalysisMeasure.Compactness] = iso.Compactness;
        r[AnalysisMeasure.Circularity] = iso.Circularity;
        r[AnalysisMeasure.Dispersion] = iso.Dispersion;
        r[AnalysisMeasure.Occlusivity] = iso.Occlusivity;
        r[AnalysisMeasure.Convexity] = hull > 0 ? iso.Area / hull : 0;
        r[AnalysisMeasure.Elongation] = iso.Elongation;
        r[AnalysisMeasure.SVR] = iso.Area > 0 ? iso.Perimeter / iso.Area : 0;
        r[AnalysisMeasure.LocalConvexity] = pairs > 0 ? (double)linked / pairs : 1;
        r[AnalysisMeasure.MCola] = iso.OccludingPerimeterLines.Count > 0 ? iso.OccludingPerimeterLines.Average(l => l.Length) : 0;
        r[AnalysisMeasure.CSRG] = iso.Perimeter > 0 ? iso.RealSurfacePerimeterLines.Sum(l => l.Length) / iso.Perimeter : 0;
        r[AnalysisMeasure.ARC] = range > 0 ? iso.Area / (Math.PI * range * range) : 0;
        r[AnalysisMeasure.Nshv24] = seen.Count;
      }
    }
  }
}
