/*
 * Holds a time-ordered list of on/off changes for one signal and turns it into the time segments
 * during which the signal was on. Recorded data is loaded from the data store, while live data
 * starts empty and is filled by AddLiveValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RobotStudio.UI.DataRecorder
{
    public class DigitalSignalSource
    {
        private VmRoot _root;
        private int _signalId;
        private List<Tuple<double, bool>> _data;

        public DigitalSignalSource(VmRoot root, int signalId, bool live)
        {
            _root = root;
            _signalId = signalId;
            if (live)
                _data = new List<Tuple<double, bool>>();
            else
                _data = _root.DataStore.GetBitLogItemsBySignal(signalId).Select(i => new Tuple<double, bool>(i.Time, i.Value)).ToList();
        }

        public int SignalId
        {
            get { return _signalId; }
        }

        /// <summary>
        /// Pairs each change to on with the next change to off; repeated on or off values are
        /// ignored. Example: (1,on), (3,off), (5,on) with start 2, end 10 and a root duration of 8
        /// gives [1,3] and [5,8].
        /// </summary>
        public IList<VmRange> GetSegments(double startTime, double endTime)
        {
            List<VmRange> segments = new List<VmRange>();

            double? segmentBegin = null;
            foreach (var item in _data)
            {
                if (item.Item2)
                {
                    // enter state
                    if (segmentBegin == null)
                    {
                        // A change to on after endTime stops the scan, which relies on the items
                        // being in ascending time order.
                        if (item.Item1 > endTime)
                            break;
                        segmentBegin = item.Item1;
                    }
                }
                else
                {
                    // leave state
                    if (segmentBegin != null)
                    {
                        // A segment that ends at or before startTime lies outside the window and
                        // is dropped.
                        if (item.Item1 > startTime)
                            segments.Add(new VmRange(segmentBegin.Value, item.Item1));
                        segmentBegin = null;
                    }
                }
            }
            // A segment still open after the last change runs to the recording duration.
            if (segmentBegin != null && segmentBegin.Value < _root.Duration)
                segments.Add(new VmRange(segmentBegin.Value, _root.Duration));

            return segments;
        }

        public void AddLiveValue(double time, bool value)
        {
            _data.Add(new Tuple<double, bool>(time, value));
        }

    }
}
