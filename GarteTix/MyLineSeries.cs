/*
 * Extends the OxyPlot LineSeries with an Aliased flag, defaulting to true, and a RenderLine method
 * that lazily allocates a point buffer sized from the first point list it receives.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Collections.Generic;

namespace GarteTix
{
    public class MyLineSeries : LineSeries
    {
        public bool Aliased { get; set; } = true;

        /// <param name="rc">Render context</param>
        /// <param name="clippingRect">Clip rect</param>
        /// <param name="pointsToRender">Line points</param>
        protected void RenderLine(IRenderContext rc, OxyRect clippingRect, IList<ScreenPoint> pointsToRender)
        {
            var dashArray = this.ActualDashArray;

            // Allocated only on the first call, so later calls keep the same list.
            if (outputBuffer == null)
            {
                outputBuffer = new List<ScreenPoint>(pointsToRender.Count);
            }
        }

        List<ScreenPoint> outputBuffer = null;
    }
}
