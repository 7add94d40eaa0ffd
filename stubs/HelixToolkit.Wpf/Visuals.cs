// Stand-in for HelixToolkit.Wpf (not served): the visuals, text, materials and mesh building the optimiser's window
// calls. The visuals keep their settings; the mesh builder makes the triangles of boxes, spheres, tubes, arrows and
// quads. WPF does not run under Mono here: this compiles, and is followed through the code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>A group of visuals cut by planes (here: the visuals, uncut).</summary>
    public class CuttingPlaneGroup : ModelVisual3D { }
    /// <summary>A light from above.</summary>
    public class SunLight : ModelVisual3D
    {
        public SunLight() { Content = new DirectionalLight(Colors.White, new Vector3D(-0.3, -0.3, -1)); }
    }

    public class LinesVisual3D : ModelVisual3D
    {
        public Point3DCollection Points { get; set; } = new Point3DCollection();
        public Color Color { get; set; } = Colors.Black;
        public double Thickness { get; set; } = 1;
    }

    public class GridLinesVisual3D : ModelVisual3D
    {
        public Point3D Center { get; set; }
        public Vector3D Normal { get; set; } = new Vector3D(0, 0, 1);
        public Vector3D LengthDirection { get; set; } = new Vector3D(1, 0, 0);
        public double Width { get; set; } = 10;
        public double Length { get; set; } = 10;
        public Material Material { get; set; }
        public Material BackMaterial { get; set; }
    }

    public class ArrowVisual3D : ModelVisual3D
    {
        public Point3D Point1 { get; set; }
        public Point3D Point2 { get; set; }
        public double Diameter { get; set; } = 1;
        public Material Material { get; set; }
    }

    public class BillboardTextVisual3D : ModelVisual3D
    {
        public string Text { get; set; }
        public Point3D Position { get; set; }
        public double DepthOffset { get; set; }
    }

    public class BillboardTextItem
    {
        public string Text { get; set; }
        public Point3D Position { get; set; }
    }

    public class SpatialTextItem
    {
        public string Text { get; set; }
        public Point3D Position { get; set; }
        public Vector3D TextDirection { get; set; }
        public Vector3D UpDirection { get; set; }
    }

    public class TextGroupVisual3D : ModelVisual3D
    {
        public IList<SpatialTextItem> Items { get; set; }
        public double Height { get; set; } = 1;
        public double FontSize { get; set; } = 12;
        public bool IsDoubleSided { get; set; }
    }

    public class BillboardTextGroupVisual3D : ModelVisual3D
    {
        public IList<BillboardTextItem> Items { get; set; }
        public double FontSize { get; set; } = 12;
    }

    public static class Materials
    {
        public static Material Yellow => new DiffuseMaterial(Brushes.Yellow);
    }

    public static class BrushHelper
    {
        /// <summary>A horizontal (or vertical) gradient through the colours, evenly spaced.</summary>
        public static LinearGradientBrush CreateGradientBrush(IList<Color> colors, bool vertical)
        {
            var brush = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = vertical ? new System.Windows.Point(0, 1) : new System.Windows.Point(1, 0) };
            for (int i = 0; i < colors.Count; i++) brush.GradientStops.Add(new GradientStop(colors[i], colors.Count == 1 ? 0 : (double)i / (colors.Count - 1)));
            return brush;
        }
    }

    public static class Point3DExtensions
    {
        public static double DistanceTo(this Point3D a, Point3D b) => (a - b).Length;
    }

    /// <summary>Collects triangles: boxes, spheres, tubes along points, arrows and quads.</summary>
    public class MeshBuilder
    {
        readonly Point3DCollection positions = new Point3DCollection();
        readonly Int32Collection indices = new Int32Collection();

        void Triangle(int a, int b, int c) { indices.Add(a); indices.Add(b); indices.Add(c); }

        public void AddQuad(Point3D p0, Point3D p1, Point3D p2, Point3D p3)
        {
            int i = positions.Count;
            foreach (var p in new[] { p0, p1, p2, p3 }) positions.Add(p);
            Triangle(i, i + 1, i + 2);
            Triangle(i, i + 2, i + 3);
        }

        public void AddBox(Point3D center, double xlength, double ylength, double zlength)
        {
            double x = xlength / 2, y = ylength / 2, z = zlength / 2;
            Point3D P(double dx, double dy, double dz) => new Point3D(center.X + dx, center.Y + dy, center.Z + dz);
            AddQuad(P(-x, -y, z), P(x, -y, z), P(x, y, z), P(-x, y, z));
            AddQuad(P(-x, y, -z), P(x, y, -z), P(x, -y, -z), P(-x, -y, -z));
            AddQuad(P(-x, -y, -z), P(x, -y, -z), P(x, -y, z), P(-x, -y, z));
            AddQuad(P(x, y, -z), P(-x, y, -z), P(-x, y, z), P(x, y, z));
            AddQuad(P(x, -y, -z), P(x, y, -z), P(x, y, z), P(x, -y, z));
            AddQuad(P(-x, y, -z), P(-x, -y, -z), P(-x, -y, z), P(-x, y, z));
        }

        public void AddSphere(Point3D center, double radius, int thetaDiv, int phiDiv)
        {
            int start = positions.Count;
            for (int p = 0; p <= phiDiv; p++)
                for (int t = 0; t <= thetaDiv; t++)
                {
                    double phi = Math.PI * p / phiDiv, theta = 2 * Math.PI * t / thetaDiv;
                    positions.Add(new Point3D(center.X + radius * Math.Sin(phi) * Math.Cos(theta), center.Y + radius * Math.Sin(phi) * Math.Sin(theta), center.Z + radius * Math.Cos(phi)));
                }
            for (int p = 0; p < phiDiv; p++)
                for (int t = 0; t < thetaDiv; t++)
                {
                    int a = start + p * (thetaDiv + 1) + t, b = a + thetaDiv + 1;
                    Triangle(a, b, a + 1);
                    Triangle(a + 1, b, b + 1);
                }
        }

        /// <summary>A tube of the diameter along the points: a ring of thetaDiv vertices at each point, joined by quads.</summary>
        public void AddTube(IList<Point3D> path, double diameter, int thetaDiv, bool isTubeClosed)
        {
            if (path.Count < 2) return;
            int start = positions.Count;
            for (int i = 0; i < path.Count; i++)
            {
                Vector3D forward = path[Math.Min(i + 1, path.Count - 1)] - path[Math.Max(i - 1, 0)];
                forward.Normalize();
                Vector3D side = Vector3D.CrossProduct(forward, Math.Abs(forward.Z) < 0.9 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0));
                side.Normalize();
                Vector3D up = Vector3D.CrossProduct(side, forward);
                for (int t = 0; t < thetaDiv; t++)
                {
                    double a = 2 * Math.PI * t / thetaDiv;
                    positions.Add(path[i] + diameter / 2 * (Math.Cos(a) * side + Math.Sin(a) * up));
                }
            }
            int rings = isTubeClosed ? path.Count : path.Count - 1;
            for (int i = 0; i < rings; i++)
                for (int t = 0; t < thetaDiv; t++)
                {
                    int a = start + i * thetaDiv + t, b = start + i * thetaDiv + (t + 1) % thetaDiv;
                    int c = start + ((i + 1) % path.Count) * thetaDiv + t, d = start + ((i + 1) % path.Count) * thetaDiv + (t + 1) % thetaDiv;
                    Triangle(a, c, b);
                    Triangle(b, c, d);
                }
        }

        /// <summary>A shaft from point1 toward point2 and a head of the given length (a tube narrowing to the tip).</summary>
        public void AddArrow(Point3D point1, Point3D point2, double diameter, double headLength)
        {
            Vector3D dir = point2 - point1;
            double length = dir.Length;
            if (length == 0) return;
            dir.Normalize();
            Point3D neck = point1 + dir * Math.Max(0, length - headLength * diameter);
            AddTube(new List<Point3D> { point1, neck }, diameter, 12, false);
            AddTube(new List<Point3D> { neck, point2 - dir * (length * 1e-3) }, diameter * 2, 12, false);
        }

        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D { Positions = positions.Clone(), TriangleIndices = indices.Clone() };
            if (freeze) mesh.Freeze();
            return mesh;
        }
    }

    public enum SubdivisionScheme { Loop, Warren }

    /// <summary>A triangle mesh as lists of positions and triangles.</summary>
    public class Mesh3D
    {
        public List<Point3D> Vertices = new List<Point3D>();
        public List<int[]> Faces = new List<int[]>();
        public MeshGeometry3D ToMeshGeometry3D() =>
            new MeshGeometry3D { Positions = new Point3DCollection(Vertices), TriangleIndices = new Int32Collection(Faces.SelectMany(f => f)) };
    }

    /// <summary>Subdivision of a triangle mesh: each level splits every triangle into four at its edge midpoints.</summary>
    public class LoopSubdivision
    {
        readonly Mesh3D mesh = new Mesh3D();
        public LoopSubdivision(MeshGeometry3D source)
        {
            mesh.Vertices.AddRange(source.Positions);
            for (int i = 0; i + 2 < source.TriangleIndices.Count; i += 3)
                mesh.Faces.Add(new[] { source.TriangleIndices[i], source.TriangleIndices[i + 1], source.TriangleIndices[i + 2] });
        }
        public SubdivisionScheme Scheme { get; set; }

        public void Subdivide(int levels)
        {
            for (int level = 0; level < levels; level++)
            {
                var midpoints = new Dictionary<Tuple<int, int>, int>();
                int Mid(int a, int b)
                {
                    var key = Tuple.Create(Math.Min(a, b), Math.Max(a, b));
                    if (!midpoints.TryGetValue(key, out int m))
                    {
                        Point3D pa = mesh.Vertices[a], pb = mesh.Vertices[b];
                        mesh.Vertices.Add(new Point3D((pa.X + pb.X) / 2, (pa.Y + pb.Y) / 2, (pa.Z + pb.Z) / 2));
                        midpoints[key] = m = mesh.Vertices.Count - 1;
                    }
                    return m;
                }
                var faces = new List<int[]>();
                foreach (var f in mesh.Faces)
                {
                    int ab = Mid(f[0], f[1]), bc = Mid(f[1], f[2]), ca = Mid(f[2], f[0]);
                    faces.Add(new[] { f[0], ab, ca });
                    faces.Add(new[] { ab, f[1], bc });
                    faces.Add(new[] { ca, bc, f[2] });
                    faces.Add(new[] { ab, bc, ca });
                }
                mesh.Faces = faces;
            }
        }

        public Mesh3D ToMesh3D() => mesh;
    }
}
