/*
 * Holds the text events of one signal, loaded from the data store or appended live, and returns
 * those in a time window.
 */
using System.Collections.Generic;
using System.Linq;

namespace RobotStudio.UI.DataRecorder
{
    public class EventDataSource 
    {
        private VmRoot _root;
        private int _signalId;
        private List<VmEvent> _data;

        public EventDataSource(VmRoot root, int signalId, bool live)
        {
            _root = root;
            _signalId = signalId;
            if (live)
                _data = new List<VmEvent>();
            else
                _data = _root.DataStore.GetStringLogItemsBySignal(signalId).Select(i => new VmEvent() { Time = i.Time, Text = i.Value }).ToList();
        }

        public int SignalId
        {
            get { return _signalId; }
        }

        public IList<VmEvent> GetEvents(double startTime, double endTime)
        {
            // Steps back one from the first event at or after startTime, so the event just before
            // the window is included. For example, times 1, 4, 7 with start 5 and end 9 give 4 and
            // 7. When no event qualifies, -1 becomes -2 and is clamped to 0.
            int index = _data.FindIndex(item => item.Time >= startTime);
            index--;
            if (index < 0)
                index = 0;
            return _data.Skip(index).Where(item => item.Time <= endTime).ToList();
        }

        public void AddLiveEvent(VmEvent ev)
        {
            _data.Add(ev);
        }
    }
}
