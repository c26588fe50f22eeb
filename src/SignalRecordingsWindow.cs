/*
 * Tool window that shows a SignalRecordingsCtrl for one database sink.
 */
using ABB.Robotics.RobotStudio.Environment;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.DataRecorder
{
	public class SignalRecordingsWindow : ToolWindow
	{
		public SignalRecordingsWindow(DataRecorderDBSink dbSink)
		{
			DBSink = dbSink;
			this.Caption = Resources.SignalRecordingsCaption;
			this.Control = new SignalRecordingsCtrl(DBSink);
			this.Control.Text = this.Caption;
			// The window is hidden on all tabs by default, so only the Simulation and Controller
			// tabs enabled below show it.
			this.DefaultTabVisibility = false;
			this.SetTabVisibility("Simulation", true);
			this.SetTabVisibility("Controller", true);
		}
		public DataRecorderDBSink DBSink
		{
			get;
			private set;
		}
	}
}
