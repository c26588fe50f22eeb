// Stand-in for the host program's data recorder API: the recorder, its sources, sinks and signals.
// Only the members this component calls, plus the public calls (Start, Write, Stop) through which
// the host drives a recording.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ABB.Robotics.RobotStudio
{
	public enum SignalDataType
	{
		SignalNumber,
		SignalBoolean,
		SignalText
	}

	public enum SignalInterpolationType
	{
		Linear,
		Discrete
	}

	public class DataRecorderSignalInfo
	{
		public SignalDataType DataType { get; set; }
		public SignalInterpolationType InterpolationType { get; set; }
		public BuiltinQuantity Quantity { get; set; }
		public string Tag { get; set; }
		public double ApproximateMin { get; set; }
		public double ApproximateMax { get; set; }
	}

	/// <summary>
	/// A signal is known by its Id; its display path is a backslash-separated list of parameters.
	/// </summary>
	public class DataRecorderSignal
	{
		public DataRecorderSignal(string id, string displayPath, string sourceId, DataRecorderSignalInfo info)
		{
			Id = id;
			DisplayPath = displayPath;
			SourceId = sourceId;
			Info = info;
		}

		public string Id { get; private set; }
		public string DisplayPath { get; private set; }
		public string SourceId { get; private set; }
		public DataRecorderSignalInfo Info { get; private set; }

		public bool Equals(string id)
		{
			return Id == id;
		}

		public static string[] GetParametersFromPath(string path)
		{
			return path.Split('\\');
		}

		public static string GetPathFromParameters(string[] parameters)
		{
			return string.Join("\\", parameters);
		}
	}

	public class DataRecorderSignalCollection : IEnumerable<DataRecorderSignal>
	{
		private readonly List<DataRecorderSignal> _signals = new List<DataRecorderSignal>();

		public int Count { get { return _signals.Count; } }

		public DataRecorderSignal this[string id] { get { return _signals.First(s => s.Id == id); } }

		public void Add(DataRecorderSignal signal)
		{
			_signals.Add(signal);
		}

		public bool Contains(string id)
		{
			return _signals.Any(s => s.Id == id);
		}

		public void Remove(string id)
		{
			_signals.RemoveAll(s => s.Id == id);
		}

		public IEnumerator<DataRecorderSignal> GetEnumerator() { return _signals.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>
	/// A sink receives a recording through the protected hooks, which the recorder calls through the
	/// Fire methods.
	/// </summary>
	public abstract class DataRecorderSinkBase
	{
		private bool _enabled;

		protected DataRecorderSinkBase(string id, IList<DataRecorderSignal> signals)
		{
			Id = id;
			Signals = new DataRecorderSignalCollection();
			foreach (var signal in signals)
			{
				Signals.Add(signal);
			}
		}

		public event EventHandler<EventArgs> EnabledChanged;

		public string Id { get; private set; }
		public string DisplayName { get; set; }
		public bool UIVisible { get; set; }
		public DataRecorderSignalCollection Signals { get; private set; }
		public DataRecorderBase DataRecorder { get; internal set; }

		public bool Enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				EnabledChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		protected virtual void OnStart() { }
		protected virtual void OnStop(double duration) { }
		protected virtual void OnSignalsEnabled(double time, IEnumerable<DataRecorderSignal> signals) { }
		protected virtual void OnSignalsDisabled(double time, IEnumerable<DataRecorderSignal> signals) { }
		protected virtual void OnData(double time, DataRecorderSignal signal, object value) { }

		internal void FireOnStart() { OnStart(); }
		internal void FireOnStop(double duration) { OnStop(duration); }
		internal void FireOnSignalsEnabled(double time, IEnumerable<DataRecorderSignal> signals) { OnSignalsEnabled(time, signals); }
		internal void FireOnSignalsDisabled(double time, IEnumerable<DataRecorderSignal> signals) { OnSignalsDisabled(time, signals); }
		internal void FireOnData(double time, DataRecorderSignal signal, object value) { OnData(time, signal, value); }
	}

	public abstract class DataRecorderSinkBase2 : DataRecorderSinkBase
	{
		protected DataRecorderSinkBase2(string id, IList<DataRecorderSignal> signals)
			: base(id, signals)
		{
		}
	}

	/// <summary>
	/// A source offers the signals that can be recorded.
	/// </summary>
	public class DataRecorderSourceBase
	{
		private readonly List<DataRecorderSignal> _signals;

		public DataRecorderSourceBase(string sourceId, IEnumerable<DataRecorderSignal> signals)
		{
			SourceId = sourceId;
			_signals = signals.ToList();
		}

		public string SourceId { get; private set; }

		public IEnumerable<DataRecorderSignal> GetSignals()
		{
			return _signals;
		}

		public virtual string GetImageKey(string path)
		{
			return null;
		}
	}

	public class DataRecorderSinkAddedEventArgs : EventArgs { }
	public class DataRecorderSinkRemovedEventArgs : EventArgs { }
	public class DataRecorderSourceAddedEventArgs : EventArgs { }
	public class DataRecorderSourceRemovedEventArgs : EventArgs { }

	public class DataRecorderTickEventArgs : EventArgs
	{
		public DataRecorderTickEventArgs(double time)
		{
			Time = time;
		}

		public double Time { get; private set; }
	}

	public class DataRecorderSinkCollection : IEnumerable<DataRecorderSinkBase>
	{
		private readonly DataRecorderBase _recorder;
		private readonly List<DataRecorderSinkBase> _sinks = new List<DataRecorderSinkBase>();

		internal DataRecorderSinkCollection(DataRecorderBase recorder)
		{
			_recorder = recorder;
		}

		public event EventHandler<DataRecorderSinkAddedEventArgs> DataRecorderSinkAdded;
		public event EventHandler<DataRecorderSinkRemovedEventArgs> DataRecorderSinkRemoved;

		public void Add(DataRecorderSinkBase sink)
		{
			_sinks.Add(sink);
			sink.DataRecorder = _recorder;
			DataRecorderSinkAdded?.Invoke(this, new DataRecorderSinkAddedEventArgs());
		}

		public void Remove(DataRecorderSinkBase sink)
		{
			if (_sinks.Remove(sink))
				DataRecorderSinkRemoved?.Invoke(this, new DataRecorderSinkRemovedEventArgs());
		}

		public IEnumerator<DataRecorderSinkBase> GetEnumerator() { return _sinks.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	public class DataRecorderSourceCollection : IEnumerable<DataRecorderSourceBase>
	{
		private readonly List<DataRecorderSourceBase> _sources = new List<DataRecorderSourceBase>();

		public event EventHandler<DataRecorderSourceAddedEventArgs> DataRecorderSourceAdded;
		public event EventHandler<DataRecorderSourceRemovedEventArgs> DataRecorderSourceRemoved;

		public DataRecorderSourceBase this[string sourceId] { get { return _sources.First(s => s.SourceId == sourceId); } }

		public void Add(DataRecorderSourceBase source)
		{
			_sources.Add(source);
			DataRecorderSourceAdded?.Invoke(this, new DataRecorderSourceAddedEventArgs());
		}

		public void Remove(DataRecorderSourceBase source)
		{
			if (_sources.Remove(source))
				DataRecorderSourceRemoved?.Invoke(this, new DataRecorderSourceRemovedEventArgs());
		}

		public IEnumerator<DataRecorderSourceBase> GetEnumerator() { return _sources.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>
	/// The recorder hands a recording to its enabled sinks: Start opens a session in each and enables
	/// the signals it holds, Write passes a value to the sinks holding its signal and ticks, Stop
	/// disables the signals and closes the sessions.
	/// </summary>
	public class DataRecorderBase
	{
		private List<DataRecorderSinkBase> _running = new List<DataRecorderSinkBase>();

		public DataRecorderBase()
		{
			Sinks = new DataRecorderSinkCollection(this);
			Sources = new DataRecorderSourceCollection();
		}

		public event EventHandler<DataRecorderTickEventArgs> Tick;

		public DataRecorderSinkCollection Sinks { get; private set; }
		public DataRecorderSourceCollection Sources { get; private set; }

		public void Start()
		{
			_running = Sinks.Where(s => s.Enabled).ToList();
			foreach (var sink in _running)
			{
				sink.FireOnStart();
				sink.FireOnSignalsEnabled(0, sink.Signals.ToList());
			}
		}

		public void Write(double time, string signalId, object value)
		{
			foreach (var sink in _running.Where(s => s.Signals.Contains(signalId)))
			{
				sink.FireOnData(time, sink.Signals[signalId], value);
			}
			Tick?.Invoke(this, new DataRecorderTickEventArgs(time));
		}

		public void Stop(double duration)
		{
			foreach (var sink in _running)
			{
				sink.FireOnSignalsDisabled(duration, sink.Signals.ToList());
				sink.FireOnStop(duration);
			}
			_running.Clear();
		}
	}
}
