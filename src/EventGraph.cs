/*
 * Draws the events of a signal as diamond markers along the control's time span, keeps a cached
 * list of the visible events, and tracks the ones under the pointer. A mouse move picks the events
 * within 6 pixels of the pointer, reports their time range to the chart, fills the tooltip and
 * redraws. A mouse release opens a detail popup chosen by the data context's Tag. The data context
 * supplies the brush and pen, and EventSource supplies the events, fetched again whenever the time
 * span updates or on the first render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace RobotStudio.UI.DataRecorder
{
    public class EventGraph : TimeSpannedControl
    {
        /// <summary>
        /// Compared as decimal text against the end of the signal's Url to choose the motion popup
        /// and the motion tooltip.
        /// </summary>
        private const int MotionProperty = 9875;

        Typeface _typeFace = new Typeface("Arial");

        private Brush _brush;
        private Pen _pen;
        /// <summary>
        /// One marker shape, built in the constructor and frozen so every render reuses it.
        /// </summary>
        private StreamGeometry _eventGeo;
        /// <summary>
        /// Events inside the current time span; null until the first time span update or render.
        /// </summary>
        private IList<VmEvent> _visibleEvents;
        /// <summary>
        /// Events under the pointer, compared with each new pick so repeated mouse moves over the
        /// same events do nothing.
        /// </summary>
        private List<VmEvent> _trackedEvents = new List<VmEvent>();
        private ToolTip _toolTip;

        public EventGraph()
        {
            double hw = 6;
            double hh = 8;

            _eventGeo = new StreamGeometry();
            // A closed, filled diamond centred on the origin, 12 pixels wide and 16 tall; OnRender
            // translates it to each event's position.
            using (var context = _eventGeo.Open())
            {
                context.BeginFigure(new Point(-hw, 0), true, true);
                context.LineTo(new Point(0, -hh), true, false);
                context.LineTo(new Point(hw, 0), true, false);
                context.LineTo(new Point(0, hh), true, false);
            }
            _eventGeo.Freeze();

            _toolTip = new ToolTip() { Content = "" };
            // Keeps the tooltip up for 10000 milliseconds.
            ToolTipService.SetShowDuration(_toolTip, 10000);
            this.ToolTip = _toolTip;

            this.DataContextChanged += EventGraph_DataContextChanged;
        }

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="EventSource"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty EventSourceProperty = DependencyProperty.Register("EventSource",
           typeof(EventDataSource), typeof(EventGraph), new UIPropertyMetadata(null));

        public EventDataSource EventSource
        {
            get { return (EventDataSource)GetValue(EventSourceProperty); }
            set { SetValue(EventSourceProperty, value); }
        }
        #endregion

        private void EventGraph_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VmEventSignal oldSignal = e.OldValue as VmEventSignal;
            if (oldSignal != null)
                oldSignal.PropertyChanged -= Signal_PropertyChanged;

            VmEventSignal signal = e.NewValue as VmEventSignal;
            if (signal != null)
            {
                _brush = signal.Brush;
                SolidColorBrush brush = _brush as SolidColorBrush;
                if (brush != null)
                {
                    var c = brush.Color;
                    // The border pen is the fill colour scaled to 80 percent per channel, e.g. 100
                    // becomes 80. Brushes that are not solid keep the previous pen.
                    _pen = new Pen(new SolidColorBrush(Color.FromRgb((byte)(0.8 * c.R), (byte)(0.8 * c.G), (byte)(0.8 * c.B))), 1);
                }
                signal.PropertyChanged += Signal_PropertyChanged;
            }
        }

        private void Signal_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            VmEventSignal signal = this.DataContext as VmEventSignal;
            if (signal != null)
            {
                _brush = signal.Brush;
                _pen = signal.BorderPen;

                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Fetches the visible events before the base update, so the redraw sees the new window.
        /// Without an event source nothing updates, including the base.
        /// </summary>
        protected override void UpdateTimeSpan()
        {
            if (this.EventSource == null)
                return;
            var timeSpan = this.TimeSpan;
            _visibleEvents = EventSource.GetEvents(timeSpan.From, timeSpan.To);

            base.UpdateTimeSpan();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            Point pos = e.GetPosition(this);
            var events = EventsFromPos(pos.X);
            SetTrackedEvents(events);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // An empty list clears the tracked range and redraws.
            SetTrackedEvents(new List<VmEvent>());
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
	        base.OnMouseUp(e);

            Point pos = e.GetPosition(this);
            var events = EventsFromPos(pos.X);

            if (events.Count == 0)
                return;

	        // open detail popup form
            switch ((DataContext as VmEventSignal).Tag)
            {
                case "MotionSignal":
                    if (events.Count == 1)
                    {
                        ShowMotionSignalDetails(events[0], pos.X);
                        return;
                    }
                    break;
                case "EventLogSignal":
                    ShowEventLogDetails(events, pos.X);
                    break;
            }
        }


        private void ShowEventLogDetails(List<VmEvent> evs, double xpos)
        {
            // Every message except the last shows a separator; each event is compared with the
            // list's last element.
            var messages = evs.Select(ev =>
                {
                    var msg = new DetailsEventLog.VmEventLogMessage(ev.Text);
                    msg.SeparatorVisibility = ev == evs.Last() ? Visibility.Collapsed : Visibility.Visible;
                    return msg;
                }).ToList();

            var messagesPopup = new DetailsEventLog();
            messagesPopup.DataContext = messages;

            // The popup opens above the control, shifted right by the click's x. StaysOpen set to
            // false closes it on a click elsewhere.
            var popup = new Popup()
            {
                Child = messagesPopup,
                Placement = PlacementMode.Top,
                PlacementTarget = this,
                AllowsTransparency = true
            };
            messagesPopup.Popup = popup;

            popup.HorizontalOffset = xpos;
            popup.VerticalOffset = 3;
            popup.IsOpen = true;
		    popup.StaysOpen = false;
        }

        private void ShowMotionSignalDetails(VmEvent vmEvent, double xpos)
        {
		   VmEventSignal evsig = DataContext as VmEventSignal;
           // The task name is the second backslash-separated part of the Url, so the Url needs at
           // least one backslash.
           string taskn = evsig.Url.Split('\\')[1];
           // Signals whose Url does not end in MotionProperty's text open no popup.
           if (!evsig.Url.EndsWith(MotionProperty.ToString()))
           {
               return;
           }
           int pos = _visibleEvents.IndexOf(vmEvent);
           // The event before the clicked one in the visible list is passed along with it; this is
           // null when the clicked event is first or not found.
           var mocSignal = new DetailsMocSignal.VmMocSignal(taskn, pos>0 ? _visibleEvents[pos - 1] : null, vmEvent);
           var motionDetailsPopup = new DetailsMocSignal();
           motionDetailsPopup.DataContext = mocSignal;

           var popup = new Popup()
           {
               Child = motionDetailsPopup,
               Placement = PlacementMode.Top,
               PlacementTarget = this,
               AllowsTransparency = true               
           };
           motionDetailsPopup.Popup = popup;

           popup.HorizontalOffset = xpos;
           popup.VerticalOffset = 3;
           popup.IsOpen = true;
           popup.StaysOpen = false;
        }

        private void SetTrackedEvents(List<VmEvent> events)
        {
            // Acts only when the new pick differs element by element from the current one, so the
            // chart, tooltip and render update once per change.
            if (!_trackedEvents.SequenceEqual(events))
            {
                _trackedEvents = events;

                if (events.Any())
                {
                    // The tracked range runs from the time of the first picked event to that of
                    // the last.
                    ChartControl.SetTrackedRange(new VmRange(events.First().Time, events.Last().Time));

                    SetToolTiptext(events);
                }
                else
                {
                    ChartControl.SetTrackedRange(null);
                }
                this.InvalidateVisual();
            }
        }

        private void SetToolTiptext(List<VmEvent> events)
        {
            switch ((this.DataContext as VmEventSignal).Tag)
            {
                case "EventLogSignal":
                    string evtxt = "";
                    foreach (var ev in events)
                    {
                        // Event log text is split on '|', and each line shows the first two
                        // fields, so 'A|B|C' becomes 'A - B'.
                        string[] cont = ev.Text.Split('|');
                        if (evtxt != "")
                            evtxt += "\n";
                        evtxt += cont[0] + " - " + cont[1];

                    }
                    if (evtxt != "")
                        evtxt += "\n";
                    
                    // The click hint always comes last.
                    evtxt += RobotStudio.UI.DataRecorder.Resources.ClickMoreInfo;
                    _toolTip.Content = evtxt;
                    break;
                case "MotionSignal":
                    // Starting from null leaves the tooltip disabled unless a branch below fills
                    // it.
                    _toolTip.Content = null;

                    // Returning here skips the IsEnabled update at the end of the method.
                    if (events.Count != 1)
                        return;

                    // retrieve old event and display text
                    VmEventSignal evsig = DataContext as VmEventSignal;
                    int pos = _visibleEvents.IndexOf(events[0]);
                    if (evsig.Url.EndsWith(MotionProperty.ToString()))
                    {
                        var previous = pos > 0 ? _visibleEvents[pos - 1] : null;
                        string[] cont = events[0].Text.Split('|');
                        // Motion text needs exactly four '|' fields. The target is the third field
                        // up to its first comma, so 'a|b|T1,x|c' gives T1.
                        if (cont.Length == 4)
                        {
                            string currentTarget = cont[2].Split(',').FirstOrDefault();
                            // This is shown when there is no earlier visible event or its text
                            // lacks four fields.
                            string previousTarget = "-";
                            if (previous != null)
                            {
                                cont = previous.Text.Split('|');
                                if (cont.Length == 4)
                                {
                                    previousTarget = cont[2].Split(',').FirstOrDefault();
                                }
                            }

                            string txt = string.Format(RobotStudio.UI.DataRecorder.Resources.TargetCurrentNextFormat, previousTarget, currentTarget);
                            _toolTip.Content = txt + "\n" + RobotStudio.UI.DataRecorder.Resources.ClickMoreInfo;
                        }
                    }
                    else
                    {
                        // For other Urls, the first '|' field of the event's text is shown if it
                        // is not empty.
                        string txt0 = _visibleEvents[pos].Text.Split('|')[0];
                        if (txt0 != "")
                            _toolTip.Content = txt0;
                    }
                    break;
            }
            // An empty tooltip is disabled so that no blank box appears.
            _toolTip.IsEnabled = _toolTip.Content != null;
        }

        private List<VmEvent> EventsFromPos(double x)
        {
            if (_visibleEvents == null)
                return null;

            VmRange ts = this.TimeSpan;
            // The pick window reaches 6 pixels on each side of the pointer, the diamond's half
            // width, converted to times.
            double startTime = ChartUtils.PosToTime(x - 6, ts, ActualWidth);
            double endTime = ChartUtils.PosToTime(x + 6, ts, ActualWidth);
            VmRange selSpan = new VmRange(startTime, endTime);

            return _visibleEvents.Where(ev => selSpan.Contains(ev.Time)).ToList();
        }

        protected override void OnRender(DrawingContext dc)
        {
            VmRange ts = this.TimeSpan;
            double w = this.ActualWidth;
            double h = this.ActualHeight;
            double hh = h / 2;

            if (_visibleEvents == null)
                _visibleEvents = EventSource.GetEvents(ts.From, ts.To);

            double lastPos = -1;
            foreach (var ev in _visibleEvents)
            {
                double x = ChartUtils.TimeToPos(ev.Time, ts, w);
                
                // Only the last tracked event gets a time label, placed 7 pixels right of its
                // centre, just clear of the 6-pixel half width.
                if (ev == _trackedEvents.LastOrDefault())
                {
                    var text1 = new FormattedText(ev.Time.ToString("0.##"),
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _typeFace, 11, Brushes.Black);
                    dc.DrawText(text1, new Point(x + 7, (h / 2) - (text1.Height / 2)));
                }
                
                // A marker within half a pixel of the last drawn one is skipped. The label above
                // is placed before this check, so it still shows.
                if (Math.Abs(x - lastPos) < 0.5)
                    continue;
                lastPos = x;

                dc.PushTransform(new TranslateTransform(x, hh));
                dc.DrawGeometry(_brush, _pen, _eventGeo);
                dc.Pop();
            }
        }
    }
}
