using ABB.Robotics.RobotStudio.UI;
using System;
using System.Text;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ABB.Robotics.RobotStudio.Environment;

namespace RobotStudio.UI.DataRecorder
{
    /// <summary>
    /// Interaction logic for DetailsEventLog.xaml
    /// </summary>
    public partial class DetailsEventLog : UserControl
    {

        public DetailsEventLog()
        {
            this.InitializeComponent();
        }

        public Popup Popup { get; set; }		// Containing popup

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Closing the popup on any link click keeps it from staying open over whatever the
            // link brings up.
            if (Popup != null) { Popup.IsOpen = false; }
        }

        #region Helper classes

        public class VmEventLogMessage
        {
            public VmEventLogMessage(string text)
            {
                // Text is '|'-separated as number, title, then either one XML description field or
                // the legacy plain fields; fewer than three fields throws
                // IndexOutOfRangeException.
                string[] components = text.Split(new char[] { '|' });
                Number = components[0];
                Title = components[1];
                if (components.Length == 3)
                {
                    Description = ConvertDescription(components[2]);
                }
                else
                {
                    // legacy format
                    StringBuilder sb = new StringBuilder();
                    sb.Append(components[2]);
                    // Legacy fields after the description are consequences, causes and actions, in
                    // that order; any absent trailing field is simply left out.
                    if (components.Length > 3)
                    {
                        AppendText(sb, RobotStudio.UI.DataRecorder.Resources.ElogConsequences, components[3]);
                    }
                    if (components.Length > 4)
                    {
                        AppendText(sb, RobotStudio.UI.DataRecorder.Resources.ElogCauses, components[4]);
                    }
                    if (components.Length > 5)
                    {
                        AppendText(sb, RobotStudio.UI.DataRecorder.Resources.ElogActions, components[5]);
                    }
                    Description = sb.ToString();
                }
            }

            /// <summary>
            /// Convert xml message to displayable string
            /// Example of xml to convert:
            ///		<urn:Elog xmlns:urn="urn:abb-robotics-elog-text" xml:space="preserve">
            ///		<urn:Name>Motion supervision sensor disturbed</urn:Name><urn:Description>Last run received from the motion supervision sensor was disturbed by excessive disturbance.</urn:Description><urn:Consequences>The program execution is halted. </urn:Consequences><urn:Causes>Excessive disturbance on the motion supervision sensor.<p/>Hardware error on the sensor unit. </urn:Causes></urn:Elog>
            /// </summary>
            private string ConvertDescription(string msgXml)
            {
                StringBuilder sb = new StringBuilder();

                // SAF scenarios inlude xml markup. <p/> is used for line branks.
                // Unfortunately it will get the default namespace attached, 
                // breaking the xml. Replace those removed:
                msgXml = msgXml.Replace("<p/>", "\n");

                XNamespace ns = "urn:abb-robotics-elog-text";
                // Parse throws on malformed XML, so a bad message fails the constructor rather
                // than showing partial text.
                XElement elog = XElement.Parse(msgXml);
                XElement description = elog.Element(ns + "Description");
                XElement consequences = elog.Element(ns + "Consequences");
                XElement causes = elog.Element(ns + "Causes");
                XElement actions = elog.Element(ns + "Actions");

                if (description != null)
                {
                    // Sections are appended description, consequences, causes, actions; headers
                    // are only added after the description text.
                    sb.Append(description.Value.TrimEnd()); //This order must be kept
                }

                if (consequences != null)
                {
                    AppendText(sb, RobotStudio.UI.DataRecorder.Resources.ElogConsequences, consequences.Value);
                }

                if (causes != null)
                {
                    AppendText(sb, RobotStudio.UI.DataRecorder.Resources.ElogCauses, causes.Value);
                }

                if (actions != null)
                {
                    AppendText(sb, RobotStudio.UI.DataRecorder.Resources.ElogActions, actions.Value);
                }

                return sb.ToString();
            }

            private void AppendText(StringBuilder sb, string header, string text)
            {
                // Empty sections add nothing, not even their header, so no blank heading appears.
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                // Two newlines leave a blank line between sections, e.g.
                // "Halted.\n\nCauses\nSensor fault".
                sb.Append("\n\n");
                sb.Append(header + "\n");
                sb.Append(text.TrimEnd());
            }

            public string Number { get; private set; }

            public string Title { get; private set; }

            public string Description { get; private set; }

            public Visibility SeparatorVisibility { get; set; }

        }
        #endregion Helper classes
    }
}
