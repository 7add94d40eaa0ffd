// Stand-in for HelixToolkit.Wpf (not served): only what the project calls. A WPF control that hosts a 3D viewport
// (children, camera, zoom to the extents) with the display settings the viewer sets, and the default lights.
// WPF does not run under Mono here: this compiles, and is followed through the code.
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    [ContentProperty("Children")]
    public class HelixViewport3D : ContentControl
    {
        readonly Viewport3D viewport = new Viewport3D();

        public HelixViewport3D()
        {
            Content = viewport;
            viewport.Camera = new PerspectiveCamera(new Point3D(10, 10, 10), new Vector3D(-1, -1, -1), new Vector3D(0, 0, 1), 45);
        }

        public Visual3DCollection Children => viewport.Children;
        public ProjectionCamera Camera
        {
            get => (ProjectionCamera)viewport.Camera;
            set => viewport.Camera = value;
        }
        public bool ShowViewCube { get; set; }
        /// <summary>The camera that zooming and panning start from.</summary>
        public ProjectionCamera DefaultCamera { get; set; }

        /// <summary>Turns the camera to the target, at the distance, keeping its direction.</summary>
        public void LookAt(Point3D target, double distance, double animationTime)
        {
            var direction = Camera.LookDirection;
            direction.Normalize();
            Camera.Position = target - direction * distance;
            Camera.LookDirection = direction * distance;
        }
        public double CoordinateSystemHeight { get; set; }
        public double CoordinateSystemWidth { get; set; }
        public double ViewCubeHeight { get; set; }
        public double ViewCubeWidth { get; set; }
        public Brush CoordinateSystemLabelForeground { get; set; }
        public double CameraInertiaFactor { get; set; }
        public double ZoomSensitivity { get; set; }

        /// <summary>Moves the camera back along its look direction until the bounds of the content fill the view.</summary>
        public void ZoomExtents(double animationTime)
        {
            var bounds = Rect3D.Empty;
            foreach (var v in viewport.Children.OfType<ModelVisual3D>())
                if (v.Content != null) bounds.Union(v.Content.Bounds);
            if (bounds.IsEmpty || !(Camera is PerspectiveCamera camera)) return;
            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            double radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            var direction = camera.LookDirection;
            direction.Normalize();
            double distance = radius / System.Math.Tan(camera.FieldOfView * System.Math.PI / 360);
            camera.Position = center - direction * distance;
            camera.LookDirection = direction * distance;
        }
    }

    /// <summary>An ambient light and three directional lights.</summary>
    public class DefaultLights : ModelVisual3D
    {
        public DefaultLights()
        {
            var group = new Model3DGroup();
            group.Children.Add(new AmbientLight(Color.FromRgb(64, 64, 64)));
            group.Children.Add(new DirectionalLight(Color.FromRgb(160, 160, 160), new Vector3D(-1, -1, -1)));
            group.Children.Add(new DirectionalLight(Color.FromRgb(96, 96, 96), new Vector3D(1, -1, -0.5)));
            group.Children.Add(new DirectionalLight(Color.FromRgb(64, 64, 64), new Vector3D(0, 1, -0.5)));
            Content = group;
        }
    }
}
