/*
 * Draws the time axis: a line along the top edge, major ticks labelled with their times, and minor
 * ticks between them, spaced so that major labels are about 50 pixels apart. The drawings of
 * rendered labels are cached by their text from one render to the next.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RobotStudio.UI.DataRecorder
{
    class HorizontalAxis : TimeSpannedControl
    {
        private Typeface _typeFace = new Typeface("Arial");
        private Pen _pen;
        private Pen _minorTickPen;

        public HorizontalAxis()
        {
            _pen = new Pen(Brushes.Black, ChartUtils.RelDPI);
            _minorTickPen = new Pen(new SolidColorBrush(Color.FromRgb(80,80,80)), ChartUtils.RelDPI);
        }

        private Dictionary<string, DrawingGroup> _textToDrawing = new Dictionary<string, DrawingGroup>();
        protected override void OnRender(DrawingContext dc)
        {
            // Swaps in an empty cache on each render. Lookups use the old cache and only labels
            // drawn in this pass go into the new one, so labels that scrolled away are dropped.
            Dictionary<string, DrawingGroup> textToDrawing = _textToDrawing;
            _textToDrawing = new Dictionary<string, DrawingGroup>();

            double w = this.ActualWidth;
            double margin = 4;

            VmRange timeSpan = this.TimeSpan;
            if (timeSpan == null)
                return;

            int majorLineType;
            // Requests a grid step covering about 50 pixels in time units, e.g. a 10-second span
            // over 500 pixels asks for 1 second. majorLineType chooses the minor subdivision
            // below.
            double majorSize = ChartUtils.GetNextGridSize(50 * timeSpan.Length / w, out majorLineType);

            // Rounds the start down to a multiple of the step, so ticks fall on round times even
            // when the span starts between them.
            double t0 = Math.Floor(timeSpan.From / majorSize) * majorSize;

            double axispos = ChartUtils.SnapPos(0);
            dc.DrawLine(_pen, new Point(0, axispos), new Point(w, axispos));

            for (double t = t0 + majorSize; t < timeSpan.To; t += majorSize)
            {
                double x = ChartUtils.SnapPos(ChartUtils.TimeToPos(t, timeSpan, w));
                // Labels within 4 pixels of the right edge are skipped.
                if (x > w - margin)
                    continue;
                string text = t.ToString("0.###");

                DrawingGroup image;
                if (!textToDrawing.TryGetValue(text, out image))
                {
                    image = new DrawingGroup();
                    using (DrawingContext imdc = image.Open())
                    {
                        FormattedText dt = new FormattedText(text,
                            System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, _typeFace, 12, Brushes.Black, null, TextFormattingMode.Ideal);
                        // The label is centred horizontally on the tick, with its top at the
                        // margin.
                        imdc.DrawText(dt, new Point(-dt.Width / 2, 0));
                    }
                    image.Freeze();
                }
                _textToDrawing[text] = image;

                dc.PushTransform(new TranslateTransform(x, margin));
                dc.DrawDrawing(image);
                dc.Pop();
            }

            // A step of type 5 is split into 5 minor ticks; any other type is split into 10.
            double minorSize = majorLineType == 5 ? majorSize / 5 : majorSize / 10;
            int lineindex = 0;
            for (double t = t0; t < timeSpan.To; t += minorSize)
            {
                var pen = _minorTickPen;
                int lineExtent = 2;
                // Tick half-lengths: with type 5 each major tick gets 5 and the rest get 2;
                // otherwise every tenth tick gets 5, every fifth gets 3 and the rest get 2. The
                // index counts from t0, which is a major time.
                if (majorLineType == 5)
                {
                    if (lineindex % 5 == 0)
                    {
                        lineExtent = 5;
                        pen = _pen;
                    }
                }
                else
                {
                    if (lineindex % 5 == 0)
                    {
                        lineExtent = 3;
                        pen = _pen;
                    }
                    if (lineindex % 10 == 0)
                    {
                        lineExtent = 5;
                        pen = _pen;
                    }
                }
                // Incremented before the visibility check, so skipped ticks still advance the
                // count and major ticks stay on multiples.
                lineindex++;
                var x = ChartUtils.SnapPos(ChartUtils.TimeToPos(t, timeSpan, w));
                if (x < margin || x > w)
                    continue;

                // Ticks are centred on the axis line near y 0, shifted by half a pixel.
                dc.DrawLine(pen, new Point(x, -lineExtent + 0.5), new Point(x, lineExtent + 0.5));
            }
        }
    }
}
