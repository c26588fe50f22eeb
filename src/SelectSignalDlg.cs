/*
 * Windows Forms dialog page that hosts SelectSignalCtrl, passes its selection properties through,
 * and turns its selection changes into CanApplyChanged notifications.
 */
using ABBInternal.GUISupport;
using ABB.Robotics.RobotStudio;
using System;


namespace RobotStudio.UI.DataRecorder
{
	public partial class SelectSignalDlg : System.Windows.Forms.UserControl, IDialogPage
	{
		public SelectSignalDlg()
		{
			InitializeComponent();
			selectSignalCtrl1.SelectedSignalChanged += new EventHandler(SelectSignalCtrl1_SelectedSignalChanged);
		}

		private void SelectSignalCtrl1_SelectedSignalChanged(object sender, EventArgs e)
		{
			// Raised for every selection change the control reports; CanApply tells whether the
			// new state can be applied.
			CanApplyChanged?.Invoke(this, new EventArgs());
		}

		public bool MultiSelect
		{
			get
			{
				return selectSignalCtrl1.MultiSelect;
			}
			set
			{
				selectSignalCtrl1.MultiSelect = value;
			}
		}

		public DataRecorderSignal SelectedSignal
		{
			get
			{
				return selectSignalCtrl1.SelectedSignal;
			}
		}

		public System.Collections.Generic.IEnumerable<string> SelectedSignals
		{
			get
			{
				return selectSignalCtrl1.SelectedSignals;
			}
			set
			{
				selectSignalCtrl1.SelectedSignals = value;
			}
		}

		public bool CanApply
		{
			get
			{
				// In multi-select mode applying is always allowed, even with nothing checked; in
				// single mode a signal must be selected.
				return selectSignalCtrl1.MultiSelect || (selectSignalCtrl1.SelectedSignal != null);
			}
		}

		#region IDialogPage Members

		public string Caption
		{
			get { return Resources.SelectSignal; }
		}

		public bool Apply()
		{
			// Always succeeds without doing anything, and the selection stays in the control.
			return true;
		}

		public System.Drawing.Bitmap Icon
		{
			get
			{
				return null;
			}
		}

		public event EventHandler Activated;

		public event EventHandler CanApplyChanged;

		public Predicate<DataRecorderSignal> SignalFilter
		{
			// Setting a filter rebuilds the control's tree.
			set { selectSignalCtrl1.SignalFilter = value; }
		}

		#endregion


	}
}
