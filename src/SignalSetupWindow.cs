/*
 * Shows the WPF signal setup view for a data recorder inside a document window, visible on the
 * Simulation and Controller tabs. While the window is open it keeps the EditDelete command
 * disabled through a handler that is removed when the window closes.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace RobotStudio.UI.DataRecorder
{
   public class SignalSetupWindow : DocumentWindow
   {
      public DataRecorderBase DataRecorder { get; private set; }

      public SignalSetupWindow(DataRecorderBase recorder, bool online = false)
      {
         DataRecorder = recorder;
         Caption = Resources.DataRecorderSetupCaption;
         Control = new ElementHost() { Child = new SignalSetupWpf(recorder, online) };
         DefaultTabVisibility = false;
         SetTabVisibility("Simulation", true);
         SetTabVisibility("Controller", true);
         CommandBarButton.FromID("EditDelete").UpdateCommandUI += SignalSetupWindow_UpdateCommandUI;
         Closed += SignalSetupWindow_Closed;
      }

      private void SignalSetupWindow_Closed(object sender, EventArgs e)
      {
         CommandBarButton.FromID("EditDelete").UpdateCommandUI -= SignalSetupWindow_UpdateCommandUI;
      }

      private void SignalSetupWindow_UpdateCommandUI(object sender, UpdateCommandUIEventArgs e)
      {
         e.Enabled = false;
      }

      /// <summary>
      /// Passes the simulation state to the hosted WPF view. Control must still be the ElementHost
      /// set in the constructor.
      /// </summary>
      public void UpdateStatus(bool simulationRunning)
      {
         ((SignalSetupWpf)((ElementHost)Control).Child).UpdateStatus(simulationRunning);
      }
   }
}
