/*
 * View model for the data recorder plot: it lists recording sessions from the database sink, loads
 * the selected session's signals into digital, analog and event collections, and keeps the visible
 * time window clamped to the recorded duration. Choosing a session through the Session property
 * drives everything: it moves the live-data subscription, then UpdateSession reloads signals and
 * duration. While a live session is selected, recorder ticks extend Duration and scroll the
 * window, and sink DataAdded events push values into the matching signal's source. AllSignals and
 * the left/right axis lists are derived, and they are rebuilt whenever the three typed collections
 * change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Interop;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;

namespace RobotStudio.UI.DataRecorder {
    public class VmRoot : INotifyPropertyChanged {

        /// <summary>
        /// Lower bound for PaddedDuration while a live session is shown, so a recording that has
        /// just started still gets a window of at least 10 seconds.
        /// </summary>
        private const double _liveDataMinPaddedDuration = 10.0;
        private VmSignal _selectedSignal;
        private DataRecorderDBSink _dbSink;
        private VmSession _session;
        private List<Brush> _lineColors;
        private bool _mouseCrossHairs;
        private bool _showLineMarkers;
        private bool _showLiveData;
        /// <summary>
        /// Visible window on the time axis; assigning through the TimeSpan setter clamps it to
        /// 0..PaddedDuration.
        /// </summary>
        private VmRange _timeSpan = new VmRange(0.0, 10.0);
        private bool _autoScale = true;
        private double _duration = 10.0;
        
        public ObservableCollection<VmDigitalSignal> DigitalSignals { get; private set; }
        public ObservableCollection<VmAnalogSignal> AnalogSignals { get; private set; }
        public ObservableCollection<VmEventSignal> Events { get; private set; }
        /// <summary>
        /// Derived list that CollectionChanged rebuilds from the three typed collections in
        /// digital, analog, event order; anything added directly is lost on the next rebuild.
        /// </summary>
        public ObservableCollection<VmSignal> AllSignals { get; private set; }
        public ObservableCollection<VmVerticalGuideLine> VerticalGuideLines { get; private set; }
        public ObservableCollection<VmHorizontalGuideLine> HorizontalGuideLines { get; private set; }
        public ObservableCollection<VmSession> Sessions { get; private set; }

        public VmAxis LeftAxis { get; private set; }
        public VmAxis RightAxis { get; private set; }
        /// <summary>
        /// Filled by UpdateLeftRightSignals with only the visible analog signals of each axis.
        /// </summary>
        public ObservableCollection<VmAnalogSignal> LeftAxisSignals { get; private set; }
        public ObservableCollection<VmAnalogSignal> RightAxisSignals { get; private set; }
        public Visibility PlayButtonVisibility { get; set; }

  
        internal bool Online { get; private set; }
        public DataRecorderDBSink.DataStore DataStore
        {
            get {
                return _dbSink.DBStuff;
            }
        }
       
        public VmRoot(DataRecorderDBSink dbSink) {
            _dbSink = dbSink;
            // The match ignores letter case; this flag decides the live-data defaults and which
            // empty-session box is shown.
            Online = _dbSink.Id.ToLowerInvariant().Contains("online");
            
            // Online mode turns live data on, whose setter also enables the sink when needed, and
            // shows the play button.
            if (Online) {
                ShowLiveData = true;
                PlayButtonVisibility = Visibility.Visible;
            } else {
                PlayButtonVisibility = Visibility.Collapsed;
            }

            // Eight 0xRRGGBB palette values; the shifts and masks below split each value into its
            // red, green and blue bytes.
            uint[] lineColorValues = new uint[] { 0x000000, 0xE69F00, 0x56B4E9, 0x2B9F78, 0xF0E442, 0x0072B2, 0xD55E00, 0xCC79A7};
            _lineColors = lineColorValues.Select(c => {
                Color color = Color.FromRgb((byte)(c >> 16), (byte)((c & 0xff00) >> 8), (byte)(c & 0xff));
                return (Brush)new SolidColorBrush(color);
            }).ToList();

            // The collections must exist before the CollectionChanged hooks and before
            // UpdateSessionList, which selects a session and fills them through UpdateSignalList.
            DigitalSignals = new ObservableCollection<VmDigitalSignal>();
            AnalogSignals = new ObservableCollection<VmAnalogSignal>();
            Events = new ObservableCollection<VmEventSignal>();
            VerticalGuideLines = new ObservableCollection<VmVerticalGuideLine>();
            HorizontalGuideLines = new ObservableCollection<VmHorizontalGuideLine>();
            AllSignals = new ObservableCollection<VmSignal>();
            LeftAxisSignals = new ObservableCollection<VmAnalogSignal>();
            RightAxisSignals = new ObservableCollection<VmAnalogSignal>();

            // Only the three typed collections are watched; each change to them rebuilds
            // AllSignals and the axis lists.
            this.DigitalSignals.CollectionChanged += CollectionChanged;
            this.AnalogSignals.CollectionChanged += CollectionChanged;
            this.Events.CollectionChanged += CollectionChanged;

            LeftAxis = new VmAxis(Resources.AxisLeft);
            RightAxis = new VmAxis(Resources.AxisRight);

            this.Sessions = new ObservableCollection<VmSession>();
            // The initial load selects the newest finished session, if there is one.
            UpdateSessionList(true);

            // A new session reselects the newest one; a removal keeps the current selection when
            // its SessionId is still listed.
            dbSink.SessionAdded += (s, e) => { UpdateSessionList(true); };
            dbSink.SessionRemoved += (s, e) => { UpdateSessionList(false); };
            dbSink.SessionStarted += _dbSink_SessionStarted;

            // Without a recorder there is no Tick, so Duration does not grow from ticks.
            if (_dbSink.DataRecorder != null)
                _dbSink.DataRecorder.Tick += DataRecorder_Tick;
        }

        /// <summary>
        /// On each recorder tick while a live session is selected, Duration follows the recorder
        /// time and the window moves so that its end reaches PaddedDuration with its length kept.
        /// Example: window 0..10 and a tick at 12 s give PaddedDuration 12.5; since 10 &lt; 12.5,
        /// the window becomes 2.5..12.5. Any window that ends before PaddedDuration is moved, so a
        /// live view follows the newest data.
        /// </summary>
        private void DataRecorder_Tick(object sender, DataRecorderTickEventArgs e) {
            if (Session != null && Session.Live) {
                Duration = e.Time;

                if (this.TimeSpan.To < this.PaddedDuration) {
                    TimeSpan = new VmRange(this.PaddedDuration - this.TimeSpan.Length, this.PaddedDuration);
                }
                // Listeners redraw after Duration and TimeSpan have been updated.
                RaiseLiveDataAdded();
            }
        }

        /// <summary>
        /// Acts only while ShowLiveData is on. The new session is wrapped as live and put first in
        /// the list; setting Session subscribes to DataAdded and reloads its signals. Session is
        /// set before Duration is reset, so PaddedDuration already applies the 10 s live minimum
        /// and the window becomes 0..10.
        /// </summary>
        private void _dbSink_SessionStarted(object sender, DataRecorderDBSink.SessionStartedEventArgs e) {
            if (_showLiveData) {
                VmSession liveSession = new VmSession(_dbSink.DBStuff.GetSession(e.SessionId), true);
                Sessions.Insert(0, liveSession);
                Session = liveSession;
                Duration = 0;
                this.TimeSpan = new VmRange(0, PaddedDuration);

                // Sessions gained an entry, so both empty-list boxes must be re-evaluated.
                RaisePropertyChanged("NoStationSessionBoxVisibility");
                RaisePropertyChanged("NoOnlineSessionBoxVisibility");
            }
        }

        /// <summary>
        /// Rebuilds Sessions from sessions that have an End only, newest Start first, so an entry
        /// inserted by _dbSink_SessionStarted is removed by the Clear. With setLatestActive false,
        /// the previous choice is looked up by SessionId among the new wrappers; otherwise, or when
        /// it is gone, the first (newest) entry is selected.
        /// </summary>
        private void UpdateSessionList(bool setLatestActive) {

            var curSession = Session;
            Sessions.Clear();

            foreach (DataRecorderDBSink.Session session in _dbSink.DBStuff.GetSessions().Where(s => s.End.HasValue).OrderByDescending(s => s.Start)) {
                Sessions.Add(new VmSession(session, false));
            }

            // The wrappers are new objects, so even a matching session is a new reference, and the
            // Session setter reloads its signals.
            if(curSession != null && curSession.DBSession != null && !setLatestActive) {
                Session = Sessions.SingleOrDefault(s => s.DBSession != null && s.DBSession.SessionId == curSession.DBSession.SessionId);
            }

            if (Session == null || setLatestActive) {
                Session = Sessions.FirstOrDefault();
            }

            // With no session at all, signals left over from the previous one are dropped.
            if (Session == null) {
                DigitalSignals.Clear();
                AnalogSignals.Clear();
                Events.Clear();
                AllSignals.Clear();
            }

            RaisePropertyChanged("NoStationSessionBoxVisibility");
            RaisePropertyChanged("NoOnlineSessionBoxVisibility");
        }

        public DataRecorderDBSink Sink
        {
            get { return _dbSink; }
        }

        /// <summary>
        /// Setting a different session moves the DataAdded subscription: it is removed for an old
        /// live session and added for a new live one, so only a live selection receives pushed
        /// data. UpdateSession then reloads signals and duration. Assigning the same object again
        /// does nothing.
        /// </summary>
        public VmSession Session
        {
            get
            {
                return _session;
            }
            set
            {
                if (_session != value)
                {
                    if (_session != null && _session.Live)
                    {
                        _dbSink.DataAdded -= _dbSink_DataAdded;
                    }

                    _session = value;

                    if (_session != null && _session.Live)
                    {
                        _dbSink.DataAdded += _dbSink_DataAdded;
                    }

                    this.RaisePropertyChanged("Session");
                    this.UpdateSession();
                }
            }
        }

        /// <summary>
        /// Handles one pushed log item for the live session. If no signals are loaded yet, a full
        /// reload runs first; an unknown SignalId triggers a reload without clearing that only adds
        /// new signals, and the item is dropped if the id is still unknown.
        /// </summary>
        private void _dbSink_DataAdded(object sender, DataRecorderDBSink.DataAddedEventArgs e) {

            if (!this.AllSignals.Any()) {
                UpdateSignalList();
            }

            // UpdateSignalList skips ids that are already present, which keeps SignalIds unique
            // for this SingleOrDefault lookup.
            VmSignal signal = this.AllSignals.SingleOrDefault(s => s.SignalId == e.LogItem.SignalId);

            if (signal == null) {
                UpdateSignalList(false);
                signal =  this.AllSignals.SingleOrDefault(s => s.SignalId == e.LogItem.SignalId);
                if (signal == null)
                    return;
            }

            var logItemNumber = e.LogItem as DataRecorderDBSink.LogItemNumber;
            var logItemBit = e.LogItem as DataRecorderDBSink.LogItemBit;
            var logItemString = e.LogItem as DataRecorderDBSink.LogItemString;

            // The item type and the view-model type must agree; a number arriving for a digital
            // signal, for example, matches no branch and is ignored.
            if (logItemNumber != null && signal is VmAnalogSignal)
            {
                ((VmAnalogSignal)signal).PointSource.AddLivePoint(new Point(logItemNumber.Time, logItemNumber.Value));
            }
            else if (logItemBit != null && signal is VmDigitalSignal)
            {
                ((VmDigitalSignal)signal).SignalSource.AddLiveValue(logItemBit.Time, logItemBit.Value);
            }
            else if (logItemString != null && signal is VmEventSignal)
            {
                ((VmEventSignal)signal).EventSource.AddLiveEvent(new VmEvent() { Time = logItemString.Time, Text = logItemString.Value });
            }


        }

        /// <summary>
        /// A change raises Duration and PaddedDuration, then assigns TimeSpan to itself so the
        /// window is clamped again against the new padded end.
        /// </summary>
        public double Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                if (_duration != value) {
                    _duration = value;
                    RaisePropertyChanged("Duration");
                    RaisePropertyChanged("PaddedDuration");
                    TimeSpan = TimeSpan;
                }
            }
        }

        /// <summary>
        /// Recorded duration plus 0.5 s of margin, raised to 10 s while a live session is selected.
        /// Example: a duration of 3 gives 10 when live and 3.5 otherwise.
        /// </summary>
        public double PaddedDuration
        {
            get
            {
                double paddedDuration = _duration + 0.5;
                if (Session != null && Session.Live && paddedDuration < _liveDataMinPaddedDuration) {
                    paddedDuration = _liveDataMinPaddedDuration;
                }

                return paddedDuration;
            }
        }

        /// <summary>
        /// The setter pulls the end back to PaddedDuration while keeping the length, then clips the
        /// start at 0, so the stored window can end up shorter. Example: PaddedDuration 12.5 and a
        /// value of 5..25 with Length 20 give to = 12.5 and from = max(0, -7.5) = 0, so the window
        /// is 0..12.5. Notifications are raised even when nothing changed.
        /// </summary>
        public VmRange TimeSpan
        {
            get
            {
                return _timeSpan;
            }
            set
            {
                double to = Math.Min(this.PaddedDuration, value.To);
                double from = Math.Max(0.0, to - value.Length);
                _timeSpan = new VmRange(from, to);
                RaisePropertyChanged("TimeSpan");
                RaisePropertyChanged("TimeSpanFrom");
                RaisePropertyChanged("TimeSpanFromMax");
                RaisePropertyChanged("PaddedDuration");
            }
        }

        /// <summary>
        /// The old and the new signal each raise IsSelected, because that property is read from
        /// here and has no state of its own.
        /// </summary>
        public VmSignal SelectedSignal
        {
            get
            {
                return _selectedSignal;
            }
            set
            {
                if (_selectedSignal != value) {
                    VmSignal oldSignal = _selectedSignal;
                    _selectedSignal = value;
                    this.RaisePropertyChanged("SelectedSignal");
                
                    if(oldSignal != null) oldSignal.RaisePropertyChanged("IsSelected");
                    if(_selectedSignal != null) _selectedSignal.RaisePropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Visible only when at least one visible analog signal sits on the right axis.
        /// </summary>
        public Visibility RightAxisVisibility
        {
            get
            {
                if (!AnalogSignals.Any(s => s.Axis == RightAxis && s.Visible)) return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// When Sessions is empty, Online decides which one of the two boxes shows; Hidden rather
        /// than Collapsed keeps their layout space.
        /// </summary>
        public Visibility NoStationSessionBoxVisibility {
            get {
                if (!Sessions.Any() && !Online) return Visibility.Visible;
                return Visibility.Hidden;
            }
        }
        public Visibility NoOnlineSessionBoxVisibility {
            get {
                if (!Sessions.Any() && Online) return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public List<Brush> LineColors
        {
            get
            {
                return _lineColors;
            }
        }

        /// <summary>
        /// Moving the start keeps the window length; the TimeSpan setter then clamps the result, so
        /// a start past TimeSpanFromMax ends up at the end of the data.
        /// </summary>
        public double TimeSpanFrom
        {
            get { return _timeSpan.From; }
            set {
                this.TimeSpan = new VmRange(value, value + _timeSpan.Length);
            }
        }

        /// <summary>
        /// Largest start that keeps the current window length without passing PaddedDuration.
        /// </summary>
        public double TimeSpanFromMax
        {
            get { return this.PaddedDuration - _timeSpan.Length; }
        }

        /// <summary>
        /// Switching the cross-hair mode discards all vertical guide lines.
        /// </summary>
        public bool MouseCrossHairs
        {
            get {
                return _mouseCrossHairs;
            }
            set {
                if (_mouseCrossHairs != value) {
                    this.VerticalGuideLines.Clear();
                    _mouseCrossHairs = value;
                    this.RaisePropertyChanged("MouseCrossHairs");
                }
            }
        }

        public bool ShowLineMarkers
        {
            get {
                return _showLineMarkers;
            }
            set {
                if (_showLineMarkers != value) {
                    _showLineMarkers = value;
                    this.RaisePropertyChanged("ShowLineMarkers");
                }
            }
        }

        public bool AutoScale
        {
            get {
                return _autoScale;
            }
            set {
                if (_autoScale != value) {
                    _autoScale = value;                    
                    this.RaisePropertyChanged("AutoScale");
                }
            }
        }
        
        /// <summary>
        /// Turning this on also enables the sink when it is disabled; turning it off leaves the
        /// sink enabled. It affects only sessions started later, through _dbSink_SessionStarted.
        /// </summary>
        public bool ShowLiveData{
            get { return _showLiveData; }
            set {
                if (_showLiveData != value) {
                    if (value && !_dbSink.Enabled) {
                        _dbSink.Enabled = true;
                    }
                    _showLiveData = value;
                    this.RaisePropertyChanged("ShowLiveData");
                }
            }
        }

        /// <summary>
        /// All vertical lines are removed, but of the horizontal ones only those marked Transient.
        /// ToArray takes a snapshot so the removals do not change the collection being enumerated.
        /// </summary>
        public void RemoveTransientGuidelines() {
            this.VerticalGuideLines.Clear();

            foreach (VmHorizontalGuideLine guideline in this.HorizontalGuideLines.Where(gg => gg.Transient).ToArray()) {
                this.HorizontalGuideLines.Remove(guideline);
            }
        }

        /// <summary>
        /// Any change to the digital, analog or event collection rebuilds AllSignals in that order
        /// and then the axis lists; clearing each collection triggers its own rebuild.
        /// </summary>
        private void CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            
            this.AllSignals.Clear();
            foreach (VmDigitalSignal digSig in DigitalSignals) {
                AllSignals.Add(digSig);
            }
            foreach (VmAnalogSignal anaSig in AnalogSignals) {
                AllSignals.Add(anaSig);
            }
            foreach (VmEventSignal evtSig in Events) {
                AllSignals.Add(evtSig);
            }
            UpdateLeftRightSignals();
        }

        /// <summary>
        /// Both lists stay empty when every analog signal is on the left axis; only when some
        /// signal uses another axis are the visible signals split into RightAxisSignals and
        /// LeftAxisSignals. Every VmSignal.Visible assignment calls this too.
        /// </summary>
        internal void UpdateLeftRightSignals() {
            this.RaisePropertyChanged("RightAxisVisibility");

            this.LeftAxisSignals.Clear();
            this.RightAxisSignals.Clear();

            if (AnalogSignals.Any(s => s.Axis != this.LeftAxis)) {
                foreach (VmAnalogSignal sig in AnalogSignals.Where(s => s.Visible && s.Axis == RightAxis)) {
                    RightAxisSignals.Add(sig);
                }
                foreach (VmAnalogSignal sig in AnalogSignals.Where(s => s.Visible && s.Axis == LeftAxis)) {
                    LeftAxisSignals.Add(sig);
                }
            }
        }
        
        /// <summary>
        /// Clears vertical guide lines, then reloads signals and takes Duration from the session. A
        /// wrapper without a DB session gets a fixed 100 s duration and no signals. The wait cursor
        /// covers the reload.
        /// </summary>
        private void UpdateSession() {

            this.VerticalGuideLines.Clear();
            if (this.Session == null) return;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            
            DataRecorderDBSink.Session session = this.Session.DBSession;
            if (session == null) {
                Duration = 100;
                return;
            }

            UpdateSignalList();
            // A session without a Duration value keeps the previous Duration.
            if (session.Duration.HasValue) Duration = session.Duration.Value;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Creates a view model for each signal of the selected session according to its data type:
        /// numbers become analog, booleans digital, text events, and other types are skipped. With
        /// clear false, the existing view models and their order stay, and only new SignalIds are
        /// added. A selected session with a DB session is required.
        /// </summary>
        internal void UpdateSignalList(bool clear = true) {
            if (clear) {
                DigitalSignals.Clear();
                AnalogSignals.Clear();
                Events.Clear();
                AllSignals.Clear();
            }

            int curColorIdx = 0;
            List<BuiltinQuantity> axisQuantities = new List<BuiltinQuantity>();

            foreach (DataRecorderDBSink.Signal dbSignal in _dbSink.DBStuff.GetSignals(_session.DBSession.SessionId)) {
                // The name is the text after the last backslash, or the whole path when there is
                // none, since LastIndexOf then returns -1.
                string name = dbSignal.DisplayPath.Substring(dbSignal.DisplayPath.LastIndexOf('\\') + 1);

                if (AllSignals.Any(s => s.SignalId == dbSignal.SignalId)) {
                    continue;
                }

                if(dbSignal.DataType == SignalDataType.SignalNumber) {
                    // Discrete interpolation is drawn as steps.
                    bool isStairs = dbSignal.InterpolationType == SignalInterpolationType.Discrete;
                    AnalogSignalSource source = new AnalogSignalSource(this, dbSignal.SignalId, this.Session.Live);
                    // Quantities get an index in the order first seen during this call; even
                    // indexes go to the left axis and odd ones to the right. Example: quantities
                    // A, B, A, C get 0, 1, 0, 2, so their signals go left, right, left, left.
                    BuiltinQuantity quantity = dbSignal.Quantity;
                    if (!axisQuantities.Contains(quantity)) {
                        axisQuantities.Add(quantity);
                    }

                    VmAxis axis = ((axisQuantities.IndexOf(quantity) % 2) == 0) ? LeftAxis : RightAxis;

                    var analogSignal = new VmAnalogSignal(this, name, dbSignal.DisplayPath, dbSignal.Tag, dbSignal.Id, source, quantity, isStairs, axis);
                    // Brush is only set at this point when VmSignal found a stored brush for this
                    // Url; in that case the palette entry with the same color is used, otherwise
                    // the next palette color in turn. The turn advances for every analog signal
                    // and wraps after the last color, so a ninth signal gets the first color
                    // again.
                    if (analogSignal.Brush == null) {
                        analogSignal.SetDefaultBrush(_lineColors[curColorIdx]);
                    }
                    else {
                        analogSignal.SetDefaultBrush(_lineColors[GetColorIndex(analogSignal.Brush)]);
                    }
                    curColorIdx++;
                    if (curColorIdx >= _lineColors.Count) curColorIdx = 0;
                    
                    // The axis range comes from the data the source holds when the signal is
                    // created.
                    analogSignal.MinMax = source.GetMinMax();
                    AnalogSignals.Add(analogSignal);
                }
                else if (dbSignal.DataType == SignalDataType.SignalBoolean) {
                    DigitalSignalSource source = new DigitalSignalSource(this, dbSignal.SignalId, this.Session.Live);
                    var digitalSignal = new VmDigitalSignal(this, name, dbSignal.DisplayPath, dbSignal.Tag, dbSignal.Id, source);
                    // Digital and event signals without a stored brush all use palette entry 5.
                    if (digitalSignal.Brush == null) {
                        digitalSignal.SetDefaultBrush(_lineColors[5]);
                    }
                    else {
                        digitalSignal.SetDefaultBrush(_lineColors[GetColorIndex(digitalSignal.Brush)]);
                    }
                    DigitalSignals.Add(digitalSignal);
                }
                else if (dbSignal.DataType == SignalDataType.SignalText) {
                    EventDataSource source = new EventDataSource(this, dbSignal.SignalId, this.Session.Live);
                    var evtSignal = new VmEventSignal(this, name, dbSignal.DisplayPath, dbSignal.Tag, dbSignal.Id, source);
                    if (evtSignal.Brush == null) {
                        evtSignal.SetDefaultBrush(_lineColors[5]);
                    } else {
                        evtSignal.SetDefaultBrush(_lineColors[GetColorIndex(evtSignal.Brush)]);
                    }
                    Events.Add(evtSignal);
                }
            }

            // set all except 10 binary signals to invisible to avoid clutter
            foreach(var digSignal in this.DigitalSignals.Skip(10)) {
                digSignal.Visible = false;
            }
            // set all except 10 event signals to invisible to avoid clutter
            foreach(var evtSignal in this.Events.Skip(10)) {
                evtSignal.Visible = false;
            }
        }

        /// <summary>
        /// Returns the position of the first palette brush whose color equals the given brush's
        /// color; both must be SolidColorBrush, or the cast throws.
        /// </summary>
        private int GetColorIndex(Brush brushSignal) {
            int id = 0;
            foreach (Brush brushColor in _lineColors) {
                if (((SolidColorBrush)brushSignal).Color == ((SolidColorBrush)brushColor).Color) {
                    break;
                }
                id++;
            }
            return id;
        }      
        
        public event PropertyChangedEventHandler PropertyChanged;
        internal void RaisePropertyChanged(string prop)
        {
            // PropertyChanged is null when nobody is subscribed, hence the check.
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Raised after each live tick has updated Duration and TimeSpan.
        /// </summary>
        public event EventHandler LiveDataAdded;
        internal void RaiseLiveDataAdded() {
            if (this.LiveDataAdded != null) this.LiveDataAdded(this, EventArgs.Empty);
        }
    }
}
