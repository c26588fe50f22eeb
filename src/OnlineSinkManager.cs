/*
 * Owns the one database sink used for online recordings, stored in a file under the local
 * application data folder, and warns when that file grows large.
 */
using System;
using System.IO;
using ABB.Robotics.RobotStudio;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Controllers;

namespace RobotStudio.UI.DataRecorder
{
	public static class OnlineSinkManager
	{
		private static DataRecorderDBSink _dbSink;
		private const string SinkName = "OnlineSink";
		private const string DBSinkFileName = "SignalRecordings.sdf";
		private static string DBSinkFilePath
		{
			get
			{
				return Path.Combine(RobotStudio.API.Internal.ApiConfiguration.LocalAppDataDirectory, "SignalAnalyzer", DBSinkFileName);
			}
		}

		public static DataRecorderDBSink GetDBSink(bool create)
		{
			// The sink is created only once, and only on request. Later calls return the same
			// sink; calls with create false before that return null.
			if (_dbSink == null && create)
			{
				IList<DataRecorderSignal> filter = new List<DataRecorderSignal>();
				var filePath = DBSinkFilePath;
				if (!Directory.Exists(Path.GetDirectoryName(filePath)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
				}
				_dbSink = new DataRecorderDBSink(SinkName, filePath, filter, "");
				_dbSink.UIVisible = true;
				_dbSink.DisplayName = Resources.OnlineDB;
				_dbSink.Enabled = true;

				ControllerManager.DataRecorder.Sinks.Add(_dbSink);
			}
			return _dbSink;
		}

		public static void CheckDBSinkFileSize()
		{
			FileInfo fi = new FileInfo(DBSinkFilePath);
			var fileSize = fi.Length;
			// 3 × 2^30 bytes, which is 3 GiB or 3,221,225,472 bytes; the warning is logged at or
			// above this size.
			var limit = 3 * (ulong)Math.Pow(2, 30); //Picking number of bytes as threshold file size for warning

			// Compare that with the check byte count.  
			if ((ulong)fileSize >= limit)
			{
				Logger.AddMessage(new LogMessage(Resources.OnlineDBSizeWarning, LogMessageSeverity.Warning), true);
			}
		}
	}
}
