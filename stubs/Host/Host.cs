// Stand-in for the host program's general API: quantities and units, the message log, the project's
// undo context, the station and controller recorders, and the host's settings folders.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace ABB.Robotics.RobotStudio
{
	public enum BuiltinQuantity
	{
		None,
		Length,
		Angle
	}

	/// <summary>
	/// Values are recorded in SI units; the active measuring unit is the one the user sees.
	/// </summary>
	public class Quantity
	{
		/// <summary>
		/// The active unit of each quantity is fixed here at millimetres, degrees or no unit,
		/// whereas in RobotStudio it follows the unit the user chose in the options. Values still
		/// arrive in SI units in both, so a length of 0.25 m shows as 250 mm here.
		/// </summary>
		private static readonly Dictionary<BuiltinQuantity, Quantity> _quantities = new Dictionary<BuiltinQuantity, Quantity>
		{
			{ BuiltinQuantity.None, new Quantity(new MeasuringUnit("", 1)) },
			{ BuiltinQuantity.Length, new Quantity(new MeasuringUnit("mm", 1000)) },
			{ BuiltinQuantity.Angle, new Quantity(new MeasuringUnit("deg", 180 / Math.PI)) },
		};

		private Quantity(MeasuringUnit unit)
		{
			ActiveMeasuringUnit = unit;
		}

		public MeasuringUnit ActiveMeasuringUnit { get; private set; }

		public static Quantity GetBuiltinQuantity(BuiltinQuantity quantity)
		{
			return _quantities[quantity];
		}
	}

	public class MeasuringUnit
	{
		private readonly double _factor;

		public MeasuringUnit(string displayName, double factor)
		{
			DisplayName = displayName;
			_factor = factor;
		}

		public string DisplayName { get; private set; }

		public double ConvertFromSI(double value)
		{
			return value * _factor;
		}

		public string ConvertFromSIToDisplayString(double value)
		{
			return ConvertFromSI(value).ToString("0.###", CultureInfo.CurrentCulture);
		}
	}

	public enum LogMessageSeverity
	{
		Information,
		Warning,
		Error
	}

	public class LogMessage
	{
		public LogMessage(string text, LogMessageSeverity severity = LogMessageSeverity.Information)
		{
			Text = text;
			Severity = severity;
		}

		public string Text { get; private set; }
		public LogMessageSeverity Severity { get; private set; }
	}

	/// <summary>
	/// The host's output window: messages are kept in Messages and written to standard error.
	/// </summary>
	public static class Logger
	{
		public static readonly List<LogMessage> Messages = new List<LogMessage>();

		/// <summary>
		/// activateOutputWindow is ignored in this stub, whereas in RobotStudio it brings the
		/// Output window to the front.
		/// </summary>
		public static void AddMessage(LogMessage message, bool activateOutputWindow = false)
		{
			Messages.Add(message);
			Console.Error.WriteLine("{0}: {1}", message.Severity, message.Text);
		}
	}

	public class UndoContext
	{
		public event EventHandler Undone;
		public event EventHandler Redone;

		/// <summary>
		/// Both calls do nothing in this stub, and Undone and Redone are never raised. In
		/// RobotStudio, the changes made between BeginUndoStep and EndUndoStep form one step that
		/// the user can undo.
		/// </summary>
		public void BeginUndoStep(string name) { }
		public void EndUndoStep() { }
	}

	public static class Project
	{
		/// <summary>
		/// Never raised in this stub, whereas RobotStudio raises it when a station is opened or
		/// closed.
		/// </summary>
		public static event EventHandler ActiveProjectChanged;
		public static UndoContext UndoContext { get; } = new UndoContext();
	}
}

namespace ABB.Robotics.RobotStudio.Diagnostics
{
	public static class ApplicationLogger
	{
		public static void LogError(string text)
		{
			Console.Error.WriteLine(text);
		}

		public static void LogException(Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
	}
}

namespace ABB.Robotics.RobotStudio.Stations
{
	public static class Simulator
	{
		public static DataRecorderBase DataRecorder { get; } = new DataRecorderBase();
	}
}

namespace ABB.Robotics.RobotStudio.Controllers
{
	public static class ControllerManager
	{
		public static DataRecorderBase DataRecorder { get; } = new DataRecorderBase();

		public static void ShowControllerUserInterface(string systemId, int eventLogId)
		{
			Logger.AddMessage(new LogMessage(string.Format("Controller {0}, location {1}", systemId, eventLogId)));
		}
	}

	public static class BuiltInOnlineControllerSourceSignals
	{
		public const string MotionSignalTag = "MotionSignal";
		public const string JointSignalTag = "JointSignal";
		public const string IOSignalTag = "IOSignal";
	}
}

namespace RobotStudio.API.Internal
{
	public static class ApiConfiguration
	{
		/// <summary>
		/// Setting: SIGNALRECORDER_LOCALAPPDATA, by default the user's local application data folder.
		/// </summary>
		public static string LocalAppDataDirectory { get; set; } =
			System.Environment.GetEnvironmentVariable("SIGNALRECORDER_LOCALAPPDATA") ??
			System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
	}
}
