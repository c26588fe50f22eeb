/*
 * A base element for chart parts drawn against a time span. Setting the TimeSpan dependency
 * property calls the virtual UpdateTimeSpan, which by default invalidates the visual so the part
 * redraws. The enclosing SignalAnalyzer is looked up again each time the visual parent changes.
 */
using System.Windows;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.DataRecorder
{
    public class TimeSpannedControl : FrameworkElement
    {
        #region Dependency Properties

        public static readonly DependencyProperty TimeSpanProperty = DependencyProperty.Register(
            "TimeSpan", typeof (VmRange), typeof (TimeSpannedControl),
            new UIPropertyMetadata((d, e) => { ((TimeSpannedControl) d).UpdateTimeSpan(); }));

        public VmRange TimeSpan
        {
            get { return (VmRange) GetValue(TimeSpanProperty); }
            set { SetValue(TimeSpanProperty, value); }
        }

        #endregion

        #region Member Variables

        private SignalAnalyzer _chart;

        #endregion

        #region Constructors

        public TimeSpannedControl()
        {
        }

        #endregion

        #region Protected Properties

        /// <summary>Returns a reference to the chart control belonging to this axis.</summary>
        protected SignalAnalyzer ChartControl
        {
            get { return _chart; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Overrides can recompute their own state here; the base only schedules a new OnRender.
        /// </summary>
        protected virtual void UpdateTimeSpan()
        {
            InvalidateVisual();
        }

        #endregion

        #region Overridden Methods

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);

            // Refreshed on every reparenting, so ChartControl stays null until the first visual
            // parent change.
            _chart = this.FindVisualParent<SignalAnalyzer>();
        }

        #endregion
    }
}
