/*
 * Supplies a HelixToolkit scene with a point set, one random value per point, a white ambient
 * light and a single-colour light-green brush. The parameterless constructor lays the points out
 * as a 7 by 7 by 7 grid, and the other constructor places one point per score row. Both then raise
 * change notifications for Data, Values and SurfaceBrush.
 */
using System;
using System.Linq;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using System.ComponentModel;
using System.Windows.Media;

namespace GarteTix
{
    public class MainViewModel : INotifyPropertyChanged
    {
        public Point3D[] Data { get; set; }
        public double[] Values { get; set; }
        public Model3DGroup Lights
        {
            get
            {
                var lights = new Model3DGroup();
                lights.Children.Add(new AmbientLight(Colors.White));
                return lights;
            }
        }

        public Brush SurfaceBrush
        {
            get { return BrushHelper.CreateGradientBrush(new[] { Colors.LightGreen, Colors.LightGreen }); }
        }
        public MainViewModel() { UpdateModel(); }
        public MainViewModel(double[][] scores) { UpdateModel2(scores); }
        private void UpdateModel2(double[][] scores)
        {
            // Uses the first three entries of each score row as X, Y and Z, so every row needs at
            // least three.
            this.Data = Enumerable.Range(0, scores.Length).Select(i => new Point3D(scores[i][0], scores[i][1], scores[i][2])).ToArray();

            var rnd = new Random();
            this.Values = this.Data.Select(d => rnd.NextDouble()).ToArray();

            RaisePropertyChanged("Data");
            RaisePropertyChanged("Values");
            RaisePropertyChanged("SurfaceBrush");
        }
        private void UpdateModel()
        {
            // 343 is 7³: i % 7 gives X, (i % 49) / 7 gives Y and i / 49 gives Z, so i = 60 maps to
            // (4, 1, 1).
            this.Data = Enumerable.Range(0, 343).Select(i => new Point3D(i % 7, (i % 49) / 7, i / 49)).ToArray();
            var rnd = new Random();
            this.Values = this.Data.Select(d => rnd.NextDouble()).ToArray();

            RaisePropertyChanged("Data");
            RaisePropertyChanged("Values");
            RaisePropertyChanged("SurfaceBrush");
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string property)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
