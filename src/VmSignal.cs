/*
 * Base view model for one plotted signal: it derives display text from the path, tracks visibility
 * and selection through its owning VmRoot, and manages the fill brush and a darker border pen.
 * Brushes set through the Brush property are stored in a static map keyed by Url and shared by all
 * instances, so a signal recreated with the same Url gets its color back in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Linq;

namespace RobotStudio.UI.DataRecorder {
    public abstract class VmSignal : INotifyPropertyChanged {
        /// <summary>
        /// Shared across every signal and every VmRoot for the life of the process; only the Brush
        /// setter writes to it, SetDefaultBrush does not.
        /// </summary>
        private static Dictionary<string, System.Windows.Media.Brush> _signalBrushes = new Dictionary<string, System.Windows.Media.Brush>();
        private Brush _brush;
        private Pen _borderPen;

        public VmSignal(VmRoot owner, string name, string displayUrl, string tag, string url, int sigId) {
            this.Owner = owner;
            this.Name = name;
            // Splits the path on backslashes, drops the first segment, removes slashes inside
            // segments, skips segments that start with DataRecording.UniqueChar, and joins the
            // rest with '/'. Example: "a\b\c" becomes "b/c".
            this.DisplayUrl = string.Join("/", displayUrl.Split('\\').Skip(1).Select(s => s.Replace("/","")).Where(s => !s.StartsWith(DataRecording.UniqueChar) ));
            int sourceEnd = DisplayUrl.LastIndexOf('/');
            // Source is everything before the last '/', so "b/c" gives "b"; with no '/' or one at
            // position 0, it is the whole DisplayUrl.
            this.Source = sourceEnd > 0 ? DisplayUrl.Substring(0, sourceEnd) : DisplayUrl;
            this.Tag = tag;
            this.Url = url;
            this.SignalId = sigId;

            System.Windows.Media.Brush brush = null;
            _signalBrushes.TryGetValue(url, out brush);

            // Going through the Brush setter also raises its notifications and writes the same map
            // entry again.
            if (brush != null) {
                this.Brush = brush;
            }
        }

        public string Name { get; private set; }
        public string DisplayUrl { get; private set; }
        public string Source { get; private set; }
        public VmRoot Owner { get; private set;  }
        public string Tag { get; private set; }
        public string Url { get; private set; }
        public int SignalId { get; private set; }
        
        public bool Visible
        {
            get { return _visible; }
            // Raises the notification and re-partitions the axis lists on every assignment, even
            // one that changes nothing.
            set {
                _visible = value;
                this.RaisePropertyChanged("Visible");
                this.Owner.UpdateLeftRightSignals();
            }
        }

        /// <summary>
        /// Sets the brush and pen without notifications and without storing in the shared map, so
        /// palette defaults are not remembered as chosen colors.
        /// </summary>
        public void SetDefaultBrush(Brush brush) {
            _brush = brush;
            SolidColorBrush colorBrush = _brush as SolidColorBrush;
            if (colorBrush != null) {
                Color color = colorBrush.Color;
                // The border is the fill color with each channel scaled to 80%, so a red of 200
                // becomes 160; brushes that are not solid get no pen.
                _borderPen = new Pen(new SolidColorBrush(Color.FromRgb((byte)(0.8 * color.R), (byte)(0.8 * color.G), (byte)(0.8 * color.B))), 1);
            } else {
                _borderPen = null;
            }
        }

        public virtual Brush Brush
        {
            get {
                return _brush;
            }
            set {
                _brush = value;
                SolidColorBrush colorBrush = _brush as SolidColorBrush;
                if (colorBrush != null) {
                    Color color = colorBrush.Color;
                    _borderPen = new Pen(new SolidColorBrush(Color.FromRgb((byte)(0.8 * color.R), (byte)(0.8 * color.G), (byte)(0.8 * color.B))), 1);
                } else {
                    _borderPen = null;
                }
                this.RaisePropertyChanged("Brush");
                this.RaisePropertyChanged("BorderPen");
                _signalBrushes[this.Url] = _brush;
            }
        }

        public Pen BorderPen
        {
            get { return _borderPen; }
        }

        /// <summary>
        /// Holds no state of its own: it reads and writes Owner.SelectedSignal, and setting false
        /// takes effect only when this signal is the selected one.
        /// </summary>
        public bool IsSelected
        {
            get { return Owner.SelectedSignal == this; }
            set {
                if (this.IsSelected == value) return;

                if (value) {
                    Owner.SelectedSignal = this;
                } else {
                    Owner.SelectedSignal = null;
                }
            }
        }

        public Visibility IsAnalogVisibility
        {
            get {
                if (!(this is VmAnalogSignal)) return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        public abstract string SignalType
        {
            get;
        }

        public virtual string Unit {
            get { return ""; }
        }

        private bool _visible = true;

        public event PropertyChangedEventHandler PropertyChanged;
        internal void RaisePropertyChanged(string prop) {
            if (this.PropertyChanged != null) this.PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
