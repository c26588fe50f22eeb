/*
 * Hosts the signal analyzer WPF view in a document window. The constructor builds a VmRoot over
 * the recorder's database sink, makes it the view's DataContext, and wraps the view in a white
 * ElementHost that becomes the window's Control. GetPrintDocument casts that Control back to reach
 * the view, so it depends on this setup.
 */
using System.Linq;
using System.Windows.Automation;
using System.Windows.Controls;
using ABB.Robotics.RobotStudio.Environment;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using System.Security;
using System.Windows;
using System.Windows.Documents;

namespace RobotStudio.UI.DataRecorder
{
    public class SignalAnalyzerWindow : DocumentWindow, ABBInternal.GUISupport.IWpfPrintableWindow
    {
        VmRoot _vmRoot;

        public SignalAnalyzerWindow(DataRecorderDBSink dbSink)
        {
            SignalAnalyzer signalAnalyzer = new SignalAnalyzer();
            _vmRoot = new VmRoot(dbSink);
            signalAnalyzer.DataContext = _vmRoot;

            var host = new ElementHost();
            host.BackColor = System.Drawing.Color.White;
            host.Child = signalAnalyzer;

            this.Control = host;
            this.Caption = Resources.SignalAnalyzerCaption;
            // Every tab is hidden by default except the three shown explicitly below.
            this.DefaultTabVisibility = false;
            this.SetTabVisibility("Simulation", true);
            this.SetTabVisibility("RAPID", true);
            this.SetTabVisibility("Controller", true);
        }

        public void ActivateSession(DataRecorderDBSink.Session session)
        {
            // Sessions without a DBSession are skipped. SingleOrDefault throws if two sessions
            // share the id. If nothing matches, the current session stays unchanged.
            VmSession vmSession = _vmRoot.Sessions.SingleOrDefault(s => s.DBSession != null && s.DBSession.SessionId == session.SessionId);
            if (vmSession != null)
                _vmRoot.Session = vmSession;
        }

        #region IWpfPrintableWindow Members

        public FixedDocument GetPrintDocument(double width, double height)
        {
            return (((ElementHost)this.Control).Child as SignalAnalyzer).GetPrintDocument(Caption, width, height);
        }

        #endregion
    }
}
