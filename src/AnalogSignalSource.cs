using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;

namespace RobotStudio.UI.DataRecorder
{
	public class PointData
	{
		public List<Point> Points;
		public bool FirstPointGenerated;
		public bool LastPointGenerated;
	}

	/// <summary>
	/// Samples of one signal as (time, value) points, either loaded from the data store or appended
	/// live; lookups assume they are sorted by time.
	/// </summary>
	public class AnalogSignalSource
	{
		private VmRoot _root;
		private int _signalId;
		private List<Point> _points;

		public AnalogSignalSource(VmRoot root, int signalId, bool live)
		{
			_root = root;
			_signalId = signalId;
			if (live)
			{
				_points = new List<Point>();
			}
			else
			{
				_points = (from i in _root.DataStore.GetNumberLogItemsBySignal(signalId)
						   select new Point(i.Time, i.Value)).ToList();
			}
		}

		public int SignalId
		{
			get { return _signalId; }
		}

		public void AddLivePoint(Point p)
		{
			_points.Add(p);
		}

		public PointData GetPoints(double startTime, double endTime)
		{
			var result = new PointData();
			result.Points = new List<Point>(100);
			if (_points.Count == 0)
				return result;
			int ind = 0;

			// Coarse scan in steps of 20, then a linear search from one step back, so lookup costs
			// about n/20 plus 20 comparisons.
			const int skip = 20; // skip this nr of points to find the approximate value where time comes in the interval.
			// skip 20 points at a time, which is useful to increase performance with huge datasets
			for (int i = 0; i < _points.Count; i += skip)
			{
				if (_points[i].X > startTime)
				{
					ind = i - skip;
					break;
				}
			}
			// fix range issues
			if (ind < 0) { ind = 0; }
			// find the exact index
			while (ind < _points.Count && _points[ind].X <= startTime) { ind++; }
			// Every point lies at or before the start, so the last value is extended flat over the
			// range and both ends are marked generated.
			if (ind == _points.Count)
			{
				// No points in visible range.
				// Just copy last point then.
				var p = _points[_points.Count - 1];
				result.Points.Add(p);
				result.Points.Add(new Point(endTime, p.Y));
				result.FirstPointGenerated = true;
				result.LastPointGenerated = true;
				return result;
			}

			// Include point before visible time span, to have something
			// to grab on to in partial chart rendering.
			ind--;
			if (ind < 0)
				ind = 0;

			for (int i = ind; i < _points.Count; i++)
			{
				result.Points.Add(_points[i]);
				// The first point beyond endTime is kept too, so the curve reaches the right edge.
				if (_points[i].X > endTime)
					break;
			}
			if (result.Points.Count > 0)
			{
				var last = result.Points[result.Points.Count - 1];
				if (last.X < endTime)
				{
					// Include point after visible time span.
					result.Points.Add(new Point(endTime, last.Y));
					result.LastPointGenerated = true;
				}
			}
			return result;
		}

		public VmRange GetMinMax()
		{
			// Empty signal gives 0 to 0.
			if (!_points.Any())
				return new VmRange(0, 0);
			
			double min = _points.Min(p => p.Y);
			double max = _points.Max(p => p.Y);
			return new VmRange(min, max);
		}
	}
}
