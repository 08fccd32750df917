/*
 * Draws a WPF 3-D point cloud. All six dependency properties share the Changed callback, so
 * changing the size or either brush also rebuilds the whole model. UpdateModel sorts the points
 * into two meshes, selected and unselected, and gives each mesh a single material. The cloud
 * therefore always has two GeometryModel3D children, however many points it holds.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace GarteTix
{
    /// <summary>
    /// A 3-D point cloud for the score plots: one sphere of SphereSize at each of Points. A point
    /// whose Select entry is not 0 is drawn with SurfaceBrushSelect, the others with SurfaceBrush.
    /// Values carries one value per point for the caller (hit lookup); it does not change the
    /// drawing. Setting Points, Values or Select rebuilds the model.
    /// </summary>
    public class ScatterPlotVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(Point3D[]), typeof(ScatterPlotVisual3D), new PropertyMetadata(null, Changed));
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register("Values", typeof(double[]), typeof(ScatterPlotVisual3D), new PropertyMetadata(null, Changed));
        public static readonly DependencyProperty SelectProperty = DependencyProperty.Register("Select", typeof(int[]), typeof(ScatterPlotVisual3D), new PropertyMetadata(null, Changed));
        /// <summary>
        /// The default of 0.1 is a diameter, because UpdateModel passes half of SphereSize to
        /// AddSphere as the radius.
        /// </summary>
        public static readonly DependencyProperty SphereSizeProperty = DependencyProperty.Register("SphereSize", typeof(double), typeof(ScatterPlotVisual3D), new PropertyMetadata(0.1, Changed));
        public static readonly DependencyProperty SurfaceBrushProperty = DependencyProperty.Register("SurfaceBrush", typeof(Brush), typeof(ScatterPlotVisual3D), new PropertyMetadata(Brushes.Blue, Changed));
        public static readonly DependencyProperty SurfaceBrushSelectProperty = DependencyProperty.Register("SurfaceBrushSelect", typeof(Brush), typeof(ScatterPlotVisual3D), new PropertyMetadata(Brushes.Red, Changed));

        public Point3D[] Points { get { return (Point3D[])GetValue(PointsProperty); } set { SetValue(PointsProperty, value); } }
        public double[] Values { get { return (double[])GetValue(ValuesProperty); } set { SetValue(ValuesProperty, value); } }
        public int[] Select { get { return (int[])GetValue(SelectProperty); } set { SetValue(SelectProperty, value); } }
        public double SphereSize { get { return (double)GetValue(SphereSizeProperty); } set { SetValue(SphereSizeProperty, value); } }
        public Brush SurfaceBrush { get { return (Brush)GetValue(SurfaceBrushProperty); } set { SetValue(SurfaceBrushProperty, value); } }
        public Brush SurfaceBrushSelect { get { return (Brush)GetValue(SurfaceBrushSelectProperty); } set { SetValue(SurfaceBrushSelectProperty, value); } }

        /// <summary>
        /// Every single property set runs a full rebuild, so setting Points and then Select builds
        /// the model twice.
        /// </summary>
        private static void Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ScatterPlotVisual3D)d).UpdateModel();
        }

        private void UpdateModel()
        {
            Model3DGroup group = new Model3DGroup();
            // With Points null, Content becomes an empty group, which clears any cloud drawn
            // before.
            if (Points != null)
            {
                MeshGeometry3D normal = new MeshGeometry3D();
                MeshGeometry3D selected = new MeshGeometry3D();
                for (int i = 0; i < Points.Length; i++)
                {
                    // A null Select, or one shorter than Points, leaves the points it does not
                    // cover unselected instead of raising an index error.
                    bool sel = Select != null && i < Select.Length && Select[i] != 0;
                    AddSphere(sel ? selected : normal, Points[i], SphereSize / 2);
                }
                // Both models are added even when one of the meshes has no triangles, for example
                // when nothing is selected.
                group.Children.Add(new GeometryModel3D(normal, new DiffuseMaterial(SurfaceBrush)));
                group.Children.Add(new GeometryModel3D(selected, new DiffuseMaterial(SurfaceBrushSelect)));
            }
            Content = group;
        }

        // A coarse UV sphere: 6 latitude bands of 8 segments each.
        private static void AddSphere(MeshGeometry3D mesh, Point3D center, double radius)
        {
            const int bands = 6, segments = 8;
            // Indices are offset by the mesh's current vertex count, so that many spheres can
            // share one mesh.
            int start = mesh.Positions.Count;
            // Each sphere adds 7 × 9 = 63 vertices. The column at phi 2π repeats phi 0 to close
            // the seam, and the rows at theta 0 and π collapse onto the poles, z = +1 and −1.
            for (int b = 0; b <= bands; b++)
            {
                double theta = b * System.Math.PI / bands;
                for (int s = 0; s <= segments; s++)
                {
                    double phi = s * 2 * System.Math.PI / segments;
                    // For a sphere, the unit direction n is both the outward normal and the offset
                    // of the vertex from the centre.
                    Vector3D n = new Vector3D(System.Math.Sin(theta) * System.Math.Cos(phi), System.Math.Sin(theta) * System.Math.Sin(phi), System.Math.Cos(theta));
                    mesh.Positions.Add(center + n * radius);
                    mesh.Normals.Add(n);
                }
            }
            for (int b = 0; b < bands; b++)
                for (int s = 0; s < segments; s++)
                {
                    // a is vertex (b, s) and c is the same segment one band further on; each quad
                    // becomes two triangles, 96 per sphere. With start 0, b 0 and s 0 they are (0,
                    // 9, 1) and (1, 9, 10).
                    int a = start + b * (segments + 1) + s, c = a + segments + 1;
                    mesh.TriangleIndices.Add(a); mesh.TriangleIndices.Add(c); mesh.TriangleIndices.Add(a + 1);
                    mesh.TriangleIndices.Add(a + 1); mesh.TriangleIndices.Add(c); mesh.TriangleIndices.Add(c + 1);
                }
        }
    }
}
