/*
 * Digital (boolean) signal view model: it passes its source's SignalId to the base signal, keeps
 * the source so live bit values can be appended to it, and reports the digital signal-type text.
 */
using RobotStudio.UI.DataRecorder;

namespace RobotStudio.UI.DataRecorder {
    public class VmDigitalSignal : VmSignal {
        public VmDigitalSignal(VmRoot owner, string name, string displayUrl, string tag, string url, DigitalSignalSource dataSource) :
            base(owner, name, displayUrl, tag, url, dataSource.SignalId) {
            this.SignalSource = dataSource;
        }


        public DigitalSignalSource SignalSource { get; private set; }

        public override string SignalType {
            get {
                return Resources.SignalTypeDigital;
            }
        }
    }
}
