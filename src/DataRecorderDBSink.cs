using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;
using System.Data.Linq.Mapping;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using ABB.Robotics.RobotStudio.Diagnostics;

namespace RobotStudio.UI.DataRecorder
{
    /// <summary>
    /// This DataRecorder sink stores all logs in a database file.
    /// </summary>
    public sealed class DataRecorderDBSink : DataRecorderSinkBase2, IDisposable
    {
        /// <summary>
        /// Raised when a session has been removed from this sink.
        /// </summary>
        public event EventHandler<SessionRemovedEventArgs> SessionRemoved;
        /// <summary>
        /// Raised when a session has been added to this sink.
        /// </summary>
        public event EventHandler<SessionAddedEventArgs> SessionAdded;
        /// <summary>
        /// Raised when a session has been started. The session might not have been added yet.
        /// </summary>
        public event EventHandler<SessionStartedEventArgs> SessionStarted;
        /// <summary>
        /// Raised when a session has been stopped. The session might not have been added yet.
        /// </summary>
        public event EventHandler<SessionEndedEventArgs> SessionEnded;
        /// <summary>
        /// Raised when a session name has changed.
        /// </summary>
        public event EventHandler<SessionNameChangedEventArgs> SessionNameChanged;
        /// <summary>
        /// Raised when new data item has been added.
        /// </summary>
        public event EventHandler<DataAddedEventArgs> DataAdded;

        private int _curSession;
        private SqlCeConnection _connection;

        private SqlCeCommand _insertDataCommandLogItemNumber;
        private SqlCeCommand _insertDataCommandLogItemBit;
        private SqlCeCommand _insertDataCommandLogItemString;

        private Dictionary<string, int> _signalMap = new Dictionary<string, int>();
        private Dictionary<string, int> _signalEnabledMap = new Dictionary<string, int>();

        private ConcurrentQueue<LogData> _queuedLogData = new ConcurrentQueue<LogData>();
        private AutoResetEvent _sessionClosedEvent = new AutoResetEvent(false);

        private string _password = "";

        private DataStore _dbStuff;

        private Thread _writerThread;

        // The connection is not thread-safe: the writer thread and the callers' threads take this
        // lock for every use of it.
        private object _connectionLock = new object();

        private int _numberLogItems;

        /// <summary>
        /// Console ctor
        /// </summary>
        /// <param name="sinkId">User provided ID for the sink.</param>
        /// <param name="fileName">File name of database file.</param>
        /// <param name="signals">Signals to add.</param>
        /// <param name="password">Password of the database</param>
        public DataRecorderDBSink(string sinkId, string fileName, IList<DataRecorderSignal> signals, string password)
            : base(sinkId, signals) {
            _password = password;
            Enabled = false;
            FileName = fileName;
            // A missing file is created with the full schema; an existing one is opened and
            // cleaned. In both paths _connection is open once this branch ends, and the
            // TableDirect commands below depend on it.
            if (!File.Exists(fileName)) {
                CreateDBFile(fileName);
            }
            else {
                _connection = new SqlCeConnection(GetConnectionString(fileName));
                _connection.Open();
                Healing();
            }

            // NumberSessions is counted after Healing, so sessions removed on open are not
            // included.
            NumberSessions = DBStuff.GetSessions().Count;
            // TableDirect commands open the whole table as an updatable result set.
            // WriteQueuedData inserts through them without any SQL text.
            _insertDataCommandLogItemNumber = new SqlCeCommand("LogItemNumber", _connection);
            _insertDataCommandLogItemNumber.CommandType = CommandType.TableDirect;
            _insertDataCommandLogItemBit = new SqlCeCommand("LogItemBit", _connection);
            _insertDataCommandLogItemBit.CommandType = CommandType.TableDirect;
            _insertDataCommandLogItemString = new SqlCeCommand("LogItemString", _connection);
            _insertDataCommandLogItemString.CommandType = CommandType.TableDirect;
        }

        /// <summary>
        /// Console ctor
        /// </summary>
        /// <param name="sinkId">User provided ID for the sink.</param>
        /// <param name="fileName">File name of database file.</param>
        /// <param name="signals">Signals to add.</param>
        public DataRecorderDBSink(string sinkId, string fileName, IList<DataRecorderSignal> signals)
            : this(sinkId, fileName, signals, string.Empty) {
        }

        /// <summary>
        /// Runs once on an existing file, before the insert commands are created. Any failure is
        /// swallowed, so an unreadable file still lets construction go on.
        /// </summary>
        private void Healing() {
            try {
                bool deleted = false;
                // Sessions with no end time or no log items are removed on open; they come from a
                // recording that did not reach OnStop or that wrote nothing. DeleteSession is
                // called with sendEvent false, so no SessionRemoved is raised while the sink is
                // still being built.
                foreach (var session in DBStuff.GetSessions().Where(s => !s.End.HasValue || s.NumberLogItems == 0).ToArray()) {
                    if (DBStuff.DeleteSession(session.SessionId, false)) {
                        deleted = true;
                    }
                }

                // Compacting closes and reopens the connection, so it runs only when a row was
                // really removed.
                if (deleted) {
                    DBStuff.CompactDB();
                }

            } catch {
            }
        }

        /// <summary>
        /// contains the number of sessions in the Sink, internal use only
        /// </summary>
        public int NumberSessions {
            get;
            internal set;
        }

        /// <summary>
        /// Database sink version.
        /// </summary>
        public static string Version {
            get { return "DBSink_version_0.75"; }
        }

        /// <summary>
        /// Database file name.
        /// </summary>
        public string FileName {
            get;
            private set;
        }

        public override string ToString() {
            if (!string.IsNullOrEmpty(DisplayName)) {
                return DisplayName;
            }

            return Id;
        }

        /// <summary>
        /// Builds the schema in one transaction. Deleting a Session row cascades to Signal, and
        /// from Signal to SignalEnabled and to all three LogItem tables. DeleteSession depends on
        /// this cascade and issues only a single DELETE.
        /// </summary>
        private void CreateDBFile(string fileName) {
            string[] createTablesStatements = new[] {
                "CREATE TABLE Session(" +
                    "SessionId int NOT NULL IDENTITY CONSTRAINT SessionId_PK PRIMARY KEY," +
                    "SessionStart datetime," +
                    "SessionEnd datetime," + 
                    "SessionName ntext NOT NULL," +
                    "Duration float," +
                    "NumberLogItems int NOT NULL)",
                "CREATE TABLE Signal (" +
                    "SignalId int NOT NULL IDENTITY CONSTRAINT SignalId_PK PRIMARY KEY," +
                    "SessionId int NOT NULL," +
                    "Id ntext NOT NULL, " +
                    "SignalDataType int NOT NULL," +
                    "SignalInterpolationType int NOT NULL," +
                    "Quantity int NOT NULL, " +
                    "SignalDisplayPath ntext NOT NULL, " +
                    "Tag ntext NOT NULL, " +
                    "CONSTRAINT FK_Signal_SessionId FOREIGN KEY (SessionId) REFERENCES Session(SessionId) ON DELETE CASCADE)",
                "CREATE INDEX IX_Signal_SessionId ON Signal (SessionId)",
                "CREATE TABLE SignalEnabled (" +
                    "SignalEnabledId int NOT NULL IDENTITY CONSTRAINT SignalEnabledId_PK PRIMARY KEY, " +
                    "SignalId int NOT NULL, " +
                    "SignalEnabledStart float NOT NULL, " +
                    "SignalEnabledEnd float NOT NULL, " +
                    "CONSTRAINT FK_SignalEnabled_SignalId FOREIGN KEY (SignalId) REFERENCES Signal(SignalId) ON DELETE CASCADE)",
                "CREATE INDEX IX_SignalEnabled_SignalId ON SignalEnabled (SignalId)",
                "CREATE TABLE LogItemNumber (" +
                    "SignalId int NOT NULL, " +
                    "Time int NOT NULL, " +
                    "Value real NOT NULL, " +
                    "CONSTRAINT FK_LogItemFloat_SignalId FOREIGN KEY (SignalId) REFERENCES Signal(SignalId) ON DELETE CASCADE)",
                "CREATE INDEX IX_LogItemNumber_SignalId ON LogItemNumber (SignalId)",
                "CREATE TABLE LogItemBit (" +
                    "SignalId int NOT NULL, " +
                    "Time int NOT NULL, " +
                    "Value bit NOT NULL, " +
                    "CONSTRAINT FK_LogItemInt_SignalId FOREIGN KEY (SignalId) REFERENCES Signal(SignalId) ON DELETE CASCADE)",
                "CREATE INDEX IX_LogItemBit_SignalId ON LogItemBit (SignalId)",
                "CREATE TABLE LogItemString (" +
                    "SignalId int NOT NULL, " +
                    "Time int NOT NULL, " +
                    "Value ntext NOT NULL, " +
                    "CONSTRAINT FK_LogItemString_SignalId FOREIGN KEY (SignalId) REFERENCES Signal(SignalId) ON DELETE CASCADE)",
                "CREATE INDEX IX_LogItemString_SignalId ON LogItemString (SignalId)"
            };

            string connStr = GetConnectionString(fileName);

            using (SqlCeEngine engine = new SqlCeEngine(connStr)) {
                engine.CreateDatabase();
            }

            _connection = new SqlCeConnection(connStr);

            _connection.Open();

            using (SqlCeCommand sqlCmd = _connection.CreateCommand()) {
                sqlCmd.Transaction = _connection.BeginTransaction();

                try {
                    foreach (var statement in createTablesStatements) {
                        sqlCmd.CommandText = statement;
                        sqlCmd.ExecuteNonQuery();
                    }
                    
                    // If any statement fails, the transaction is rolled back and the error is
                    // swallowed. The file then exists with no tables, and the next open takes the
                    // Healing path on it.
                    sqlCmd.Transaction.Commit(CommitMode.Immediate);
                } catch {
                    try {
                        sqlCmd.Transaction.Rollback();
                    } catch { }
                }
            }
        }

        /// <summary>
        /// Called before DataRecorderSink.FireOnStart.
        /// </summary>
        protected override void OnStart() {
            base.OnStart();

            // State from an earlier session is cleared before the new row is inserted, so if the
            // insert fails, _curSession stays 0 and every later hook returns early.
            _curSession = 0;
            _signalMap.Clear();
            _signalEnabledMap.Clear();
            _numberLogItems = 0;

            DateTime utcNow = DateTime.UtcNow;

            SqlCeTransaction trans = _connection.BeginTransaction();

            try {
                using (SqlCeCommand sqlCmd = new SqlCeCommand(
                    "INSERT INTO Session (SessionStart, SessionName, NumberLogItems) VALUES (@sessionStart, @sessionName, @numberLogItems)", 
                    _connection, 
                    trans)) {
                    
                    sqlCmd.Parameters.Add("sessionStart", utcNow);
                    // The default name is the local start time in the current culture's format;
                    // SessionStart itself is stored in UTC.
                    sqlCmd.Parameters.Add("sessionName", utcNow.ToLocalTime().ToString());
                    sqlCmd.Parameters.Add("numberLogItems", _numberLogItems);
                    sqlCmd.ExecuteNonQuery();
                }

                // @@IDENTITY is read on the same connection and transaction as the insert, so it
                // returns the new SessionId.
                using (SqlCeCommand sqlCmd = new SqlCeCommand("SELECT @@IDENTITY AS [IDENTITY]", _connection, trans)) {
                    _curSession = Convert.ToInt32(sqlCmd.ExecuteScalar());
                }

                trans.Commit(CommitMode.Immediate);

                NumberSessions = DBStuff.GetSessions().Count;
            } catch {
                try {
                    trans.Rollback();
                } catch { }

                // If creating the row fails, no writer thread is started and SessionStarted is not
                // raised.
                _curSession = 0;
                return;
            }

            if (SessionStarted != null) {
                SessionStarted(this, new SessionStartedEventArgs(_curSession));
            }

            // The event is reset before the thread starts, so a Set left over from the previous
            // stop cannot end the new writer at once.
            _sessionClosedEvent.Reset();
            _writerThread = new Thread(LogWriterThread) { IsBackground = true, Name = "DBSinkLogwriter" };
            _writerThread.Start();
        }

        /// <summary>
        /// Called before DataRecorderSink.FireOnStop.
        /// </summary>
        protected override void OnStop(double duration) {
            base.OnStop(duration);

            // Returns when OnStart failed or no session is running; _writerThread may be null in
            // that case.
            if (_curSession == 0) {
                return;
            }

            try {
                // Signals the writer to drain the queue one last time and exit; see
                // LogWriterThread.
                _sessionClosedEvent.Set();

                // Waits at most 10 s. On timeout the thread is aborted and anything still queued
                // is dropped, so it cannot be written into the next session.
                if (!_writerThread.Join(10000)) {
                    ApplicationLogger.LogError("DataRecorderDBSink: Writer thread did not exit in time.");
                    _writerThread.Abort();

                    // Writer thread didn't exit in time. Clear the queue.
                    LogData dummy;
                    while (_queuedLogData.TryDequeue(out dummy)) {
                    }
                }

                lock (_connectionLock) {
                    SqlCeTransaction trans = _connection.BeginTransaction();

                    // NumberLogItems is written after the writer thread has drained the queue, so the
                    // stored row counts every item written, as the zero check below does.
                    using (SqlCeCommand sqlCmd = new SqlCeCommand("UPDATE Session SET SessionEnd=@sessionEnd, NumberLogItems=@numberLogItems, Duration=@duration WHERE SessionId=@sessionId", _connection, trans)) {
                        sqlCmd.Parameters.Add("sessionEnd", DateTime.UtcNow);
                        sqlCmd.Parameters.Add("sessionId", _curSession);
                        sqlCmd.Parameters.Add("numberLogItems", _numberLogItems);
                        sqlCmd.Parameters.Add("duration", duration);
                        sqlCmd.ExecuteNonQuery();
                        trans.Commit(CommitMode.Immediate);
                    }
                }

                if (SessionEnded != null) {
                    SessionEnded(this, new SessionEndedEventArgs(_curSession));    
                }

                // A session that recorded nothing is deleted without a SessionRemoved event, so
                // listeners see SessionEnded but never SessionAdded for it.
                if (_numberLogItems > 0) {
                    if (SessionAdded != null) {
                        SessionAdded(this, new SessionAddedEventArgs(_curSession));
                    }
                } else {
                    DBStuff.DeleteSession(_curSession, false);               
                }
            }
            finally {
                _writerThread = null;
                _curSession = 0;
                _numberLogItems = 0;
            }
        }

        /// <summary>
        /// Called before DataRecorderSink.FireOnSignalsEnabled.
        /// </summary>
        protected override void OnSignalsEnabled(double time, IEnumerable<DataRecorderSignal> signals) {
            // Works in two transactions. The first adds Signal rows for ids not yet seen in this
            // session. The second opens an enabled interval for every signal passed in.
            if (_curSession == 0) {
                return;
            }

            lock (_connectionLock) {
                SqlCeTransaction trans = _connection.BeginTransaction();

                foreach (var signal in signals) {
                    int signalId = 0;

                    // _signalMap is cleared only in OnStart, so a signal gets one Signal row per
                    // session however often it is re-enabled.
                    if (!_signalMap.TryGetValue(signal.Id, out signalId)) {
                        try {
                            using (SqlCeCommand sqlCmd = new SqlCeCommand("INSERT INTO Signal (Id, SignalDataType, SignalInterpolationType, Quantity, SignalDisplayPath, SessionId, Tag) VALUES (@Id, @signalDataType, @signalInterpolationType, @quantity, @signalDisplayPath, @sessionId, @tag)", _connection, trans)) {
                                sqlCmd.CommandType = CommandType.Text;
                                sqlCmd.Parameters.Add("Id", signal.Id);
                                sqlCmd.Parameters.Add("signalDisplayPath", signal.DisplayPath);
                                sqlCmd.Parameters.Add("signalDataType", signal.Info.DataType);
                                sqlCmd.Parameters.Add("signalInterpolationType", signal.Info.InterpolationType);
                                sqlCmd.Parameters.Add("quantity", signal.Info.Quantity);
                                sqlCmd.Parameters.Add("sessionId", _curSession);
                                sqlCmd.Parameters.Add("tag", signal.Info.Tag);
                                sqlCmd.ExecuteNonQuery();
                            }

                            using (SqlCeCommand sqlCmd = new SqlCeCommand("SELECT @@IDENTITY AS [IDENTITY]", _connection, trans)) {
                                signalId = Convert.ToInt32(sqlCmd.ExecuteScalar());
                            }

                            _signalMap.Add(signal.Id, signalId);
                        } catch {
                            try {
                                trans.Rollback();
                            } catch { }
                            // On failure, everything in the current batch is rolled back. Ids already
                            // added to _signalMap in this loop then point to rows that were never
                            // committed.
                            return;
                        }
                    }
                }
                trans.Commit(CommitMode.Immediate);

                trans = _connection.BeginTransaction();

                foreach (var signal in signals) {
                    // A signal that is still enabled keeps its open interval and gets no second one.
                    if (_signalEnabledMap.ContainsKey(signal.Id)) {
                        continue;
                    }

                    try {
                        int signalEnabledId;

                        using (SqlCeCommand sqlCmd = new SqlCeCommand("INSERT INTO SignalEnabled (SignalId, SignalEnabledStart, SignalEnabledEnd) VALUES (@signalId, @signalEnabledStart, @signalEnabledEnd)", _connection, trans)) {
                            sqlCmd.CommandType = CommandType.Text;
                            sqlCmd.Parameters.Add("signalId", _signalMap[signal.Id]);
                            sqlCmd.Parameters.Add("signalEnabledStart", time);
                            // -1 marks an interval that is still open; OnSignalsDisabled overwrites it
                            // with the real end time.
                            sqlCmd.Parameters.Add("signalEnabledEnd", -1);
                            sqlCmd.ExecuteNonQuery();
                        }

                        using (SqlCeCommand sqlCmd = new SqlCeCommand("SELECT @@IDENTITY AS [IDENTITY]", _connection, trans)) {
                            signalEnabledId = Convert.ToInt32(sqlCmd.ExecuteScalar());
                        }

                        _signalEnabledMap.Add(signal.Id, signalEnabledId);
                    } catch {
                        try {
                            trans.Rollback();
                        } catch { }
                        return;
                    }
                }

                trans.Commit(CommitMode.Immediate);
            }
        }

        /// <summary>
        /// Called before DataRecorderSink.FireOnSignalsDisabled.
        /// </summary>
        protected override void OnSignalsDisabled(double time, IEnumerable<DataRecorderSignal> signals) {
            if (_curSession == 0) {
                return;
            }

            lock (_connectionLock) {
                SqlCeTransaction trans = _connection.BeginTransaction();

                foreach (var signal in signals) {
                    int signalEnabledId = 0;
                    // Signals with no open interval are skipped, so disabling twice or disabling an
                    // unknown signal has no effect.
                    if (_signalEnabledMap.TryGetValue(signal.Id, out signalEnabledId)) {
                        using (SqlCeCommand sqlCmd = new SqlCeCommand("UPDATE SignalEnabled SET SignalEnabledEnd=@signalEnabledEnd WHERE SignalEnabledId=@signalEnabledId", _connection, trans)) {
                            sqlCmd.Parameters.Add("signalEnabledEnd", time);
                            sqlCmd.Parameters.Add("signalEnabledId", signalEnabledId);
                            sqlCmd.ExecuteNonQuery();
                        }

                        _signalEnabledMap.Remove(signal.Id);
                    }
                }

                trans.Commit(CommitMode.Immediate);
            }
        }

        /// <summary>
        /// Log data writer thread
        /// </summary>
        public void LogWriterThread() {
            // Polls the queue every 200 ms until OnStop sets the event, then drains once more.
            // This catches items enqueued between the last poll and the stop.
            try {
                while (!_sessionClosedEvent.WaitOne(200)) {
                    lock (_connectionLock) {
                        WriteQueuedData();
                    }
                }
                lock (_connectionLock) {
                    WriteQueuedData();
                }
            }
            catch (Exception ex) {
                ApplicationLogger.LogException(ex);
            }
        }


        private void WriteQueuedData() {
            // A new updatable result set is opened on each pass and closed in finally, so table
            // locks are held only while a batch is written.
            SqlCeResultSet resultSetNumber = _insertDataCommandLogItemNumber.ExecuteResultSet(ResultSetOptions.Updatable);
            SqlCeResultSet resultSetBit = _insertDataCommandLogItemBit.ExecuteResultSet(ResultSetOptions.Updatable);
            SqlCeResultSet resultSetString = _insertDataCommandLogItemString.ExecuteResultSet(ResultSetOptions.Updatable);
            try {
                LogData logData;
                while (_queuedLogData.TryDequeue(out logData)) {
                    try {
                        SqlCeResultSet rs;
                        object val = null;

                        switch (logData.DataType) {
                            case SignalDataType.SignalNumber:
                                rs = resultSetNumber;
                                val = Convert.ToSingle(logData.Value, CultureInfo.InvariantCulture);
                                break;
                            case SignalDataType.SignalBoolean:
                                rs = resultSetBit;
                                // A boolean may arrive as a numeric string. For example, "1"
                                // becomes int 1, which becomes true. Any other string type throws,
                                // and that item is skipped.
                                val = Convert.ToBoolean(logData.Value is String ? int.Parse((string)logData.Value) : logData.Value, CultureInfo.InvariantCulture);
                                break;
                            case SignalDataType.SignalText:
                                rs = resultSetString;
                                val = logData.Value.ToString();
                                break;
                            default:
                                // Unknown data types are dropped and not counted in
                                // _numberLogItems.
                                continue;
                        }

                        SqlCeUpdatableRecord record = rs.CreateRecord();
                        record["SignalId"] = logData.SignalId;
                        record["Time"] = logData.InternalTime;
                        record["Value"] = val;

                        rs.Insert(record);

                        // This counter is incremented on the writer thread and read and reset on
                        // the caller's thread. It decides whether OnStop keeps the session.
                        _numberLogItems++;
                    } catch {
                    }
                }
            } finally {
                resultSetNumber.Close();
                resultSetBit.Close();
                resultSetString.Close();
            }
        }

        struct LogData {
            public int SignalId;
            public double Time;
            /// <summary>
            /// Times are stored as whole milliseconds and truncated toward zero. For example,
            /// 1.2345 s becomes 1234. Times above about 2147483 s, roughly 24.8 days, overflow int.
            /// </summary>
            public int InternalTime { get { return (int)(Time*1000); } }
            public object Value;
            public SignalDataType DataType;
        };

        /// <summary>
        /// Data for a signal that was never enabled in this session has no SignalId and is ignored.
        /// </summary>
        protected override void OnData(double time, DataRecorderSignal signal, object value) {
            if (_curSession == 0) {
                return;
            }

            int signalId = 0;
            if (!_signalMap.TryGetValue(signal.Id, out signalId)) {
                return;
            }

            LogData logData = new LogData {
                SignalId = signalId,
                Time = time,
                Value = value,
                DataType = signal.Info.DataType
            };

            // The value is only queued here; it is written later on the writer thread. A failure
            // during that write does not affect the DataAdded event raised below.
            _queuedLogData.Enqueue(logData);

            // Fire DataAdded
            if(DataAdded != null) {
                ILogItem logItem = null;
                switch (logData.DataType)
                {
                    case SignalDataType.SignalNumber:
                        logItem = new LogItemNumber { SignalId = signalId, Time = time, Value = Convert.ToSingle(value, CultureInfo.InvariantCulture) };
                        break;
                    case SignalDataType.SignalBoolean:
                        // Conversion mirrors WriteQueuedData, but here a bad value throws to the
                        // caller instead of being skipped.
                        object objValue = value is string ? int.Parse((string)value) : value;
                        logItem = new LogItemBit { SignalId = signalId, Time = time, Value = Convert.ToBoolean(objValue, CultureInfo.InvariantCulture) };
                        break;
                    case SignalDataType.SignalText:
                        logItem = new LogItemString { SignalId = signalId, Time = time, Value = value.ToString() };
                        break;
                    default:
                        break;
                }

                // For an unknown data type, LogItem is null.
                DataAdded(this, new DataAddedEventArgs(logItem));
            }
        }
 
        /// <summary>
        /// Provides database table abstraction for Session.
        /// <para>DataContext is provided through the DataStore class.</para>
        /// <para>Use a transaction instead of the DataStore.DataContext if this class is used internally for updates.</para>
        /// </summary>
        [Table()]
        public class Session {
            /// <summary>
            /// Session ID.
            /// </summary>
            [Column(Name = "SessionId")]
            public int SessionId { get; private set; }

            /// <summary>
            /// Session name.
            /// </summary>
            [Column(Name = "SessionName")]
            public string Name { get; private set; }

            /// <summary>
            /// Session start.
            /// </summary>
            [Column(Name = "SessionStart")]
            public DateTime Start { get; private set; }

            /// <summary>
            /// Session end.
            /// </summary>
            [Column(Name = "SessionEnd")]
            public DateTime? End { get; private set; }

            /// <summary>
            /// Number of log items in this session.
            /// </summary>
            [Column(Name = "NumberLogItems")]
            public int NumberLogItems { get; private set; }

            /// <summary>
            /// The duration of the session. This value is only valid if the session has been closed correctly.
            /// </summary>
            [Column(Name = "Duration")]
            public double? Duration { get; private set; }
        }

        /// <summary>
        /// Provides database table abstraction for SignalEnabled.
        /// <para>DataContext is provided through the DataStore class.</para>
        /// <para>Use a transaction instead of the DataStore.DataContext if this class is used internally for updates.</para>
        /// </summary>
        [Table()]
        public class SignalEnabled {
            /// <summary>
            /// Signal enabled ID.
            /// </summary>
            [Column(Name = "SignalEnabledId")]
            public int SignalEnabledId { get; private set; }

            /// <summary>
            /// Signal ID.
            /// </summary>
            [Column(Name = "SignalId")]
            public int SignalId { get; private set; }

            /// <summary>
            /// Signal enabled start time.
            /// </summary>
            [Column(Name = "SignalEnabledStart")]
            public double Start { get; private set; }

            /// <summary>
            /// Signal enabled end time.
            /// </summary>
            [Column(Name = "SignalEnabledEnd")]
            public double End { get; private set; }
        }

        /// <summary>
        /// Provides database table abstraction for Signal.
        /// <para>DataContext is provided through the DataStore class.</para>
        /// <para>Use a transaction instead of the DataStore.DataContext if this class is used internally for updates.</para>
        /// </summary>
        [Table()]
        public class Signal {
            /// <summary>
            /// Signal ID.
            /// </summary>
            [Column(Name = "SignalId")]
            public int SignalId { get; private set; }

            /// <summary>
            /// Session ID.
            /// </summary>
            [Column(Name = "SessionId")]
            public int SessionId { get; private set; }

            /// <summary>
            /// Signal ID.
            /// </summary>
            [Column(Name = "Id")]
            public string Id { get; private set; }

            /// <summary>
            /// Signal data type.
            /// </summary>
            [Column(Name = "SignalDataType", DbType = "INT NOT NULL", CanBeNull = false)]
            public SignalDataType DataType { get; private set; }

            /// <summary>
            /// Signal interpolation type.
            /// </summary>
            [Column(Name = "SignalInterpolationType", DbType = "INT NOT NULL", CanBeNull = false)]
            public SignalInterpolationType InterpolationType { get; private set; }

            /// <summary>
            /// Signal quantity.
            /// </summary>
            [Column(Name = "Quantity", DbType = "INT NOT NULL", CanBeNull = false)]
            public BuiltinQuantity Quantity { get; private set; }

            /// <summary>
            /// Signal display path.
            /// </summary>
            [Column(Name = "SignalDisplayPath")]
            public string DisplayPath { get; private set; }

            /// <summary>
            /// Signal tag.
            /// </summary>
            [Column(Name = "Tag")]
            public string Tag { get; private set; }
        }

        /// <summary>
        /// Interface for log items.
        /// </summary>
        public interface ILogItem {
            /// <summary>
            /// link to Signal.SignalId
            /// </summary>
            int SignalId { get; }

            /// <summary>
            /// Time of log item. In seconds since DataRecorder started (or drop the *0.001 and get milliseconds)
            /// </summary>
            double Time { get; }

            /// <summary>
            /// Value as object to make it easier to work with
            /// </summary>
            object ValueObject { get; }

            /// <summary>
            /// Time as internal int representation to save space (or skip *0.001 to get milliseconds)
            /// </summary>
            int InternalTime { get; }
        }

        /// <summary>
        /// LogItem of type double
        /// </summary>
        [Table()]
        public class LogItemNumber : ILogItem {

            /// <summary>
            /// link to Signal.SignalId
            /// </summary>
            [Column(Name = "SignalId")]
            public int SignalId { get; internal set; }

            /// <summary>
            /// Internal time storage
            /// </summary>
            [Column(Name = "Time")]
            public int InternalTime { get; internal set; }

            /// <summary>
            /// Value of log item
            /// </summary>
            [Column(Name = "Value")]
            public float Value { get; internal set; }

            /// <summary>
            /// Value as object
            /// </summary>
            public object ValueObject {
                get { return Value; }
            }

            /// <summary>
            /// Time of log item. In seconds since DataRecorder started (or drop the *0.001 and get milliseconds)
            /// </summary>
            public double Time {
                // The read-back time is the truncated millisecond value. For example, 1.2345 s is
                // stored as 1234 and read back as 1.234.
                get { return InternalTime*0.001; }
                internal set { InternalTime = (int)(value*1000); }
            }
        }

        /// <summary>
        /// LogItem of type bool
        /// </summary>
        [Table()]
        public class LogItemBit : ILogItem {
            /// <summary>
            /// link to Signal.SignalId
            /// </summary>
            [Column(Name = "SignalId")]
            public int SignalId { get; internal set; }

            /// <summary>
            /// Internal time storage
            /// </summary>
            [Column(Name = "Time")]
            public int InternalTime { get; internal set; }

            /// <summary>
            /// Value of log item
            /// </summary>
            [Column(Name = "Value")]
            public bool Value { get; internal set; }

            /// <summary>
            /// Value as object
            /// </summary>
            public object ValueObject {
                get { return Value; }
            }

            /// <summary>
            /// Time of log item. In seconds since DataRecorder started (or drop the *0.001 and get milliseconds)
            /// </summary>
            public double Time {
                get { return InternalTime*0.001; }
                internal set { InternalTime = (int)(value*1000); }
            }
        }


        /// <summary>
        /// LogItem of type string
        /// </summary>
        [Table()]
        public class LogItemString : ILogItem {
            /// <summary>
            /// link to Signal.SignalId
            /// </summary>
            [Column(Name = "SignalId")]
            public int SignalId { get; internal set; }

            /// <summary>
            /// Internal time storage
            /// </summary>
            [Column(Name = "Time")]
            public int InternalTime { get; internal set; }

            /// <summary>
            /// Value of log item
            /// </summary>
            [Column(Name = "Value")]
            public string Value { get; internal set; }

            /// <summary>
            /// Value as object
            /// </summary>
            public object ValueObject {
                get { return Value; }
            }

            /// <summary>
            /// Time of log item. In seconds since DataRecorder started (or drop the *0.001 and get milliseconds)
            /// </summary>
            public double Time {
                get { return InternalTime * 0.001; }
                internal set { InternalTime = (int) (value*1000); }
            }
        }


        /// <summary>
        /// Event args for SessionAdded.
        /// </summary>
        public sealed class SessionAddedEventArgs : EventArgs {
            internal SessionAddedEventArgs(int sessionId) {
                SessionId = sessionId;
            }

            /// <summary>
            /// The ID of the session that was added for the sink.
            /// </summary>
            public int SessionId { get; private set; }
        }

        /// <summary>
        /// Event args for SessionRemoved.
        /// </summary>
        public sealed class SessionRemovedEventArgs : EventArgs {
            internal SessionRemovedEventArgs(Session session) {
                Session = session;
            }

            /// <summary>
            /// The session that was removed from this sink.
            /// </summary>
            public Session Session { get; private set; }
        }

        /// <summary>
        /// Event args for SessionStarted.
        /// </summary>
        public sealed class SessionStartedEventArgs : EventArgs {
            internal SessionStartedEventArgs(int sessionId) {
                SessionId = sessionId;
            }

            /// <summary>
            /// The ID of the session that just started.
            /// </summary>
            public int SessionId { get; private set; }
        }

        /// <summary>
        /// Event args for SessionEnded.
        /// </summary>
        public sealed class SessionEndedEventArgs : EventArgs {
            internal SessionEndedEventArgs(int sessionId) {
                SessionId = sessionId;
            }

            /// <summary>
            /// The ID of the session that just ended.
            /// </summary>
            public int SessionId { get; private set; }
        }

        /// <summary>
        /// Event args for the session name changed event.
        /// </summary>
        public sealed class SessionNameChangedEventArgs : EventArgs {
            internal SessionNameChangedEventArgs(string oldName) {
                OldName = oldName;
            }

            /// <summary>
            /// The old name of the session.
            /// </summary>
            public string OldName { get; private set; }
        }

        /// <summary>
        /// Event args for the data added event.
        /// </summary>
        public sealed class DataAddedEventArgs : EventArgs
        {
            private ILogItem _logItem;

            internal DataAddedEventArgs(ILogItem logItem)
            {
                _logItem = logItem;
            }

            /// <summary>
            /// The added ILogItem - could be LogItemNumber, LogItemBit or LogItemString
            /// </summary>
            public ILogItem LogItem
            {
                get { return _logItem; }
            }
        }

        /// <summary>
        /// Location for LINQ to SQL stuff for handling DataRecorderDBSink files.
        /// </summary>
        public sealed class DataStore {
            private DataRecorderDBSink _dbSink;
            private DataContext _ctxt;

            internal DataStore(DataRecorderDBSink dbSink) {
                _dbSink = dbSink;
                _ctxt = new DataContext(dbSink.Connection);
            }

            /// <summary>
            /// Gets a list of sessions in this database.
            /// </summary>
            public ReadOnlyCollection<Session> GetSessions() {
                lock (_dbSink._connectionLock) {
                    // Reads all sessions into an array, so the result does not change when the
                    // database changes afterwards.
                    return new ReadOnlyCollection<Session>(_ctxt.GetTable<Session>().ToArray());
                }
            }

            /// <summary>
            /// Get session with specified ID.
            /// </summary>
            /// <param name="sessionId">ID of the session.</param>
            public Session GetSession(int sessionId) {
                // Loads every session and filters in memory.
                return GetSessions().FirstOrDefault(s => s.SessionId == sessionId);
            }

            /// <summary>
            /// Gets a list of LogItemNumber in specified session.
            /// </summary>
            /// <param name="sessionId">ID of the session.</param>
            public ReadOnlyCollection<LogItemNumber> GetNumberLogItems(int sessionId) {
                lock (_dbSink._connectionLock) {
                    return new ReadOnlyCollection<LogItemNumber>(
                            (from i in _ctxt.GetTable<LogItemNumber>()
                            join s in _ctxt.GetTable<Signal>()
                                    on i.SignalId equals s.SignalId
                                where s.SessionId == sessionId
                                select i).ToArray());
                }
            }

            /// <summary>
            /// Gets a list of LogItemBit in specified session.
            /// </summary>
            /// <param name="sessionId">ID of the session.</param>
            public ReadOnlyCollection<LogItemBit> GetBitLogItems(int sessionId) {
                lock (_dbSink._connectionLock) {
                    return new ReadOnlyCollection<LogItemBit>(
                            (from i in _ctxt.GetTable<LogItemBit>()
                            join s in _ctxt.GetTable<Signal>()
                                    on i.SignalId equals s.SignalId
                                where s.SessionId == sessionId
                                select i).ToArray());
                }
            }

            /// <summary>
            /// Gets a list of LogItemString in specified session.
            /// </summary>
            /// <param name="sessionId">ID of the session.</param>
            public ReadOnlyCollection<LogItemString> GetStringLogItems(int sessionId) {
                lock (_dbSink._connectionLock) {
                    return new ReadOnlyCollection<LogItemString>(
                            (from i in _ctxt.GetTable<LogItemString>()
                            join s in _ctxt.GetTable<Signal>()
                                    on i.SignalId equals s.SignalId
                                where s.SessionId == sessionId
                                select i).ToArray());
                }
            }

            /// <summary>
            /// Gets a list of LogItemNumber for a specific signal
            /// </summary>
            public ReadOnlyCollection<LogItemNumber> GetNumberLogItemsBySignal(int signalId)
            {
                lock (_dbSink._connectionLock) {
                    return _ctxt.GetTable<LogItemNumber>().Where(i => i.SignalId == signalId).ToList().AsReadOnly();
                }
            }

            /// <summary>
            /// Gets a list of LogItemBit for a specific signal
            /// </summary>
            public ReadOnlyCollection<LogItemBit> GetBitLogItemsBySignal(int signalId)
            {
                lock (_dbSink._connectionLock) {
                    return _ctxt.GetTable<LogItemBit>().Where(i => i.SignalId == signalId).ToList().AsReadOnly();
                }
            }

            /// <summary>
            /// Gets a list of LogItemString for a specific signal
            /// </summary>
            public ReadOnlyCollection<LogItemString> GetStringLogItemsBySignal(int signalId)
            {
                lock (_dbSink._connectionLock) {
                    return _ctxt.GetTable<LogItemString>().Where(i => i.SignalId == signalId).ToList().AsReadOnly();
                }
            }

            /// <summary>
            /// Gets a list of all log items in specified session.
            /// </summary>
            /// <param name="sessionId">ID of the session.</param>
            public ReadOnlyCollection<ILogItem> GetAllLogItems(int sessionId) {
                List<ILogItem> list = new List<ILogItem>();
                list.AddRange(GetNumberLogItems(sessionId));
                list.AddRange(GetBitLogItems(sessionId));
                list.AddRange(GetStringLogItems(sessionId));

                return new ReadOnlyCollection<ILogItem>(list);
            }

            /// <summary>
            /// Gets a list of Signal in specified session.
            /// </summary>
            /// <param name="sessionId">ID of the session.</param>
            public ReadOnlyCollection<Signal> GetSignals(int sessionId) {
                lock (_dbSink._connectionLock) {
                    return new ReadOnlyCollection<Signal>(_ctxt.GetTable<Signal>().Where(s => s.SessionId == sessionId).ToArray());
                }
            }

            /// <summary>
            /// Gets the ID of the signal with specified ID.
            /// </summary>
            /// <param name="signalId">The signal ID.</param>
            public string GetSignalId(int signalId) {
                lock (_dbSink._connectionLock) {
                    var signal = _ctxt.GetTable<Signal>().FirstOrDefault(s => s.SignalId == signalId);
                    if (signal == null) {
                        return string.Empty;
                    }

                    return signal.Id;
                }
            }

            /// <summary>
            /// Gets a list of SignalEnabled in specified session.
            /// </summary>
            /// <param name="sessionId">ID of the session.</param>
            public ReadOnlyCollection<SignalEnabled> GetSignalEnabledList(int sessionId) {
                lock (_dbSink._connectionLock) {
                    return new ReadOnlyCollection<SignalEnabled>(
                            (from i in _ctxt.GetTable<SignalEnabled>()
                            join s in _ctxt.GetTable<Signal>()
                                    on i.SignalId equals s.SignalId
                                where s.SessionId == sessionId
                                select i).ToArray());
                }
            }

            /// <summary>
            /// Deletes a session with specified ID.
            /// </summary>
            /// <param name="sessionId">The session's ID.</param>
            public bool DeleteSession(int sessionId) {
                return DeleteSession(sessionId, true);
            }

            /// <summary>
            /// Renames a session. Null or empty names and unknown ids return false without touching
            /// the database. Success requires exactly one updated row.
            /// </summary>
            public bool SetSessionName(int sessionId, string sessionName) {
                Session session = GetSession(sessionId);
                if (session == null) {
                    return false;
                }

                if (string.IsNullOrEmpty(sessionName)) {
                    return false;
                }

                string oldName = session.Name;

                bool success = false;
                lock (_dbSink._connectionLock) {
                    try {
                        success = _ctxt.ExecuteCommand("UPDATE Session SET SessionName = {0} WHERE SessionId = {1}", sessionName, sessionId) == 1;
                    } catch { }
                }

                if (success && _dbSink != null && _dbSink.SessionNameChanged != null) {
                    // The sender is the re-read Session holding the new name, not the sink.
                    _dbSink.SessionNameChanged(GetSession(sessionId), new SessionNameChangedEventArgs(oldName));
                }

                return success;
            }

            /// <summary>
            /// Removes a session together with its signals and log items through the cascading
            /// foreign keys. NumberSessions is recounted afterwards. Database errors are swallowed
            /// and reported as false.
            /// </summary>
            internal bool DeleteSession(int sessionId, bool sendEvent) {
                Session session = GetSession(sessionId);
                if (session == null) {
                    return false;
                }

                bool success = false;
                lock (_dbSink._connectionLock) {
                    try {
                        success = _ctxt.ExecuteCommand("DELETE FROM Session WHERE SessionId = {0}", sessionId) == 1;
                        _dbSink.NumberSessions = GetSessions().Count; 
                    } catch { }
                }

                if (sendEvent && success && _dbSink != null && _dbSink.SessionRemoved != null) {
                    // The sender is the DataRecorder, and the event args carry the Session as read
                    // before deletion.
                    _dbSink.SessionRemoved(_dbSink.DataRecorder, new SessionRemovedEventArgs(session));
                }

                return success;

            }

            /// <summary>
            /// Update signal id.
            /// </summary>
            /// <param name="oldValue">Old signal id.</param>
            /// <param name="newValue">New signal id.</param>
            public void UpdateValue(string oldValue, string newValue) {
                lock (_dbSink._connectionLock) {
                    // Only signals whose Id is oldValue are renamed, not those holding it as a part. An
                    // ntext column is not compared with = in SQL, so LIKE narrows the rows and the
                    // exact match is made here.
                    var oldSignals = _ctxt.GetTable<Signal>().Where(signal => signal.Id.Contains(oldValue)).ToArray().Where(signal => signal.Id == oldValue);

                    foreach (var signal in oldSignals) {
                        _ctxt.ExecuteCommand("UPDATE Signal SET Id = {0} WHERE SignalId = {1}", newValue, signal.SignalId);
                    }
                }
            }

            /// <summary>
            /// Compactifies database.
            /// </summary>
            public void CompactDB() {
                lock (_dbSink._connectionLock) {
                    // Compacting needs the file closed. It is skipped while the connection is
                    // connecting, executing or fetching, and the original open state is restored
                    // afterwards.
                    ConnectionState state = _ctxt.Connection.State;
                    if (state != ConnectionState.Open && state != ConnectionState.Closed) {
                        return;
                    }
                    try
                    {
                        if (state != ConnectionState.Closed) _ctxt.Connection.Close();
                        using (SqlCeEngine engine = new SqlCeEngine(_ctxt.Connection.ConnectionString))
                        {
                            // Passing null compacts in place using the connection's own string, so the
                            // password is kept.
                            engine.Compact(null);
                        }
                    }
                    catch { }
                    finally {
                        if (state == ConnectionState.Open) {
                            _ctxt.Connection.Open();
                        }
                    }
                }
            }
        }

        internal DbConnection Connection {
            get { return _connection; }
        }

        /// <summary>
        /// Created lazily on first use. The constructor uses it during Healing, so _connection must
        /// be set before then.
        /// </summary>
        public DataStore DBStuff {
            get {
                if (_dbStuff == null) {
                    _dbStuff = new DataStore(this);
                }
                return _dbStuff;
            }
        }

        /// <summary>
        /// Flush Interval = 3 is the interval, in seconds, at which SQL Server Compact flushes
        /// committed transactions to disk. The same password must be used on create, open and
        /// compact.
        /// </summary>
        private string GetConnectionString(string fileName) {
            string connectionString = "";
            connectionString += "Data Source = " + fileName;
            connectionString += "; Flush Interval = 3";
            connectionString += "; Password = " + _password;

            return connectionString;
        }

        public void Dispose() {
            if (_connection != null && _connection.State == ConnectionState.Open) {
                _connection.Close();
            }
        }
    }
}
