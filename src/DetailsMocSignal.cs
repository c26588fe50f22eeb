/*
 * A WPF popup content control that shows where a motion moved from and to in RAPID code, with
 * hyperlinks that close the popup and open the controller view at an event log id. VmMocSignal
 * splits the pipe-separated text of the next event, and of the previous event when one is given,
 * into display locations, navigation URLs and instruction text. Each hyperlink's Tag must carry
 * the system id and the event log number; any failure while following a link is logged rather than
 * thrown.
 */
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.UI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Controllers;

namespace RobotStudio.UI.DataRecorder
{
    /// <summary>
    /// Interaction logic for DetailsMocSignal.xaml
    /// </summary>
    public partial class DetailsMocSignal : UserControl
    {

        public DetailsMocSignal()
        {
            this.InitializeComponent();
        }

        public Popup Popup { get; set; }		// Containing popup

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Popup != null) { Popup.IsOpen = false; }
                // The Tag is read as "systemId|eventLogId". A missing Tag, a missing second part
                // or a non-numeric id throws, and the catch below handles it.
                string[] urlParts = ((string)((Hyperlink)sender).Tag).Split(new [] { '|' });
                string systemId = urlParts[0];
                int eventLogId = int.Parse(urlParts[1]);
                // The Controller ribbon tab is made active before ControllerManager is asked to
                // show that system's interface at the given event log id.
                UIEnvironment.ActiveRibbonTab = UIEnvironment.RibbonTabs["Controller"];
                ControllerManager.ShowControllerUserInterface(systemId, eventLogId);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a bad link only leaves the popup closed.
                ApplicationLogger.LogException(ex);
            }
        }

        #region Helper classes

        public class VmMocSignal
        {
            /// <summary>
            /// Event text splits on '|' into the motion location, its parent location and the
            /// instruction. nextEvent fills the MotionTo properties and must not be null. A null
            /// prevEvent leaves every MotionFrom property null.
            /// </summary>
            public VmMocSignal(string sysId, VmEvent prevEvent, VmEvent nextEvent)
            {
                string[] components = nextEvent.Text.Split(new char[] { '|' });
                MotionToLocation = ParseLocation(components[0]);
                MotionToUrl = ParseUrl(sysId, components[0]);
                if (components.Length > 1)
                {
                    string parent = ParseLocation(components[1]);
                    // A parent of "/" has four fewer than four parts, so ParseLocation returns it
                    // unchanged. It is then shown as empty text.
                    if (parent == "/") { parent = ""; }
                    MotionToParentLocation = parent;
                    MotionToParentUrl = ParseUrl(sysId, components[1]);
                }
                if (components.Length > 2)
                {
                    // Newlines are removed before trailing semicolons are trimmed, so "MoveL
                    // p10;\n" becomes "MoveL p10".
                    MotionToInstruction = components[2].Replace("\n", "").TrimEnd(new [] { ';' });
                }
                if (prevEvent != null)
                {
                    components = prevEvent.Text.Split(new[] { '|' });
                    MotionFromLocation = ParseLocation(components[0]);
                    MotionFromUrl = ParseUrl(sysId, components[0]);
                    if (components.Length > 1)
                    {
                        string parent = ParseLocation(components[1]);
                        if (parent == "/") { parent = ""; }
                        MotionFromParentLocation = parent;
                        MotionFromParentUrl = ParseUrl(sysId, components[1]);
                    }
                    if (components.Length > 2)
                    {
                        MotionFromInstruction = components[2].Replace("\n", "").TrimEnd(new[] { ';' });
                    }
                }
            }

            /// <summary>
            /// At least four '/'-separated parts are needed, and part 2 is ignored. For example,
            /// sysId "S1" with "A/B/C/7" gives "/S1/RAPID/A/B|7". With fewer parts the result is an
            /// empty string.
            /// </summary>
            private string ParseUrl(string sysId, string url)
            {
                string[] parts = url.Split(new char[] { '/' });
                if (parts.Length < 4) { return string.Empty; }
                return "/" + sysId + "/RAPID/" + parts[0] + "/" + parts[1] + "|" + parts[3];
            }

            /// <summary>
            /// With exactly four parts, parts 1 to 3 go into the RapidLineFormat resource and part
            /// 0 is dropped. Any other count returns the text unchanged.
            /// </summary>
            private string ParseLocation(string url)
            {
                string[] parts = url.Split(new char[] { '/' });
                if (parts.Length != 4) { return url; }
                return string.Format(RobotStudio.UI.DataRecorder.Resources.RapidLineFormat, parts[1], parts[2], parts[3]);
            }

            public string MotionFromInstruction { get; private set; }

            public string MotionFromLocation { get; private set; }

            public string MotionFromParentLocation { get; private set; }

            public string MotionToInstruction { get; private set; }

            public string MotionToLocation { get; private set; }

            public string MotionToParentLocation { get; private set; }

            public string MotionFromUrl { get; private set; }

            public string MotionFromParentUrl { get; private set; }

            public string MotionToUrl { get; private set; }

            public string MotionToParentUrl { get; private set; }
        }
        #endregion Helper classes
    }
}
