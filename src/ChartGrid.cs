/*
 * Paints the chart's background grid for the time span inherited from TimeSpannedControl. It first
 * shades the area after the recording's Duration, then draws vertical lines at rounded time steps
 * and, when enabled, horizontal lines at rounded value steps. Steps are chosen so that lines are
 * at least 50 px apart. A change to Range or ShowHorizontalLines forces a redraw.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace RobotStudio.UI.DataRecorder
{
	class ChartGrid : TimeSpannedControl
	{
		Pen _pen = new Pen(new SolidColorBrush(Color.FromArgb(255, 238, 238, 238)), 1.0);
		Brush _unusedAreaBrush = new SolidColorBrush(Color.FromArgb(255, 247, 247, 247));

		public ChartGrid()
		{
			SnapsToDevicePixels = true;
			ClipToBounds = true;
		}

		public static readonly DependencyProperty RangeProperty =
			DependencyProperty.Register("Range", typeof(VmRange), typeof(ChartGrid),
				new UIPropertyMetadata((d, e) => ((ChartGrid)d).InvalidateVisual()));
		public VmRange Range
		{
			get { return (VmRange)GetValue(RangeProperty); }
			set { SetValue(RangeProperty, value); }
		}

		public static readonly DependencyProperty ShowHorizontalLinesProperty =
			DependencyProperty.Register("ShowHorizontalLines", typeof(bool), typeof(ChartGrid),
				new UIPropertyMetadata(true, (d, e) => ((ChartGrid)d).InvalidateVisual()));
		public bool ShowHorizontalLines
		{
			get { return (bool)GetValue(ShowHorizontalLinesProperty); }
			set { SetValue(ShowHorizontalLinesProperty, value); }
		}

		protected override void OnRender(DrawingContext dc)
		{
			double wid = ActualWidth;
			double height = ActualHeight;
			if (wid == 0 || height == 0)
				return;
			double minLineDistPx = 50;
			var depRange = Range;
			// Range is only required when horizontal lines are shown.
			if (depRange == null && ShowHorizontalLines)
				return;
			var tRange = TimeSpan;
			if (tRange == null)
				return;
			var vm = DataContext as VmRoot;
			if (vm == null)
				return;

			// Shades from the end of the recording to the right edge. When the whole span lies
			// after the end, the position is negative and is clamped to 0.
			if (tRange.To > vm.Duration)
			{
				double renderTo = ChartUtils.TimeToPos(vm.Duration, tRange, wid);
				if (renderTo < 0)
					renderTo = 0;
				dc.DrawRectangle(_unusedAreaBrush, null, new Rect(renderTo, 0, wid - renderTo, height));
			}

			// Vertical lines
			double vGridSizeTime = ChartUtils.GetNextGridSize(minLineDistPx * tRange.Length / wid);
			double time = Math.Floor(tRange.From / vGridSizeTime) * vGridSizeTime;
			while (time < tRange.To)
			{
				// Snapping to a pixel center keeps the 1 px lines sharp.
				double x = ChartUtils.SnapPos(ChartUtils.TimeToPos(time, tRange, wid));
				dc.DrawLine(_pen, new Point(x, 0), new Point(x, height));
				time += vGridSizeTime;
			}

			if (ShowHorizontalLines)
			{
				// Horizontal lines
				double hGridSizeValue = ChartUtils.GetNextGridSize(minLineDistPx * depRange.Length / height);
				// Same stepping as the time axis, applied to the value Range over the height.
				double val = Math.Floor(depRange.From / hGridSizeValue) * hGridSizeValue;
				while (val < depRange.To)
				{
					double y = ChartUtils.SnapPos(ChartUtils.ValueToPos(val, depRange, height));
					dc.DrawLine(_pen, new Point(0, y), new Point(wid, y));
					val += hGridSizeValue;
				}
			}
		}
	}
}
