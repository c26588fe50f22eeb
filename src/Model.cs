using ABB.Robotics;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Controllers;
using ABB.Robotics.RobotStudio.Stations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RobotStudio.UI.DataRecorder
{
    /// <summary>
    /// View model for one analog signal. Scale, Bias, Axis and MinMax are per signal, and when
    /// ShowWaterMark is on, MinMax is also drawn as two guide lines in the owner's
    /// HorizontalGuideLines.
    /// </summary>
    public class VmAnalogSignal : VmSignal
    {
        private VmRange _minMax = new VmRange(0, 0);
        private double _scale = 1.0;
        private VmAxis _axis;
        private Quantity _quantity;
        private bool _showWaterMark, _discrete;
        private VmHorizontalGuideLine _minGuide, _maxGuide;
        private double _bias;

        public VmAnalogSignal(VmRoot owner,
            string name, string displayUrl, string tag, string url,
            AnalogSignalSource pointSource, BuiltinQuantity quantity, bool discrete, VmAxis axis)
            : base(owner, name, displayUrl, tag, url, pointSource.SignalId)
        {
            this.PointSource = pointSource;
            this._axis = axis;
            this._quantity = Quantity.GetBuiltinQuantity(quantity);
            this._discrete = discrete;
        }

        public AnalogSignalSource PointSource { get; private set; }

        public override string SignalType
        {
            get { return Resources.SignalTypeAnalog; }
        }

        public VmAxis Axis
        {
            get { return _axis; }
            set
            {
                // Only a different axis instance counts as a change. The owner then regroups its
                // left/right signals, because the signal may now belong to the other side.
                if (!object.ReferenceEquals(this._axis, value))
                {
                    this._axis = value;
                    this.RaisePropertyChanged("Axis");
                    this.Owner.UpdateLeftRightSignals();
                    // A watermark keeps the axis it was built with, so it is rebuilt on the new one.
                    if (_showWaterMark)
                    {
                        RemoveWatermarks();
                        ShowWaterMarks();
                    }
                }
            }
        }

        public double Scale
        {
            get { return this._scale; }
            set
            {
                // The comparison is exact, so assigning the same value raises no notification.
                if (this._scale != value)
                {
                    this._scale = value;
                    this.RaisePropertyChanged("Scale");
                }
            }
        }

        public double Bias
        {
            get { return this._bias; }
            set 
            { 
                if (_bias != value)
                {
                    _bias = value;
                    RaisePropertyChanged("Bias");
                }
            }
        }

        public bool Discrete { get { return _discrete; } }

        public override string Unit
        {
            get { return this._quantity.ActiveMeasuringUnit.DisplayName; }
        }

        public Quantity Quantity { get { return _quantity; } }

        public VmRange MinMax
        {
            get
            {
                return this._minMax;
            }
            set
            {
                // There is no equality check, so every assignment notifies, including DisplayMin
                // and DisplayMax, which are derived from this range.
                this._minMax = value;
                this.RaisePropertyChanged("MinMax");
                this.RaisePropertyChanged("DisplayMin");
                this.RaisePropertyChanged("DisplayMax");
                // A guide line keeps the value it was built with, so the watermarks must be
                // rebuilt to follow the new range.
                if (_showWaterMark)
                {
                    // Remove before showing again; otherwise the old pair would stay in the
                    // owner's list next to the new pair.
                    RemoveWatermarks();
                    ShowWaterMarks();
                }
            }
        }

        public override Brush Brush
        {
            get
            {
                return base.Brush;
            }
            set
            {
                // A watermark's Pen is created from the brush at construction, so only rebuilding
                // picks up the new colour.
                base.Brush = value;
                if (_showWaterMark)
                {
                    RemoveWatermarks();
                    ShowWaterMarks();
                }
            }
        }

        public string DisplayMin
        {
            // The string is computed on every read, converted from the stored SI value into the
            // active measuring unit.
            get { return this._quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString(this._minMax.From); }
        }

        public string DisplayMax
        {
            get { return this._quantity.ActiveMeasuringUnit.ConvertFromSIToDisplayString(this._minMax.To); }
        }

        public bool ShowWaterMark
        {
            get { return _showWaterMark; }
            set
            {
                if (_showWaterMark != value)
                {
                    _showWaterMark = value;
                    // Add or remove the pair before notifying, so listeners already see the
                    // matching guide lines.
                    if (_showWaterMark)
                        ShowWaterMarks();
                    else
                        RemoveWatermarks();

                    RaisePropertyChanged("ShowWaterMark");
                }
            }
        }

        private void RemoveWatermarks()
        {
            Owner.HorizontalGuideLines.Remove(_minGuide);
            Owner.HorizontalGuideLines.Remove(_maxGuide);
            _minGuide = null;
            _maxGuide = null;
        }

        private void ShowWaterMarks()
        {
            // Watermarks are not transient. They use the axis current at this moment, in the
            // active measuring unit as the curve is drawn.
            _minGuide = new VmHorizontalGuideLine(Owner, Axis, _quantity.ActiveMeasuringUnit.ConvertFromSI(MinMax.From), false, Brush);
            _maxGuide = new VmHorizontalGuideLine(Owner, Axis, _quantity.ActiveMeasuringUnit.ConvertFromSI(MinMax.To), false, Brush);
            Owner.HorizontalGuideLines.Add(_minGuide);
            Owner.HorizontalGuideLines.Add(_maxGuide);
        }
    }

    public class VmEventSignal : VmSignal
    {
        public VmEventSignal(VmRoot owner,
            string name, string displayUrl, string tag, string url, EventDataSource dataSource)
            : base(owner, name, displayUrl, tag, url, dataSource.SignalId)
        {
            this.EventSource = dataSource;
        }

        public EventDataSource EventSource { get; private set; }

        public override string SignalType
        {
            get { return Resources.SignalTypeEvent; }
        }
    }

    /// <summary>
    /// Represents an interval using doubles. 
    /// </summary>
    public class VmRange
    {
        public VmRange(double t1, double t2)
        {
            // Equal bounds are allowed, which gives a zero-length range. Only a reversed range
            // throws.
            if (t2 < t1)
                throw new ArgumentException();

            this.From = t1;
            this.To = t2;
        }

        /// <summary>
        /// Gets the value which is the start of the interval.
        /// </summary>
        public double From { get; private set; }

        /// <summary>
        /// Gets the value which is the end of the interval.
        /// </summary>
        public double To { get; private set; }

        /// <summary>
        /// Gets the length (To - From).
        /// </summary>
        public double Length { get { return this.To - this.From; } }

        /// <summary>
        /// Determines whether the specified range is contained within
        /// this range.
        /// </summary>
        public bool Contains(VmRange range)
        {
            // Both ends are inclusive, so a range contains itself.
            return range.From >= this.From && range.To <= this.To;
        }

        /// <summary>
        /// Determines whether the specified value is contained within
        /// this range.
        /// </summary>
        public bool Contains(double val)
        {
            return val >= this.From && val <= this.To;
        }

        /// <summary>
        /// Creates a range who is the intersection of two other ranges. 
        /// </summary>
        /// <param name="r1"></param>
        /// <param name="r2"></param>
        /// <returns>A new VmRange if the two ranges have an intersection, otherwise null.</returns>
        public static VmRange Intersect(VmRange r1, VmRange r2)
        {
            double from = Math.Max(r1.From, r2.From);
            double to = Math.Min(r1.To, r2.To);
            // Ranges that only touch still intersect. For example, [0,2] and [2,5] give [2,2].
            // Callers must handle null for disjoint ranges.
            if (to < from)
                return null; // no intersection

            return new VmRange(from, to);
        }

        /// <summary>
        /// Performs the union of this range with the other range, 
        /// modifying this range object which causes it to span both ranges. 
        /// </summary>
        public void Add(VmRange range)
        {
            // This changes the instance in place, so every holder of this object sees the wider
            // range. Gaps are included: [0,1] added to [3,4] gives [0,4].
            this.From = Math.Min(this.From, range.From);
            this.To = Math.Max(this.To, range.To);
        }
    }

    public class VmVerticalGuideLine
    {
        public VmVerticalGuideLine(VmRoot owner, double pos)
        {
            this.Owner = owner;
            this.Time = pos;
        }

        public VmRoot Owner { get; private set; }

        public double Time { get; private set; }
    }

    public class VmHorizontalGuideLine
    {
        public VmHorizontalGuideLine(VmRoot owner, VmAxis axis, double val, bool transient, Brush brush = null)
        {
            Owner = owner;
            Axis = axis;
            Value = val;
            Transient = transient;

            // A null brush gives gray. WPF measures dash lengths in multiples of the pen
            // thickness, so this is 3 px on and 3 px off.
            Pen = new Pen(brush ?? Brushes.Gray, 1);
            Pen.DashStyle = new DashStyle(new double[] { 3, 3 }, 0);
        }

        public VmRoot Owner { get; private set; }

        public double Value { get; private set; }

        /// <summary>
        /// Gets the Axis to use.
        /// </summary>
        public VmAxis Axis { get; private set; }

        /// <summary>
        /// Gets a boolean that tells if the guide is transient, which means it can't be deleted by the user, 
        /// nor moved. It is used by the zoom. 
        /// </summary>
        public bool Transient { get; private set; }

        /// <summary>
        /// Gets the pen to use to draw the line.
        /// </summary>
        public Pen Pen { get; private set; }
    }

    public class VmAxis : INotifyPropertyChanged
    {
        /// <summary>
        /// An axis starts at [0,1] until a range is assigned.
        /// </summary>
        VmRange _range = new VmRange(0, 1); 
        public VmAxis(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets the name of the axis.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the range for this axis.
        /// </summary>
        public VmRange Range
        {
            get { return _range; }
            set
            {
                // Every assignment notifies. Widening the current range in place with Add does not
                // notify, because the reference stays the same.
                _range = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Range"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class VmEvent
    {
        public double Time { get; set; }
        public string Text { get; set;  }
    }
}
