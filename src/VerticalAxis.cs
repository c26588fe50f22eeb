/*
 * Draws a vertical value axis with labelled major ticks and finer minor ticks, and lets the user
 * reshape its range with the mouse. A plain left drag pans. A Ctrl drag zooms around the press
 * point in 1.02 steps per move, and the wheel zooms around the cursor in 1.1 steps. Each of these
 * turns off the root's AutoScale and writes the new range to the VmAxis chosen by Axis. OnRender
 * reads the Range dependency property, whose changes invalidate the visual, and mirrors the
 * drawing onto the right edge when the axis is not left-aligned.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace RobotStudio.UI.DataRecorder
{
    internal class VerticalAxis : FrameworkElement
    {
        #region Dependency Properties

        public static readonly DependencyProperty RangeProperty = DependencyProperty.Register(
            "Range", typeof (VmRange), typeof (VerticalAxis),
            new UIPropertyMetadata((d, e) => { ((VerticalAxis) d).InvalidateVisual(); }));

        public VmRange Range
        {
            get { return (VmRange) GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        #endregion

        #region Member Variables

        private Pen _pen;
        private Pen _minorTickPen;

        private Typeface _typeFace = new Typeface("Arial");

        /// <summary>
        /// Set on button down and both cleared on either button up; OnMouseMove acts on whichever
        /// one is set.
        /// </summary>
        private bool _isPanning, _isZooming;
        /// <summary>
        /// _startPos is the Y at the press and anchors both panning and drag zooming; _lastPos is
        /// the previous move's Y and serves only to find the zoom direction.
        /// </summary>
        private double _startPos, _lastPos;
        private VmRange _startRange;

        #endregion

        #region Constructors

        public VerticalAxis()
        {
            _pen = new Pen(Brushes.Black, ChartUtils.RelDPI);
            _minorTickPen = new Pen(new SolidColorBrush(Color.FromRgb(80, 80, 80)), ChartUtils.RelDPI);
        }

        #endregion

        #region Overridden Methods

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Focus();
            VmRoot root = DataContext as VmRoot;
            if (root == null)
                return;

            Point position = e.GetPosition(this);

            // Ctrl selects zooming; otherwise the hand cursor is forced through
            // Mouse.OverrideCursor until a button is released.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
                _isZooming = true;
            else
            {
                Mouse.OverrideCursor = Cursors.Hand;
                _isPanning = true;
            }

            root.AutoScale = false;
            _startPos = e.GetPosition(this).Y;
            _lastPos = _startPos;
            _startRange = Axis.Range;

            // Capture keeps move and up events arriving when the pointer leaves the axis mid-drag.
            CaptureMouse();
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Focus();
            VmRoot root = DataContext as VmRoot;
            if (root == null)
                return;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
            {
                _isZooming = true;
                _startPos = e.GetPosition(this).Y;
                _lastPos = _startPos;
                _startRange = Axis.Range;

                root.AutoScale = false;

                CaptureMouse();
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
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

            // Left unhandled so that elements further along the route still receive the move.
            e.Handled = false;
            VmRoot root = DataContext as VmRoot;

            if (_isPanning)
            {
                // With height 200 and a start range of 0..10 (20 pixels per unit), dragging up 40
                // pixels gives val 2 and a range of -2..8.
                double mousePos = _startPos - e.GetPosition(this).Y;
                // first get the pixels per value. At the beginning the visible range is _startRange.From.._startRange.To
                double pixPerValue = ActualHeight / _startRange.Length;

                // dy pixels is mousePos and needs to be translated in value dy
                double val = mousePos / pixPerValue;

                // from is _startRange.From and now should be _startRange.From - dy to avoid rounding errors
                double newFrom = _startRange.From - val;
                Axis.Range = new VmRange(newFrom, newFrom + _startRange.Length);
            }
            else if (_isZooming)
            {
                double mousePos = e.GetPosition(this).Y;
                // Each move event is one 1.02 step whatever the distance moved. Moving down gives
                // dir -1 and shrinks the span, moving up grows it, and no vertical change gives
                // dir 0 and leaves it unchanged.
                double dir = -Math.Sign(mousePos - _lastPos);
                // Remember last mouse point
                _lastPos = mousePos;

                Zoom(root, Axis, dir, _startPos, 1.02);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            VmRoot root = DataContext as VmRoot;
            if (root != null && root.MouseCrossHairs)
                root.RemoveTransientGuidelines();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);

            VmRoot root = DataContext as VmRoot;
            if (root == null)
                return;

            root.AutoScale = false;

            // A positive Delta gives dir -1, which divides the span by 1.1; a negative Delta
            // multiplies it by 1.1.
            double dir = -Math.Sign(e.Delta);
            Zoom(root, Axis, dir, e.GetPosition(this).Y, 1.1);
        }

        /// <summary>
        /// Rescales the span by pow to the power dir while keeping the value under mousePos at the
        /// same fraction of the range. For 0..10 with 2.5 under the cursor, scale is 0.25. Then dir
        /// -1 with pow 1.1 gives span 9.09 and from 2.5 - 2.27 = 0.23, so the range is 0.23..9.32
        /// with 2.5 still a quarter of the span above From.
        /// </summary>
        private void Zoom(VmRoot root, VmAxis axis, double dir, double mousePos, double pow)
        {
            VmRange range = this.Range;

            double mouseValue = ChartUtils.PosToValue(mousePos, range, ActualHeight);
            double scale = (mouseValue - range.From) / range.Length;
            double newSpan = range.Length * Math.Pow(pow, dir);
            double newFrom = mouseValue - newSpan * scale;

            axis.Range = new VmRange(newFrom, newFrom + newSpan);
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Picks one of the root's two axes by HorizontalAlignment; the cast throws if the
        /// DataContext is not a VmRoot.
        /// </summary>
        private VmAxis Axis
        {
            get
            {
                VmRoot root = (VmRoot) DataContext;
                if (HorizontalAlignment != HorizontalAlignment.Left)
                    return root.LeftAxis;
                return root.RightAxis;
            }
        }

        #endregion

        #region Rendering

        protected override void OnRender(DrawingContext dc)
        {
            double width = ActualWidth;
            double height = ActualHeight;
            double margin = 4;

            // Painting the whole area with a transparent brush makes every point hit-testable, so
            // mouse input reaches the axis between ticks.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, width, height));

            bool leftAligned = HorizontalAlignment == HorizontalAlignment.Left;
            // Moving the origin to the right edge lets the same code draw the axis line at x 0 and
            // place the labels at negative x, to its left.
            if (!leftAligned)
                dc.PushTransform(new TranslateTransform(width, 0));

            VmRange range = Range;
            if (range == null)
                return;

            int factor;
            // The requested step is the value spanned by 30 pixels, which ChartUtils rounds to a
            // grid size. factor 5 selects a five-part minor subdivision; any other value gives
            // tenths.
            double gridSize = ChartUtils.GetNextGridSize((30.0 * range.Length) / height, out factor);
            // First multiple of gridSize at or above From: with From 0.3 and gridSize 0.5, the
            // ceiling of 0.6 is 1, so labels start at 0.5.
            double start = Math.Ceiling(range.From/gridSize)*gridSize;

            #region Draw major lines
            double x = ChartUtils.SnapPos(0.0);
            dc.DrawLine(_pen, new Point(x, 0), new Point(x, height));

            for (double value = start; value < range.To; value += gridSize)
            {
                double pos = ChartUtils.SnapPos(ChartUtils.ValueToPos(value, range, height));
                // Skips labels whose snapped position is within 4 pixels of the top or below the
                // height. Labels show up to two decimals in the current culture, centred
                // vertically on their value.
                if (pos >= margin && pos <= height)
                {
                    FormattedText txt = new FormattedText(value.ToString("0.##"), System.Globalization.CultureInfo.CurrentCulture,
                                                  FlowDirection.LeftToRight, _typeFace, 12, Brushes.Black,
                                                  null, TextFormattingMode.Display);
                    if (leftAligned)
                        dc.DrawText(txt, new Point(margin*2, pos - txt.Height/2));
                    else
                        dc.DrawText(txt, new Point(-txt.Width - margin*2, pos - txt.Height/2));
                }
            }
            #endregion

            #region Draw minor lines
            double dMinors = factor == 5 ? gridSize/5.0 : gridSize/10.0;

            int c = 0;
            // Starting one grid step below the first label draws the ticks beneath it too. That
            // start is itself a multiple of gridSize, so c counts steps from a major value. With
            // factor 5, every fifth step is long (5); otherwise every tenth is long (5), every
            // other fifth is medium (3) and the rest are short (2).
            for (double value = start - gridSize; value < range.To; value += dMinors)
            {
                Pen p = _minorTickPen;
                int lineLength = 2;

                if (factor == 5)
                {
                    if (c % 5 == 0)
                    {
                        lineLength = 5;
                        p = _pen;
                    }
                }
                else
                {
                    if (c%5 == 0)
                    {
                        lineLength = 3;
                        p = _pen;
                    }
                    if (c%10 == 0)
                    {
                        lineLength = 5;
                        p = _pen;
                    }
                }

                c++;

                double pos = ChartUtils.SnapPos(ChartUtils.ValueToPos(value, range, height));

                if (pos >= margin && pos <= height)
                {
                    // Each tick straddles the axis line, reaching lineLength on either side of x
                    // 0.5.
                    dc.DrawLine(p, new Point(-lineLength + 0.5, pos), new Point(lineLength + 0.5, pos));
                }
            }
            #endregion

            if (!leftAligned)
                dc.Pop();
        }

        #endregion

    }
}
