/*
 * Wraps a database session for the session list, together with a flag, fixed at creation, that
 * marks the live recording; VmRoot uses the flag for live-data handling, and Caption uses it for
 * the text.
 */
using System;
using System.Windows;

namespace RobotStudio.UI.DataRecorder {
    public class VmSession {
        private DataRecorderDBSink.Session _dbSession;
        private bool _live;

        public VmSession(DataRecorderDBSink.Session dbSession, bool live) {
            this._dbSession = dbSession;
            this._live = live;
        }

        public DataRecorderDBSink.Session DBSession
        {
            get { return _dbSession; }
        }

        public bool Live
        {
            get { return _live; }
        }

        /// <summary>
        /// A finished session shows its local start time and its duration rounded to whole seconds,
        /// so 12.6 s gives "(13s)"; an unfinished, non-live session shows only the start time.
        /// </summary>
        public string Caption
        {
            get
            {
                if (_dbSession == null) {
                    return "Test Data";
                }

                if (_live) {
                    return Resources.LiveSession;
                } else if (_dbSession.End.HasValue) {
                    return string.Format("{0} ({1}s)", _dbSession.Start.ToLocalTime().ToString(), Math.Round(_dbSession.Duration.Value));
                } else {
                    return _dbSession.Start.ToLocalTime().ToString();
                }

            }
        }
    }
}
