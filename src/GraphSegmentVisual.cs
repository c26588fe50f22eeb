/*
 * Draws one horizontal slice of a chart as a cached visual: each visible analog signal's points
 * over a time range, as a polyline with optional square markers. Update sets the clip and the time
 * range, then redraws. After that, GraphHitTest, IsComplete, LeftRange and RightRange describe
 * that drawing. Each signal's frozen geometry is kept so hit tests can check a point against every
 * stroke. SetOffset moves the slice sideways without redrawing.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace RobotStudio.UI.DataRecorder
{
	public class GraphSegmentVisual : ContainerVisual
	{
		public GraphSegmentVisual(double pxWidth, VmRoot root)
		{
			_pxWidth = pxWidth;
			_root = root;

			this.CacheMode = new BitmapCache();

			// Must not use ContainerVisual.Children.Count, not drawn yet
			_drawingVisual = new DrawingVisual();
			this.Children.Add(_drawingVisual);
		}

		/// <summary>
		/// h is the segment height in pixels. The clip reaches half a pixel past the width, so
		/// content lying exactly on the right edge is still drawn.
		/// </summary>
		public void Update(VmRange ts, double h)
		{
			// Make sure negative offsets do not render to content above us - AND clear all background!
			this.Clip = new RectangleGeometry(new Rect(0, 0, _pxWidth + 0.5, h));
			_drawingVisual.Clip = new RectangleGeometry(new Rect(0, 0, _pxWidth + 0.5, h));

			_timeSpan = ts;

			RenderGraph(_drawingVisual, h);
		}

		#region Fields

		private DrawingVisual _drawingVisual;

		private VmRange _timeSpan;

		private double _pxWidth;

		private VmRoot _root;

		Dictionary<VmAnalogSignal, StreamGeometry> _signalGeometries = new Dictionary<VmAnalogSignal, StreamGeometry>();

		/// <summary>
		/// This pen has no brush and is used only for StrokeContains. Its width of 5 gives a hit
		/// tolerance of about 2.5 pixels on each side of a line.
		/// </summary>
		Pen _hitTestPen = new Pen(null, 5);

		#endregion Fields

		#region Properties

		public VmRange TimeSpan
		{
			get { return _timeSpan; }
		}

		public bool IsComplete { get; private set; }

		public VmRange LeftRange { get; private set; }

		public VmRange RightRange { get; private set; }

		/// <summary>
		/// Returns the first signal, in dictionary order, whose stroke lies within the pen band
		/// around p. Returns null if none does, or if Update has not yet run.
		/// </summary>
		public VmAnalogSignal GraphHitTest(Point p)
		{
			foreach (KeyValuePair<VmAnalogSignal, StreamGeometry> kv in _signalGeometries)
			{
				if (kv.Value.StrokeContains(_hitTestPen, p))
				{
					return kv.Key;
				}
			}
			return null;
		}

		#endregion Properties

		#region Rendering

		private void RenderGraph(DrawingVisual dv, double h)
		{
			double w = _pxWidth;

			// IsComplete starts true. It is cleared when a visible signal has fewer than two
			// points, or when its points do not cover the whole time range.
			IsComplete = true;

			_signalGeometries.Clear();

			using (DrawingContext dc = dv.RenderOpen())
			{
				// Render analog signals
				double min = double.PositiveInfinity;
				double max = double.NegativeInfinity;
				double rightMin = double.PositiveInfinity;
				double rightMax = double.NegativeInfinity;

				foreach (VmAnalogSignal a in _root.AnalogSignals)
				{
					if (!a.Visible) { continue; }

					double toTime = Math.Min(_root.Duration, _timeSpan.To);

					PointData pd = a.PointSource.GetPoints(_timeSpan.From, toTime);
					List<Point> pa = pd.Points;
					if (pa.Count < 2)
					{
						// must have at least two points to render anything
						IsComplete = false;
						continue;
					}

					if (pa[0].X > _timeSpan.From ||
						pa[pa.Count - 1].X < _timeSpan.To)
					{
						IsComplete = false;
					}

					// Time maps to x as (t - From) * w / length, and a value maps to y from the
					// bottom. For example, w 200 and range 10 to 20 s put t = 15 at x 100. With h
					// 100 and axis 0 to 50, v = 25 lands at y 50.
					double pxPerSec = w / _timeSpan.Length;
					double pxPerUnit = h / a.Axis.Range.Length;

					// Each SI value is converted to the active unit, then scaled and biased. It is
					// then collected into the min/max of whichever axis the signal uses.
					double v = a.Quantity.ActiveMeasuringUnit.ConvertFromSI(pa[0].Y) * a.Scale + a.Bias;

					if (a.Axis == _root.RightAxis)
					{
						if (v < rightMin) { rightMin = v; }
						if (v > rightMax) { rightMax = v; }
					}
					else
					{
						if (v < min) { min = v; }
						if (v > max) { max = v; }
					}

					Point p = new Point((pa[0].X - _timeSpan.From) * pxPerSec,
						h - (v - a.Axis.Range.From) * pxPerUnit);
					p = ChartUtils.SnapPoint(p);

					Point prevP = p;

					List<Point> stencil = new List<Point>(pa.Count - 1);

					for (int i = 1; i < pa.Count; i++)
					{
						double v1 = a.Quantity.ActiveMeasuringUnit.ConvertFromSI(pa[i].Y);
						v1 = v1 * a.Scale + a.Bias;

						if (a.Axis == _root.RightAxis)
						{
							if (v1 < rightMin) { rightMin = v1; }
							if (v1 > rightMax) { rightMax = v1; }
							if (a.Discrete)
							{
								double v0 = a.Quantity.ActiveMeasuringUnit.ConvertFromSI(pa[i - 1].Y);
								v0 = v0 * a.Scale + a.Bias;
								if (v0 < rightMin) { rightMin = v0; }
								if (v0 > rightMax) { rightMax = v0; }
							}
						}
						else
						{
							if (v1 < min) { min = v1; }
							if (v1 > max) { max = v1; }
							if (a.Discrete)
							{
								double v0 = a.Quantity.ActiveMeasuringUnit.ConvertFromSI(pa[i - 1].Y);
								v0 = v0 * a.Scale + a.Bias;
								if (v0 < min) { min = v0; }
								if (v0 > max) { max = v0; }
							}
						}

						Point p1 = new Point((pa[i].X - _timeSpan.From) * pxPerSec,
							h - (v1 - a.Axis.Range.From) * pxPerUnit);
						p1 = ChartUtils.SnapPoint(p1);

						// Optimize stencil: If same point or less than a full pixel apart, skip 
						//                   as long as this isn't endpoint and more is generated
						if (i < pa.Count - 2 && stencil.Count > 1)
						{
							if (!a.Discrete && (p1 - prevP).LengthSquared < 2)
							{
								continue;
							}
						}

						// Write stencil for discrete mode
						if (a.Discrete)
						{
							// Discrete signals draw steps. For example, prevP (10,40) and p1
							// (20,30) add (20,40) and then (20,30).
							stencil.Add(new Point(p1.X, prevP.Y));
						}

						// Write to stencil
						stencil.Add(p1);
						prevP = p1;
					}

					StreamGeometry sg = new StreamGeometry();
					using (StreamGeometryContext sgc = sg.Open())
					{
						// The figure starts at the first sample, which is not in the stencil. It
						// is open and unfilled.
						sgc.BeginFigure(p, false /* is filled */, false /* is closed */);
						sgc.PolyLineTo(stencil, true /* is stroked */, false /* is smooth join */);
					}

					sg.Freeze();
					_signalGeometries.Add(a, sg);

					// A selected signal is stroked 3 wide; others use ChartUtils.RelDPI.
					dc.DrawGeometry(null, new Pen(a.Brush,
						a.IsSelected ? 3 : ChartUtils.RelDPI), sg);

					if (_root.ShowLineMarkers)
					{
						const double markerSize = 3;
						// The figure's start point is not in the stencil; it takes the first place.
						stencil.Insert(0, p);
						for (int i = 0; i < stencil.Count; i++)
						{
							// First or last points that the point source marks as generated get no
							// marker.
							if (pd.FirstPointGenerated && i == 0) { continue; }
							if (pd.LastPointGenerated && i == stencil.Count - 1) { continue; }
							Point p1 = stencil[i];
							dc.DrawRectangle(a.Brush, null, 
								new Rect(p1.X - markerSize, p1.Y - markerSize, 
								markerSize * 2, markerSize * 2));
						}
					}
				}

				// A range stays null when no visible signal on that axis added a value.
				this.LeftRange = double.IsPositiveInfinity(min) || double.IsNegativeInfinity(max) ? null :
					new VmRange(min, max);

				this.RightRange = double.IsPositiveInfinity(rightMin) || double.IsNegativeInfinity(rightMax) ? null :
					new VmRange(rightMin, rightMax);
			}
		}


#endregion

		internal void SetOffset(double offs)
		{
			// Only the visual's horizontal offset changes; the drawing content is not rebuilt.
			this.Offset = new Vector(offs, 0);
		}
	}
}
