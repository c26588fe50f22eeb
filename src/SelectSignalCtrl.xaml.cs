/*
 * WPF control that lists the recorder's available signals as a tree, filtered by text and by an
 * optional predicate, and reports either the chosen signal or the set of checked signals. Tree
 * node tags hold signal URLs, which SelectedSignal resolves through DataRecording's cached list.
 * In multi-select (grid) mode, choosing means checking nodes; otherwise it means selecting a
 * single node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.UI;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.DataRecorder
{
	/// <summary>
	/// Interaction logic for SelectSignalCtrl.xaml
	/// </summary>
	public partial class SelectSignalCtrl : UserControl
	{
		DataRecorderBase _recorder;
		WpfTreeModel _sourceModel;
		Predicate<DataRecorderSignal> _signalFilter;

		public SelectSignalCtrl()
			: this(Simulator.DataRecorder)
		{
		}

		public SelectSignalCtrl(DataRecorderBase recorder)
		{
			InitializeComponent();
			_recorder = recorder;
			_sourceModel = new WpfTreeModel();
			_sourceModel.NodePropertyChanged += new PropertyChangedEventHandler(_sourceModel_NodePropertyChanged);
			this.DataContext = this;

			_treeView.TreeModel = _sourceModel;
			RefreshSignals();
		}

		public bool MultiSelect
		{
			get { return _treeView.GridMode; }
			set { _treeView.GridMode = value; }
		}

		void _sourceModel_NodePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// && binds tighter than ||, so the event fires for selection changes in single mode
			// and for check changes in multi mode only.
			if (e.PropertyName == "IsSelected" && !MultiSelect ||
			    e.PropertyName == "IsChecked" && MultiSelect)
			{
				SelectedSignalChanged?.Invoke(this, new EventArgs());
			}
		}

		private string _filterString = string.Empty;
		public string SourceFilter
		{
			get
			{
				return _filterString;
			}
			set
			{
				_filterString = value;
				if (string.IsNullOrEmpty(_filterString))
				{
					_sourceModel.Filter = null;
				}
				else
				{
					// Matches the filter case-insensitively anywhere in the node text.
					_sourceModel.Filter = n =>
					{
						return n.Text.IndexOf(_filterString, StringComparison.OrdinalIgnoreCase) != -1;
					};
				}
			}
		}

		/// <summary>
		/// Rebuilds the tree from scratch, so check marks on the earlier nodes are lost. A null
		/// SignalFilter admits every signal.
		/// </summary>
		private void RefreshSignals()
		{
			_sourceModel.Root.Children.Clear();
			DataRecording.UpdateAvailableSignals(_recorder);
			foreach (var signal in DataRecording.AvailableSignals)
			{
				if (SignalFilter == null || SignalFilter(signal))
				{
					SignalSetupWpf.AddSourceSignal(_recorder, _sourceModel, signal, false, true);
				}
			}
		}

		public DataRecorderSignal SelectedSignal
		{
			get
			{
				// Returns null unless exactly one node is selected and that node is a signal node.
				if (_sourceModel.SelectedNodes.Count() != 1)
					return null;

				VmSignalNode node = _sourceModel.SelectedNodes.Single() as VmSignalNode;
				if (node == null)
					return null;

				return DataRecording.FindSignal(node.Tag as string);
			}
		}

		public IEnumerable<string> SelectedSignals
		{
			get
			{
				return _sourceModel.Root.Descendants().OfType<VmSignalNode>()
					.Where(n => n.IsChecked == true).Select(n => n.Tag as string);
			}
			set
			{
				foreach (var node in _sourceModel.Root.Descendants().OfType<VmSignalNode>())
				{
					// A null value unchecks every node.
					node.IsChecked = value?.Contains(node.Tag as string) ?? false;
				}
			}
		}

		public event EventHandler SelectedSignalChanged;

		public Predicate<DataRecorderSignal> SignalFilter
		{
			get
			{
				return _signalFilter;
			}
			set
			{
				_signalFilter = value;
				RefreshSignals();
			}
		}
	}
}
