/*
 * Draws a digital signal as a row of filled bars, one for each time segment where the signal is
 * on, within the control's current time span. The data context supplies the fill brush and border
 * pen and raises PropertyChanged when they change, which triggers a redraw. SignalSource is read
 * at render time for the segments. Hovering over a bar reports it to the chart as the tracked
 * range and labels its start and end times beside it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RobotStudio.UI.DataRecorder
{
    public class DigitalSignalGraph : TimeSpannedControl
    {
        private Typeface _typeFace = new Typeface("Arial");
        private Brush _brush;
        private Pen _pen;

        public DigitalSignalGraph()
        {
            this.DataContextChanged += DigitalSignalGraph_DataContextChanged;
        }

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="SignalSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SignalSourceProperty = DependencyProperty.Register("SignalSource",
           typeof(DigitalSignalSource), typeof(DigitalSignalGraph), new UIPropertyMetadata(null));

        public DigitalSignalSource SignalSource
        {
            get { return (DigitalSignalSource)GetValue(SignalSourceProperty); }
            set { SetValue(SignalSourceProperty, value); }
        }
        #endregion

        /// <summary>
        /// Moves the PropertyChanged subscription from the old signal to the new one, so a control
        /// reused for another signal stops redrawing on the old one's changes.
        /// </summary>
        private void DigitalSignalGraph_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VmDigitalSignal oldSignal = e.OldValue as VmDigitalSignal;
            if (oldSignal != null)
                oldSignal.PropertyChanged -= Signal_PropertyChanged;

            VmDigitalSignal signal = e.NewValue as VmDigitalSignal;
            if (signal != null)
            {
                _brush = signal.Brush;
                SolidColorBrush brush = _brush as SolidColorBrush;
                if (brush != null)
                {
                    var c = brush.Color;
                    // The border pen is the fill colour scaled to 80 percent per channel, e.g.
                    // R=200, G=100, B=50 gives 160, 80, 40. For a brush that is not a
                    // SolidColorBrush the previous pen is kept.
                    _pen = new Pen(new SolidColorBrush(Color.FromRgb((byte)(0.8 * c.R), (byte)(0.8 * c.G), (byte)(0.8 * c.B))), 1);
                }
                signal.PropertyChanged += Signal_PropertyChanged;
            }
        }

        private void Signal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            VmDigitalSignal signal = this.DataContext as VmDigitalSignal;
            if (signal != null)
            {
                _brush = signal.Brush;
                // After a change, the border pen comes from the signal itself rather than the
                // darkened fill derived on data context change.
                _pen = signal.BorderPen;

                this.InvalidateVisual();
            }
        }
        /// <summary>
        /// Redraws when the pointer enters or leaves, because the hover labels and the tracked
        /// range depend on IsMouseDirectlyOver.
        /// </summary>
        protected override void OnIsMouseDirectlyOverChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsMouseDirectlyOverChanged(e);

            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var signalSource = this.SignalSource;
            var timeSpan = this.TimeSpan;

            var signalSegments = signalSource.GetSegments(timeSpan.From, timeSpan.To);

            double w = this.ActualWidth;
            double h = this.ActualHeight;

            bool mouseOver = this.IsMouseDirectlyOver;
            // Clearing the tracked range while the pointer is away keeps the chart from showing a
            // range left over from an earlier hover.
            if (!mouseOver)
                ChartControl.SetTrackedRange(null);
            var pos = mouseOver ? Mouse.GetPosition(this) : new Point();

            foreach (var range in signalSegments)
            {
                double x1 = ChartUtils.TimeToPos(range.From, timeSpan, w);
                double x2 = ChartUtils.TimeToPos(range.To, timeSpan, w);

                // The comparison is strict, so a pointer exactly on a bar edge tracks nothing.
                if (mouseOver && pos.X > x1 && pos.X < x2)
                {
                    ChartControl.SetTrackedRange(range);

                    FormattedText text1 = new FormattedText(range.From.ToString("0.##"),
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _typeFace, 11, Brushes.Black,null,TextFormattingMode.Display);
                    FormattedText text2 = new FormattedText(range.To.ToString("0.##"),
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _typeFace, 11, Brushes.Black,null,TextFormattingMode.Display);

                    // The start time sits 2 pixels left of the bar and the end time 2 pixels
                    // right, both centred vertically.
                    dc.DrawText(text1, new Point(x1 - text1.Width - 2, (h / 2) - (text1.Height / 2)));
                    dc.DrawText(text2, new Point(x2 + 2, (h / 2) - (text2.Height / 2)));
                }
                // Bars are inset 4 pixels top and bottom; with a height of 30 the bar spans y 4 to
                // 26.
                dc.DrawRectangle(_brush, _pen, new Rect(x1, 4, x2 - x1, h - 8));
            }
        }
    }
}
