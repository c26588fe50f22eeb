/*
 * Draws one horizontal line across the element at the height given by a guide line's value on its
 * axis range, both taken from the data context.
 */
using System.Windows.Media;
using System.Windows;

namespace RobotStudio.UI.DataRecorder
{
    class HorizontalGuideLine : FrameworkElement
    {
        public HorizontalGuideLine()
        {
            // With hit testing off, mouse input reaches the chart elements underneath.
            this.IsHitTestVisible = false;
            this.SnapsToDevicePixels = true;
        }

        /// <summary>
        /// The range of the guide line's axis: a change draws the line again at its new row.
        /// </summary>
        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            "Range", typeof(VmRange), typeof(HorizontalGuideLine),
            new UIPropertyMetadata((d, e) => ((HorizontalGuideLine)d).InvalidateVisual()));

        public VmRange Range
        {
            get { return (VmRange)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            VmHorizontalGuideLine guideline = this.DataContext as VmHorizontalGuideLine;
            if (guideline == null)
                return;

            double w = ActualWidth;
            double h = ActualHeight;

            // The row comes from the data context's axis range; the Range property only triggers
            // the redraw.
            double y = ChartUtils.SnapPos(ChartUtils.ValueToPos(guideline.Value, guideline.Axis.Range, h));

            // A line at or beyond the top or bottom edge is not drawn.
            if (y > 0 && y < h)
                dc.DrawLine(guideline.Pen, new Point(0, y), new Point(w, y));
        }
    }
}
