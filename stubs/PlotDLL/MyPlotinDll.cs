// Stand-in for PlotDLL.MyPlotinDll: a WinForms window that draws many spectra as lines over a
// common x axis (dataX), one line per row of data, with the axis units in the corners.
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PlotDLL
{
    public class MyPlotinDll : Form
    {
        public float[] dataX;
        public float[][] data;
        public string[] l_samplename;
        public string displayxUnit;
        public string displayyUnit;

        private bool plotted;

        public MyPlotinDll()
        {
            Width = 1000;
            Height = 700;
            BackColor = Color.White;
            DoubleBuffered = true;
            ResizeRedraw = true;
        }

        /// <summary>Draws the spectra now held in dataX and data.</summary>
        public void PlotOxy()
        {
            plotted = true;
            Invalidate();
        }

        /// <summary>
        /// Completes once the window has been disposed. The program awaits this right after it
        /// starts loading the data in the background, and disposes the window itself after
        /// showing it, so the window must stay usable until then.
        /// </summary>
        public Task DisposeAsync()
        {
            var done = new TaskCompletionSource<bool>();
            if (IsDisposed) done.SetResult(true);
            else Disposed += (s, e) => done.TrySetResult(true);
            return done.Task;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (!plotted || dataX == null || data == null || dataX.Length < 2) return;
            const int margin = 40;
            var area = new RectangleF(margin, margin / 2, ClientSize.Width - 1.5f * margin, ClientSize.Height - 1.5f * margin);
            if (area.Width <= 0 || area.Height <= 0) return;
            var rows = data.Where(r => r != null).ToArray();
            if (rows.Length == 0) return;
            float xMin = dataX.Min(), xMax = dataX.Max();
            float yMin = rows.Min(r => r.Min()), yMax = rows.Max(r => r.Max());
            if (xMax == xMin) xMax = xMin + 1;
            if (yMax == yMin) yMax = yMin + 1;
            e.Graphics.DrawRectangle(Pens.Black, area.X, area.Y, area.Width, area.Height);
            e.Graphics.DrawString(xMin + " .. " + xMax + " " + displayxUnit, Font, Brushes.Black, area.X, area.Bottom + 4);
            e.Graphics.DrawString(yMin + " .. " + yMax + " " + displayyUnit, Font, Brushes.Black, 2, 2);
            var colors = new[] { Color.Blue, Color.Red, Color.Green, Color.Orange, Color.Purple, Color.Teal };
            for (int r = 0; r < rows.Length; r++)
            {
                int n = Math.Min(dataX.Length, rows[r].Length);
                if (n < 2) continue;
                var points = new PointF[n];
                for (int i = 0; i < n; i++)
                    points[i] = new PointF(area.X + (dataX[i] - xMin) / (xMax - xMin) * area.Width,
                                           area.Bottom - (rows[r][i] - yMin) / (yMax - yMin) * area.Height);
                using (var pen = new Pen(colors[r % colors.Length]))
                    e.Graphics.DrawLines(pen, points);
            }
        }
    }
}
