/*
 * Draws a dashed gray vertical line at the time held by a VmVerticalGuideLine DataContext, mapped
 * across this control's time span. It takes no hit tests, and draws nothing when the snapped
 * position is at or beyond either edge.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace RobotStudio.UI.DataRecorder
{
	internal class VerticalGuideLine : TimeSpannedControl
	{
		private Pen _pen = new Pen(Brushes.Gray, 1);

		public VerticalGuideLine()
		{
			_pen.DashStyle = new DashStyle(new double[] { 3, 3 }, 0);
			this.IsHitTestVisible = false;
			this.SnapsToDevicePixels = true;
		}

		protected override void OnRender(DrawingContext dc)
		{
			VmVerticalGuideLine vm = DataContext as VmVerticalGuideLine;
			if (vm == null) { return; }

			double width = this.ActualWidth;
			double height = this.ActualHeight;

			VmRange ts = this.TimeSpan;
			double pos = ChartUtils.SnapPos(ChartUtils.TimeToPos(vm.Time, ts, width));

			if (pos > 0 && pos < width)
			{
				dc.DrawLine(_pen, new Point(pos, 0), new Point(pos, height));
			}
		}
	}
}
