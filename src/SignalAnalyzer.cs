/*
 * Hosts the data recorder's signal chart and connects it to RobotStudio commands. When a VmRoot
 * becomes the DataContext, it fills the axis and colour pickers. For online sessions it also shows
 * Start and Stop buttons, whose enabled state is read from the matching commands on each
 * UIEnvironment idle tick while the control is loaded. Toolbar handlers zoom the shared time span,
 * run the online or offline configuration command, export the current session and start or stop
 * online recording. GetPrintDocument snapshots the rendered control onto a one-page FixedDocument.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ABBInternal.EnvironmentAPI;
using ABBInternal.GUISupport;
using RobotStudio.API.Internal;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace RobotStudio.UI.DataRecorder
{
	public partial class SignalAnalyzer : UserControl
	{
		#region Member Variables
		private VmRoot _vmRoot;
		#endregion
		
		#region Constructors and Initialization
		public SignalAnalyzer()
		{
			InitializeComponent();

			_signalsGrid.SizeChanged += _signalsGrid_SizeChanged;
			// The new DataContext must be a non-null VmRoot, and later handlers such as Zoom,
			// Setup_Click and Export_Click read _vmRoot without a null check.
			DataContextChanged += (sender, e) =>
			{
				_vmRoot = (VmRoot)e.NewValue;
				_axisCombo.ItemsSource = new VmAxis[] { _vmRoot.LeftAxis, _vmRoot.RightAxis };
				_colorCombo.ItemsSource = _vmRoot.LineColors;

				// Removing first keeps a single subscription when the DataContext changes more
				// than once, and an offline root ends with none.
				UIEnvironment.Idle -= new EventHandler(UIEnvironment_Idle);
				if (_vmRoot.Online)
				{
					_playButton.Visibility = _stopButton.Visibility = Visibility.Visible;
					// Enabled state of Start and Stop is polled on every idle tick by one handler,
					// which Unloaded removes and Loaded adds again.
					UIEnvironment.Idle += new EventHandler(UIEnvironment_Idle);
				}
				else
				{
					_playButton.Visibility = _stopButton.Visibility = Visibility.Hidden;
				}
				
				if (_vmRoot.Online)
				{
					// The tool tips reuse the captions of the online start and stop commands, with
					// every ampersand removed.
					_playButton.ToolTip = ((CommandBarButton)CommandBarButton.FromID("DataRecorderStartOnline")).Caption.Replace("&", "");
					_stopButton.ToolTip = ((CommandBarButton)CommandBarButton.FromID("DataRecorderStopOnline")).Caption.Replace("&", "");

					// Allow tool tips on buttons even when they are disabled
					ToolTipService.SetShowOnDisabled(_playButton, true);
					ToolTipService.SetShowOnDisabled(_stopButton, true);
				}
			};
			Loaded += (sender, e) =>
			{
				// Loaded can run before any DataContext is set, hence the null check. Removing
				// first avoids a second handler when the DataContext handler has already
				// subscribed.
				UIEnvironment.Idle -= new EventHandler(UIEnvironment_Idle);
				if (_vmRoot != null && _vmRoot.Online)
					UIEnvironment.Idle += new EventHandler(UIEnvironment_Idle);
			};
			Unloaded += (sender, e) => UIEnvironment.Idle -= new EventHandler(UIEnvironment_Idle);
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Replaces the guide lines with one at range.From and, when the range is longer than
		/// 0.0001, a second at range.To. A null range only clears them, and a near-zero range gives
		/// a single line.
		/// </summary>
		internal void SetTrackedRange(VmRange range)
		{
			this._vmRoot.VerticalGuideLines.Clear();
			if (range != null)
			{
				this._vmRoot.VerticalGuideLines.Add(new VmVerticalGuideLine(_vmRoot, range.From));
				if (range.Length > 0.0001)
				{
					this._vmRoot.VerticalGuideLines.Add(new VmVerticalGuideLine(_vmRoot, range.To));
				}
			}
		}
		#endregion
		
		#region Private Methods
		private void _signalsGrid_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			WpfDataGridUtils.DataGridSingleClickToSelectHandler(sender, e);
		}
		#endregion
		
		#region Protected Methods
		protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);
		}
		#endregion
		
		#region Auto generated method stubs
		private void ZoomIn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Zoom(-1);
		}

		private void ZoomOut_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			Zoom(+1);
		}

		/// <summary>
		/// Scales the time span by 1.1 to the power dir around its centre, keeping the span within
		/// 0.1..100 and the start at or above 0. For 0..10, dir -1 gives span 9.09 and start 0.45,
		/// so 0.45..9.55; dir +1 gives span 11 and start -0.5, clamped to 0, so 0..11.
		/// </summary>
		private void Zoom(double dir)
		{
			VmRange range = _vmRoot.TimeSpan;
			double span = range.Length * Math.Pow(1.1, dir);
			if (span < 0.1)
				span = 0.1;
			if (span > 100)
				span = 100;
			double start = range.From + (range.Length - span) / 2;
			if (start < 0)
				start = 0;
			_vmRoot.TimeSpan = new VmRange(start, start + span);
		}

		private void Setup_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (_vmRoot.Online)
				((CommandBarButton)CommandBarButton.FromID("DataRecorderConfigurationOnline")).Execute();
			else
				((CommandBarButton)CommandBarButton.FromID("DataRecorderConfiguration")).Execute();
		}

		private void Export_Click(object sender, RoutedEventArgs e)
		{
			if (_vmRoot.Session == null)
				return;

			// Exports only the current session, identified by its database session id, through the
			// root's Sink.
			DataRecording.TryExportSession(_vmRoot.Sink, new[] { _vmRoot.Session.DBSession.SessionId });
		}

		/// <summary>
		/// Builds one page in device-independent units (1/96 inch): margins of 96 left and 72 top
		/// and right, an optional centred 18-point header, then a 96-DPI snapshot of this control
		/// scaled to the content width. A page width of 816 gives a content width of 816 - 96 - 72
		/// = 648.
		/// </summary>
		public FixedDocument GetPrintDocument(string header, double width, double height)
		{
			double leftMargin = 96;
			double topMargin = 72;
			double rightMargin = 72;
			double conWidth = width - leftMargin - rightMargin;

			FixedDocument fixedDoc = new FixedDocument();
			fixedDoc.DocumentPaginator.PageSize = new Size(width, height);

			FixedPage fixedPage = new FixedPage()
			{
				Width = fixedDoc.DocumentPaginator.PageSize.Width,
				Height = fixedDoc.DocumentPaginator.PageSize.Height
			};

			StackPanel panel = new StackPanel()
			{
				Orientation = Orientation.Vertical,
				Margin = new Thickness(leftMargin, topMargin, rightMargin, 0)
			};
			fixedPage.Children.Add(panel);

			if (!string.IsNullOrEmpty(header))
			{
				TextBlock headBlock = new TextBlock()
				{
					HorizontalAlignment = HorizontalAlignment.Center,
					VerticalAlignment = VerticalAlignment.Top,
					Height = 32,
					FontSize = 18,
					Text = header
				};
				panel.Children.Add(headBlock);
			}

			// Pixel size comes from the last layout's ActualWidth and ActualHeight, truncated to
			// whole pixels.
			RenderTargetBitmap bmp = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight,
				96.0, 96.0, PixelFormats.Pbgra32);
			bmp.Render(this);

			Image prtImage = new Image()
			{
				Width = conWidth,
				Source = bmp
			};

			panel.Children.Add(prtImage);

			PageContent pageContent = new PageContent();
			((IAddChild)pageContent).AddChild(fixedPage);

			fixedDoc.Pages.Add(pageContent);

			return fixedDoc;
		}

		private void UIEnvironment_Idle(object sender, EventArgs e)
		{
			UpdatePlayStopButtonState();
		}

		private void UpdatePlayStopButtonState()
		{
			bool enabled, visible;
			// Only the enabled flag is used; the buttons' visibility was fixed when the
			// DataContext was set.
			EventDispatcher.RaiseUpdateUI(CommandBarButton.FromID("DataRecorderStartOnline"), out enabled, out visible);
			_playButton.IsEnabled = enabled;

			EventDispatcher.RaiseUpdateUI(CommandBarButton.FromID("DataRecorderStopOnline"), out enabled, out visible);
			_stopButton.IsEnabled = enabled;
		}

		private void OnlineStart_Click(object sender, RoutedEventArgs e)
		{
			((CommandBarButton)CommandBarButton.FromID("DataRecorderStartOnline")).Execute();
		}

		private void OnlineStop_Click(object sender, RoutedEventArgs e)
		{
			((CommandBarButton)CommandBarButton.FromID("DataRecorderStopOnline")).Execute();
		}
		#endregion
	}
}
