/*
 * Draws analog signals as a row of segment visuals, each 100 px wide and covering one slice of the
 * bound VmRoot's TimeSpan. It follows the DataContext root, its two axes, its signal collection
 * and each signal's properties. Changes that alter the pixel scale or the look of the lines call
 * Rebuild, which discards and recreates every segment. A pan that keeps the span length, or new
 * live data, calls Translate, which moves the existing segments and fills any gaps. Mouse handlers
 * pan, zoom or select by writing the root's TimeSpan and SelectedSignal, and those writes come
 * back through the property-change handlers. Both build paths end in UpdateValueRange, which may
 * reset the axis ranges and rebuild again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections.Specialized;
using ABB.Robotics.RobotStudio;
using System.Linq;
using System.ComponentModel;

namespace RobotStudio.UI.DataRecorder
{
	public class AnalogSignalGraph : FrameworkElement
	{
		/// <summary>
		/// Segment visuals exposed through VisualChildrenCount and GetVisualChild; every loop casts
		/// each entry to GraphSegmentVisual.
		/// </summary>
		VisualCollection _children;
		VmRoot _root;
		VmRange _fullTimeSpan;
		/// <summary>
		/// Root TimeSpan as of the last Rebuild or Translate. _root_PropertyChanged compares its
		/// length with the new span to choose between the two. It stays null until the first
		/// Rebuild at a nonzero width.
		/// </summary>
		VmRange _visibleTimeSpan;
		/// <summary>
		/// Segment time length is this width divided by the current pixels-per-second scale.
		/// </summary>
		const double _segmentPxWidth = 100;
		/// <summary>
		/// Snapshot of the signals that were subscribed, so the handlers can be detached from
		/// exactly those signals after the live collection has changed.
		/// </summary>
		List<VmAnalogSignal> _subscribedSignals;
		bool _isPanning;
		bool _isZooming;
		/// <summary>
		/// Drag state: the X at press time, the X of the previous move event (which gives the zoom
		/// direction), and the span at press time that a pan offsets.
		/// </summary>
		double _startPos;
		double _lastPos;
		VmRange _startTimeSpan;

		public AnalogSignalGraph()
		{
			_children = new VisualCollection(this);
			DataContextChanged += AnalogSignalGraph_DataContextChanged;
			// A new width changes the pixel scale, so the segments are recreated rather than
			// moved.
			SizeChanged += (s, e) => Rebuild();
			// Needed so the Focus calls in the button handlers can take keyboard focus.
			Focusable = true;
			UseLayoutRounding = true;
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Focus();
			var p = e.GetPosition(this);
			// Only the first segment whose 100 px band holds the click decides. If it finds no
			// signal at the local point, the break falls through to clearing the selection and
			// starting a drag.
			foreach (GraphSegmentVisual child in _children)
			{
				double ofs = child.Offset.X;
				if (p.X >= ofs && p.X <= ofs + _segmentPxWidth)
				{
					var signal = child.GraphHitTest(new Point(p.X - ofs, p.Y));
					if (signal == null)
						break;
					_root.SelectedSignal = signal;
					return;
				}
			}
			_root.SelectedSignal = null;
			// Ctrl held starts a zoom drag; otherwise a pan drag starts with a hand cursor.
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				_isZooming = true;
			}
			else
			{
				Mouse.OverrideCursor = Cursors.Hand;
				_isPanning = true;
			}
			_startPos = e.GetPosition(this).X;
			_lastPos = _startPos;
			_startTimeSpan = _root.TimeSpan;
			// Capture keeps move and release events coming while the pointer is outside the
			// element.
			CaptureMouse();
		}

		protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Focus();
			// The right button only starts a Ctrl zoom drag. Without Ctrl it does nothing beyond
			// taking focus.
			if (!(DataContext is VmRoot))
				return;
			if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
			{
				_isZooming = true;
				_startPos = e.GetPosition(this).X;
				_lastPos = _startPos;
				_startTimeSpan = _root.TimeSpan;
				CaptureMouse();
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			// Either button's release ends both drag modes and restores the cursor.
			_isPanning = false;
			_isZooming = false;
			ReleaseMouseCapture();
			Mouse.OverrideCursor = null;
		}

		protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseRightButtonUp(e);
			_isPanning = false;
			_isZooming = false;
			ReleaseMouseCapture();
			Mouse.OverrideCursor = null;
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			base.OnPreviewMouseMove(e);
			if (!_isPanning && !_isZooming)
				e.Handled = false;
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			e.Handled = false;
			var vm = DataContext as VmRoot;
			if (_isPanning)
			{
				// The pixel drag is converted to time using the scale at press time. For example,
				// at 500 px over 0–10 s (50 px/s), dragging left by 100 px gives 2 s and a new
				// span of 2–12. The upper clamp runs after the lower one, so it wins when both
				// apply.
				double ofs = _startPos - e.GetPosition(this).X;
				double p = ActualWidth / _startTimeSpan.Length;
				double t = ofs / p;
				double newTime = _startTimeSpan.From + t;
				if (vm != null)
				{
					if (newTime < 0)
						newTime = 0;
					if (newTime + _startTimeSpan.Length > vm.PaddedDuration)
						newTime = vm.PaddedDuration - _startTimeSpan.Length;
				}
				_root.TimeSpan = new VmRange(newTime, newTime + _startTimeSpan.Length);
			}
			else if (_isZooming)
			{
				double pos = e.GetPosition(this).X;
				// Only the sign of the movement matters. A move to the right gives -1, which
				// shrinks the span by 1.02 per event around the press position (zoom in); no
				// movement leaves it unchanged.
				double dir = -Math.Sign(pos - _lastPos);
				_lastPos = pos;
				Zoom(dir, _startPos, 1.02);
			}
			else if (vm != null && vm.MouseCrossHairs)
			{
				// Transient guidelines are replaced on every move. The vertical line is added only
				// inside the time span, and the horizontal line only inside the left axis range.
				vm.RemoveTransientGuidelines();

				var pos = e.GetPosition(this);
				// Do hittesting againt grid.
				// Only generate transient guidelines.
				double time = ChartUtils.PosToTime(pos.X, _root.TimeSpan, ActualWidth);
				if (vm.TimeSpan.Contains(time))
				{
					vm.VerticalGuideLines.Add(new VmVerticalGuideLine(vm, time));
				}
				double val = ChartUtils.PosToValue(pos.Y, vm.LeftAxis.Range, ActualHeight);
				if (vm.LeftAxis.Range.Contains(val))
				{
					vm.HorizontalGuideLines.Add(new VmHorizontalGuideLine(vm, vm.LeftAxis, val, true));
				}
			}
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			var vm = DataContext as VmRoot;
			if (vm != null && vm.MouseCrossHairs)
			{
				vm.RemoveTransientGuidelines();
			}
		}

		protected override void OnMouseWheel(MouseWheelEventArgs e)
		{
			base.OnMouseWheel(e);
			// Positive wheel delta gives -1, so the span is divided by 1.1 around the pointer.
			double dir = -Math.Sign(e.Delta);
			Zoom(dir, e.GetPosition(this).X, 1.1);
		}

		/// <summary>
		/// Keeps the time under mousePos at the same fraction of the span. Example: span 0–10,
		/// pointer at 25% gives mouseTime 2.5; with dir -1 and pow 1.1 the new length is 9.09 and
		/// From is 2.5 − 2.27 = 0.23. Length is floored at 0.1 but, unlike panning, not clamped to
		/// the data.
		/// </summary>
		void Zoom(double dir, double mousePos, double pow)
		{
			if (!(DataContext is VmRoot))
				return;
			var oldSpan = _root.TimeSpan;
			double mouseTime = ChartUtils.PosToTime(mousePos, oldSpan, ActualWidth);
			double p = (mouseTime - oldSpan.From) / oldSpan.Length;

			double newLen = oldSpan.Length * Math.Pow(pow, dir);
			if (newLen < 0.1)
				newLen = 0.1;
			double newFrom = mouseTime - newLen * p;

			_root.TimeSpan = new VmRange(newFrom, newFrom + newLen);
		}

		protected override void OnRender(DrawingContext dc)
		{
			// Transparent fill makes the whole area hit-testable, so mouse events arrive where no
			// segment draws.
			dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth, ActualHeight));
		}

		private void AnalogSignalGraph_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Detaches through _root, which still holds the previous root at this point.
			if (e.OldValue is VmRoot)
			{
				_root.PropertyChanged -= _root_PropertyChanged;
				_root.AnalogSignals.CollectionChanged -= AnalogSignals_CollectionChanged;
				_root.LeftAxis.PropertyChanged -= Axis_PropertyChanged;
				_root.RightAxis.PropertyChanged -= Axis_PropertyChanged;
				_root.LiveDataAdded -= _root_LiveDataAdded;
				foreach (var sig in _subscribedSignals)
				{
					sig.PropertyChanged -= AnalogSignal_PropertyChanged;
				}
			}
			_root = e.NewValue as VmRoot;
			if (_root != null)
			{
				_root.PropertyChanged += _root_PropertyChanged;
				_root.AnalogSignals.CollectionChanged += AnalogSignals_CollectionChanged;
				_root.LeftAxis.PropertyChanged += Axis_PropertyChanged;
				_root.RightAxis.PropertyChanged += Axis_PropertyChanged;
				_root.LiveDataAdded += _root_LiveDataAdded;
				_subscribedSignals = new List<VmAnalogSignal>(_root.AnalogSignals);
				foreach (var sig in _root.AnalogSignals)
				{
					sig.PropertyChanged += AnalogSignal_PropertyChanged;
				}
			}
			// Runs even when the new context isn't a VmRoot, which clears all segments.
			Rebuild();
		}

		private void _root_LiveDataAdded(object sender, EventArgs e)
		{
			// Live data only moves and extends the segments; Translate refreshes those not yet
			// complete and adds segments as the padded duration grows.
			Translate();
		}

		private void AnalogSignals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Any collection change re-subscribes the whole list instead of using the event's
			// added and removed items.
			foreach (var sig in _subscribedSignals)
			{
				sig.PropertyChanged -= AnalogSignal_PropertyChanged;
			}
			_subscribedSignals = new List<VmAnalogSignal>(_root.AnalogSignals);
			foreach (var sig in _subscribedSignals)
			{
				sig.PropertyChanged += AnalogSignal_PropertyChanged;
			}
			Rebuild();
		}

		private void Axis_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Also fires when UpdateValueRange writes a new axis range.
				case "Range":
					Rebuild();
					break;
			}
		}

		private void AnalogSignal_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Properties that change how lines are drawn or which axis scales them.
				case "Visible":
				case "IsSelected":
				case "Brush":
				case "Scale":
				case "Bias":
				case "Axis":
					Rebuild();
					break;
			}
		}

		private void _root_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "TimeSpan")
			{
				// A change in length changes the pixel scale, so segments must be redrawn; the
				// same length is a pan and existing segments can just be moved. Before the first
				// build with a width there is nothing to move.
				if (_visibleTimeSpan == null || Math.Abs(_root.TimeSpan.Length - _visibleTimeSpan.Length) > 0.00001)
				{
					Rebuild();
				}
				else
				{
					// Don't trigger two rebuilds in a row.
					Translate();
				}
			}
			else if (e.PropertyName == "AutoScale" || e.PropertyName == "ShowLineMarkers")
			{

				Rebuild();
			}
		}

		private void Translate()
		{
			// Keeps the segments that overlap both the visible span and 0..PaddedDuration, and
			// moves each one to its new pixel offset. It deletes the rest, then adds 100 px
			// segments to the right and then to the left of the kept block until the data span is
			// covered.
			_visibleTimeSpan = _root.TimeSpan;
			var dataSpan = VmRange.Intersect(_visibleTimeSpan, new VmRange(0, _root.PaddedDuration));
			// With no overlap there is nothing to draw, and the axis ranges are left as they are.
			if (dataSpan == null)
			{
				_children.Clear();
				return;
			}
			double scale = ActualWidth / _visibleTimeSpan.Length;

			// The bounds start reversed (left at the right end, right at the left end), so the
			// first kept segment sets both.
			double fromToGenerate = dataSpan.To;
			double toToGenerate = dataSpan.From;
			// Translate existing.
			var removed = new List<GraphSegmentVisual>();
			foreach (GraphSegmentVisual child in _children)
			{
				var ts = child.TimeSpan;
				if (ts.From < dataSpan.To && ts.To > dataSpan.From)
				{
					// Segments not marked complete are updated again over their own time span.
					if (!child.IsComplete)
						child.Update(child.TimeSpan, ActualHeight);
					if (ts.From < fromToGenerate)
						fromToGenerate = ts.From;
					if (ts.To > toToGenerate)
						toToGenerate = ts.To;

					var ofs = ts.From - _visibleTimeSpan.From;
					child.SetOffset(ofs * scale);
				}
				else
					removed.Add(child);
			}
			// Remove out of bounds.
			foreach (var r in removed)
			{
				_children.Remove(r);
			}
			// Generate missing visuals.
			while (toToGenerate < dataSpan.To)
			{
				var vis = new GraphSegmentVisual(_segmentPxWidth, _root);
				double tsLen = _segmentPxWidth / scale;
				var ts = new VmRange(toToGenerate, toToGenerate + tsLen);
				var ofs = ts.From - _visibleTimeSpan.From;

				vis.Update(ts, ActualHeight);
				vis.SetOffset(ofs * scale);
				toToGenerate = ts.To;

				_children.Add(vis);
			}
			while (fromToGenerate > dataSpan.From)
			{
				var vis = new GraphSegmentVisual(_segmentPxWidth, _root);
				double tsLen = _segmentPxWidth / scale;
				var ts = new VmRange(fromToGenerate - tsLen, fromToGenerate);
				var ofs = ts.From - _visibleTimeSpan.From;

				vis.Update(ts, ActualHeight);
				vis.SetOffset(ofs * scale);
				fromToGenerate = ts.From;

				_children.Add(vis);
			}
			UpdateValueRange();
		}

		/// <summary>
		/// Lays out segments from the visible start at offsets 0, 100, 200 px and so on. Unlike
		/// Translate, it does not limit them to the data duration. A zero width returns after
		/// clearing and leaves _visibleTimeSpan as it was.
		/// </summary>
		private void Rebuild()
		{
			if (_root == null)
			{
				_children.Clear();
				return;
			}
			_children.Clear();
			if (ActualWidth == 0)
				return;
			_visibleTimeSpan = _root.TimeSpan;
			double scale = ActualWidth / _visibleTimeSpan.Length;
			// One segment more than fills the width, for example 450 px gives 5 + 1 = 6 segments
			// covering 600 px.
			int visibleSegments = (int)Math.Ceiling(ActualWidth / _segmentPxWidth) + 1;
			double tsLen = _segmentPxWidth / scale;
			_fullTimeSpan = new VmRange(
				_visibleTimeSpan.From,
				_visibleTimeSpan.From + tsLen * visibleSegments);

			double height = ActualHeight;

			for (int i = 0; i < visibleSegments; i++)
			{
				var vis = new GraphSegmentVisual(_segmentPxWidth, _root);
				vis.Update(
					new VmRange(
						_fullTimeSpan.From + tsLen * i,
						_fullTimeSpan.From + tsLen * (i + 1)),
					height);
				vis.SetOffset(_segmentPxWidth * i);
				_children.Add(vis);
			}
			UpdateValueRange();
		}

		private void UpdateValueRange()
		{
			// Axis ranges are derived from the drawn data only when AutoScale is on.
			if (!_root.AutoScale)
				return;
			VmRange leftRange = null;
			VmRange rightRange = null;
			foreach (GraphSegmentVisual vis in _children)
			{
				// Unions the per-segment ranges and skips segments that report none.
				if (leftRange == null)
				{
					// The accumulator is a copy, so later Add calls leave the segment's own range
					// as it was drawn.
					leftRange = vis.LeftRange == null ? null : new VmRange(vis.LeftRange.From, vis.LeftRange.To);
				}
				else if (vis.LeftRange != null)
					leftRange.Add(vis.LeftRange);
				if (rightRange == null)
				{
					rightRange = vis.RightRange == null ? null : new VmRange(vis.RightRange.From, vis.RightRange.To);
				}
				else if (vis.RightRange != null)
					rightRange.Add(vis.RightRange);
			}
			// Fallback range when no segment reported any data.
			if (leftRange == null)
				leftRange = new VmRange(0, 1.05);
			if (rightRange == null)
				rightRange = new VmRange(0, 1.05);
			var leftSignals = _root.LeftAxisSignals;
			// If the visible data spans less than 10% of these signals' whole min–max in display
			// units, it widens to that 10% around its center. Example: min–max 0–200 and visible
			// 50–55 give length 5 < 20, so the range becomes 42.5–62.5.
			if (leftSignals.Any())
			{
				double min = leftSignals.Min(s => s.Quantity.ActiveMeasuringUnit.ConvertFromSI(s.MinMax.From));
				double length = leftSignals.Max(s => s.Quantity.ActiveMeasuringUnit.ConvertFromSI(s.MinMax.To)) - min;
				if (leftRange.Length < 0.1 * length)
				{
					double center = leftRange.From + leftRange.Length / 2;
					leftRange = new VmRange(center - 0.1 * length / 2, center + 0.1 * length / 2);
				}
			}
			var rightSignals = _root.RightAxisSignals;
			if (rightSignals.Any())
			{
				double min = rightSignals.Min(s => s.Quantity.ActiveMeasuringUnit.ConvertFromSI(s.MinMax.From));
				double length = rightSignals.Max(s => s.Quantity.ActiveMeasuringUnit.ConvertFromSI(s.MinMax.To)) - min;
				if (rightRange.Length < 0.1 * length)
				{
					double center = rightRange.From + rightRange.Length / 2;
					rightRange = new VmRange(center - 0.1 * length / 2, center + 0.1 * length / 2);
				}
			}
			// Absolute minimum height of 0.05, padded equally on each side.
			if (leftRange.Length < 0.05)
				leftRange = new VmRange(leftRange.From - 0.025, leftRange.To + 0.025);
			if (rightRange.Length < 0.05)
				rightRange = new VmRange(rightRange.From - 0.025, rightRange.To + 0.025);
			// Hysteresis: an axis resets only when data leaves its range or leaves more than a
			// fifth of the data length unused at an end, and the new range gets a 5% margin.
			// Example: data 0–10 on axis -0.5–10.5 stays; data growing to 12 gives -0.6–12.6.
			bool autoRange = false;
			if (leftRange.From < _root.LeftAxis.Range.From
				|| leftRange.From > _root.LeftAxis.Range.From + leftRange.Length / 5
				|| leftRange.To > _root.LeftAxis.Range.To
				|| leftRange.To < _root.LeftAxis.Range.To - leftRange.Length / 5)
			{
				leftRange = new VmRange(leftRange.From - leftRange.Length / 20, leftRange.To + leftRange.Length / 20);
				_root.LeftAxis.Range = leftRange;
				autoRange = true;
			}
			if (rightRange.From < _root.RightAxis.Range.From
				|| rightRange.From > _root.RightAxis.Range.From + rightRange.Length / 5
				|| rightRange.To > _root.RightAxis.Range.To
				|| rightRange.To < _root.RightAxis.Range.To - rightRange.Length / 5)
			{
				rightRange = new VmRange(rightRange.From - rightRange.Length / 20, rightRange.To + rightRange.Length / 20);
				_root.RightAxis.Range = rightRange;
				autoRange = true;
			}
			// Segments were drawn against the old axis ranges, so they are rebuilt.
			if (autoRange)
				Rebuild();
		}

		protected override int VisualChildrenCount
		{
			get { return _children.Count; }
		}

		protected override Visual GetVisualChild(int index)
		{
			// Required by the WPF visual tree together with VisualChildrenCount.
			if (index < 0 || index >= _children.Count)
			{
				throw new ArgumentOutOfRangeException();
			}
			return _children[index];
		}
	}
}
