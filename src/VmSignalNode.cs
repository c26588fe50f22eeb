/*
 * A checkable tree node for a recorder signal; its type, data type, interpolation, approximate
 * range and quantity all come from the signal's Info. Tag holds the signal id, FullName the
 * filtered display path, and Text the last parameter of that path. IsValid switches the icon
 * between normal and grayed and the tooltip between the full name and a not-found message.
 */
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.DataRecorder
{
	class VmSignalNode : WpfCheckedTreeNode
	{
		private DataRecorderSignalInfo _info;
		private bool _valid;

		public VmSignalNode(DataRecorderSignal signal)
		{
			_info = signal.Info;
			_valid = true;
			// Id reads this back as a string, giving null if Tag holds anything else.
			Tag = signal.Id;
			FullName = DataRecording.GetFilteredUrl(signal.DisplayPath);
			Text = DataRecorderSignal.GetParametersFromPath(signal.DisplayPath).Last();
			// Called directly because the IsValid setter skips unchanged values and _valid already
			// starts true.
			ValidChanged();
		}

		public string Id { get { return Tag as string; } }
		
		public bool IsValid
		{
			get { return _valid; }
			set
			{
				// Setting the same value refreshes nothing.
				if (value == _valid)
					return;
				_valid = value;
				ValidChanged();
			}
		}

		public string FullName { get; set; }

		public string Type
		{
			get { return _info.Tag; }
		}

		public SignalDataType DataType
		{
			get { return _info.DataType; }
		}

		public SignalInterpolationType InterpolationType
		{
			get { return _info.InterpolationType; }
		}

		public double ApproximateMin
		{
			get { return _info.ApproximateMin; }
		}

		public double ApproximateMax { get { return _info.ApproximateMax; } }

		public BuiltinQuantity Quantity { get { return _info.Quantity; } }

		private void ValidChanged()
		{
			// Data types other than SignalBoolean, SignalNumber and SignalText keep the current image; only
			// the tooltip changes.
			switch (DataType)
			{
				case SignalDataType.SignalBoolean:
					Image = TreeImageHelper.GetImage("SignalDigital", IsValid ? TreeImageOverlay.Normal : TreeImageOverlay.Gray);
					break;
				case SignalDataType.SignalNumber:
					Image = TreeImageHelper.GetImage("SignalAnalog", IsValid ? TreeImageOverlay.Normal : TreeImageOverlay.Gray);
					break;
				case SignalDataType.SignalText:
					Image = TreeImageHelper.GetImage("EventMessage", IsValid ? TreeImageOverlay.Normal : TreeImageOverlay.Gray);
					break;
			}
			// Uses FullName, so FullName must be set before the first call.
			ToolTip = _valid ? FullName : string.Format(Resources.SignalNotFound, FullName);
		}
	}
}
