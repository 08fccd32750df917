// Stand-in for HelixToolkit.Wpf.HelixViewport3D: a plain WPF Viewport3D with a perspective
// camera. It holds the 3-D children and the display switches the program sets, can place the
// camera so that all children are in view once it is loaded, and finds the 3-D point under a
// mouse position. There is no mouse camera control, view cube or coordinate system drawing.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    [ContentProperty(nameof(Children))]
    public class HelixViewport3D : ContentControl
    {
        private readonly Viewport3D viewport = new Viewport3D();

        public HelixViewport3D()
        {
            viewport.Camera = new PerspectiveCamera(new Point3D(0, 0, 10), new Vector3D(0, 0, -10), new Vector3D(0, 1, 0), 45);
            Content = viewport;
            Loaded += (s, e) => { if (ZoomExtentsWhenLoaded) ZoomExtents(); };
        }

        public Visual3DCollection Children => viewport.Children;

        public ProjectionCamera Camera => (ProjectionCamera)viewport.Camera;

        public bool ShowCameraTarget { get; set; }

        public bool ShowViewCube { get; set; }

        public bool ShowCoordinateSystem { get; set; }

        public bool ZoomExtentsWhenLoaded { get; set; }

        /// <summary>The 3-D point of the nearest surface under a position on the viewport; null when there is none.</summary>
        public Point3D? FindNearestPoint(Point position)
        {
            Point3D? nearest = null;
            double distance = double.MaxValue;
            VisualTreeHelper.HitTest(viewport, null, result =>
            {
                if (result is RayMeshGeometry3DHitTestResult hit && hit.DistanceToRayOrigin < distance)
                {
                    distance = hit.DistanceToRayOrigin;
                    nearest = hit.PointHit;
                }
                return HitTestResultBehavior.Continue;
            }, new PointHitTestParameters(position));
            return nearest;
        }

        private void ZoomExtents()
        {
            var bounds = Rect3D.Empty;
            foreach (var child in Children)
                bounds.Union(VisualTreeHelper.GetDescendantBounds(child));
            if (bounds.IsEmpty) return;
            var center = new Point3D(bounds.X + bounds.SizeX / 2, bounds.Y + bounds.SizeY / 2, bounds.Z + bounds.SizeZ / 2);
            var radius = new Vector3D(bounds.SizeX, bounds.SizeY, bounds.SizeZ).Length / 2;
            var look = Camera.LookDirection;
            look.Normalize();
            // At a field of view of 45 degrees a sphere of this radius fills the view from about 2.6 radii away.
            look *= radius * 2.6;
            Camera.Position = center - look;
            Camera.LookDirection = look;
        }
    }
}
