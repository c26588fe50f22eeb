/*
 * Static helpers that map between time or value and pixel position, pick round grid steps, and
 * snap coordinates to device pixel centers. Time grows rightward from span.From. Values grow
 * upward, with range.From at the bottom (y equal to height). The DPI factor is measured once and
 * cached.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace RobotStudio.UI.DataRecorder
{
	static class ChartUtils
	{
		public static double GetNextGridSize(double value)
		{
			int fac;
			return GetNextGridSize(value, out fac);
		}

		/// <summary>
		/// Returns the smallest step of the form 1, 2 or 5 times a power of ten that is at least
		/// value. Example: 0.3 gives div 1 and fraction 0.3, so 0.5. factor is 10, 5 or 2 for steps
		/// of div, div/2 and div/5.
		/// </summary>
		public static double GetNextGridSize(double value, out int factor)
		{
			double div = Math.Pow(10, Math.Ceiling(Math.Log10(value)));
			double fraction = value / div;
			if (fraction >= 0.5)
			{
				factor = 10;
				return div;
			}
			if (fraction >= 0.2)
			{
				factor = 5;
				return div * 0.5;
			}
			factor = 2;
			return div * 0.2;
		}

		public static double TimeToPos(double time, VmRange timeSpan, double width)
		{
			double scale = width / timeSpan.Length;
			return (time - timeSpan.From) * scale;
		}

		public static double PosToTime(double pos, VmRange timeSpan, double width)
		{
			double scale = width / timeSpan.Length;
			return pos / scale + timeSpan.From;
		}

		public static double ValueToPos(double value, VmRange range, double height)
		{
			double scale = height / range.Length;
			// Y is flipped. Example: range 0–10 and height 200 map 10 to 0 and 0 to 200.
			return height - (value - range.From) * scale;
		}

		public static double PosToValue(double pos, VmRange range, double height)
		{
			double scale = height / range.Length;
			return (height - pos) / scale + range.From;
		}

		public static bool IsEqualSize(FrameworkElement elem, Size sz)
		{
			return Math.Abs(elem.ActualWidth - sz.Width) < 0.00001 && Math.Abs(elem.ActualHeight - sz.Height) < 0.00001;
		}

		public static PresentationSource PresentationSource { get; set; }

		private static double? _dpi;
		/// <summary>
		/// Measured from a temporary HwndSource as 1/M11 (about 0.667 at 150% scaling). Values
		/// within 0.0001 of 1 become exactly 1 so the snap helpers take their simple path.
		/// </summary>
		public static double RelDPI
		{
			get
			{
				if (!_dpi.HasValue)
				{
					using (var hs = new HwndSource(new HwndSourceParameters("")))
					{
						var m = hs.CompositionTarget.TransformToDevice;
						double d = 1.0 / m.M11;
						if (Math.Abs(d - 1) > 0.0001)
							_dpi = d;
						else
							_dpi = 1.0;
					}
				}
				return _dpi.Value;
			}
		}

		/// <summary>
		/// Puts a coordinate at the center of a device pixel by dividing into device units,
		/// flooring and adding 0.5. Example at factor 1: 12.7 gives 12.5.
		/// </summary>
		public static double SnapPos(double p)
		{
			double dpi = RelDPI;
			if (dpi == 1)
				return Math.Floor(p) + 0.5;
			return (Math.Floor(p / dpi) + 0.5) * dpi;
		}

		public static Point SnapPoint(Point p)
		{
			double dpi = RelDPI;
			if (dpi == 1)
				return new Point(Math.Floor(p.X) + 0.5, Math.Floor(p.Y) + 0.5);
			p = new Point(p.X / dpi, p.Y / dpi);
			p = new Point(Math.Floor(p.X) + 0.5, Math.Floor(p.Y) + 0.5);
			p = new Point(p.X * dpi, p.Y * dpi);
			return p;
		}
	}
}
