// CPlan (a library of the same makers, not in the repo): the 2D line its callers use.
using System;
using OpenTK;

namespace CPlan.Geometry
{
  /// <summary>A line segment in the plane.</summary>
  public class Line2D
  {
    public Line2D(Vector2d start, Vector2d end) { Start = start; End = end; }
    public Line2D(double x1, double y1, double x2, double y2) : this(new Vector2d(x1, y1), new Vector2d(x2, y2)) { }

    public Vector2d Start { get; set; }
    public Vector2d End { get; set; }
    public double Length => (End - Start).Length;
    /// <summary>Direction of the line from Start to End, in radians from the x axis.</summary>
    public double Angle => Math.Atan2(End.Y - Start.Y, End.X - Start.X);
  }
}
