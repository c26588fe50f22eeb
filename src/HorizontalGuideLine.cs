using System.Windows.Media;
using System.Windows;

namespace RobotStudio.UI.DataRecorder
{
    /// <summary>
    /// Draws a horizontal line at a value on its axis. It does not take hits, so clicks reach the
    /// chart.
    /// </summary>
    class HorizontalGuideLine : FrameworkElement
    {
        public HorizontalGuideLine()
        {
            this.IsHitTestVisible = false;
            this.SnapsToDevicePixels = true;
        }

        protected override void OnRender(DrawingContext dc)
        {
            VmHorizontalGuideLine guideline = this.DataContext as VmHorizontalGuideLine;
            if (guideline == null)
                return;

            double w = ActualWidth;
            double h = ActualHeight;

            double y = ChartUtils.SnapPos(ChartUtils.ValueToPos(guideline.Value, guideline.Axis.Range, h));

            // The line is drawn only when strictly inside the control, so it never sits on the
            // edges.
            if (y > 0 && y < h)
                dc.DrawLine(guideline.Pen, new Point(0, y), new Point(w, y));
        }
    }
}
