/*
 * Exposes the simulator link to COM clients through IABBLinkObject, with one ABBLink per instance
 * created on the local machine. Most methods pass the call to ABBLink and return its text
 * unchanged. StartSimulation and Freeze instead block the calling thread, polling the shared
 * SimulatorStatus every 100 ms until a completion callback sets the flag or about 100 seconds
 * pass. Each instance holds a server lock through ReferenceCountedObject, and that lock is only
 * given back when the object is finalized, not when Release runs.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using IS.Helper;
using System.Threading;

namespace IxsaTro {

    /// <summary>
    /// No class interface is generated, so clients reach the object only through IABBLinkObject and
    /// receive events through IABBLinkObjectEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IABBLinkObjectEvents))]
    [Guid(ClassId)]
    [ComVisible(true)]
    public class ABBLinkObject : ReferenceCountedObject, IABBLinkObject {

        /// <summary>
        /// Creates the link with no host, so the link object is created locally, and hands it the
        /// same Status instance this object polls.
        /// </summary>
        public ABBLinkObject() {
            this._link = new ABBLink(null);
            this.Status = new SimulatorStatus();
            this._link.Status = this.Status;
        }

        public SimulatorStatus Status { get; set; }

        // Delegate declaration.
        [ComVisibleAttribute(false)]
        public delegate void StatusPropertyChangingEventHandler(string NewValue, ref bool Cancel);
        // Event declaration.
        public event StatusPropertyChangingEventHandler StatusPropertyChanging;

        string statusField = "";
        /// <summary>
        /// The setter raises StatusPropertyChanging with the new value and a Cancel flag. If any
        /// handler sets Cancel to true, the stored value stays as it was; it starts as an empty
        /// string.
        /// </summary>
        public string StatusProperty {
            get {
                return this.statusField;
            }
            set {
                bool cancel = false;
                if (StatusPropertyChanging != null)
                    StatusPropertyChanging(value, ref cancel);
                if (cancel == false)
                    this.statusField = value;
            }
        }

        /// <summary>
        /// Gives the link's own text, "Connection Error: No Link" when no link exists, and
        /// "Connection Error: " plus the message when an exception escapes the link.
        /// </summary>
        public string Connect(string host, int port) {
            try {
                if (this._link != null) {
                    return this._link.Connect(host, port);
                }
                else {
                    return "Connection Error: No Link";
                }
            }
            catch (Exception ex) {
                return "Connection Error: " + ex.Message;
            }
        }

        /// <summary>
        /// Reports the ids of this server process and of the thread running the call, as returned
        /// by NativeMethod.
        /// </summary>
        public void GetProcessThreadID(out uint processId, out uint threadId) {
            processId = NativeMethod.GetCurrentProcessId();
            threadId = NativeMethod.GetCurrentThreadId();
        }

        /// <summary>
        /// Any error text from ABBLink is returned at once, before any waiting.
        /// </summary>
        public string StartSimulation() {
            int timeoutCnt = 0;
            // The limit is 1000 polls of 100 ms. A loop ends when timeoutCnt exceeds 1000, that is
            // after 1001 sleeps or about 100.1 seconds.
            const int timeoutCntMax = 20 * 50;
            const int sleepMs = 100;
            string result = this._link.StartSimulation();
            if (result != "Success")
                return result;
            // On timeout this loop only breaks instead of returning; the final check then reports
            // the unfinished start.
            while (true) {
                System.Threading.Thread.Sleep(sleepMs);
                timeoutCnt++;
                if (this.Status.isStartSimulationCompleted == true) {
                    this.Status.isSimulatorRunning = true;
                    break;
                }

                if (timeoutCnt > timeoutCntMax)
                    break;
            }
            // If a freeze is still pending, it waits again with a fresh counter and returns the
            // pausing message after the same limit.
            if (this.Status.isFreezeCompleted == false) {
                timeoutCnt = 0;
                while (true) {
                    System.Threading.Thread.Sleep(sleepMs);
                    timeoutCnt++;
                    if (this.Status.isFreezeCompleted == true)
                        break;
                    if (timeoutCnt > timeoutCntMax)
                        return "Cannot start integrator. ABB Simulator is pausing.";
                }
            }
            // Still false here only when the first loop timed out.
            if (this.Status.isStartSimulationCompleted == false)
                return "ABB 'Start Simulation' action is not completed yet.";
            return "Success";
        }

        public string StopSimulation() {
            return this._link.StopSimulation();
        }

        /// <summary>
        /// First waits for any pending resume, then sends the freeze and waits for its callback.
        /// Both waits use the same 100 ms by 1000 limit, and each timeout returns its own message.
        /// </summary>
        public string Freeze(int Delay) {
            int timeoutCnt = 0;
            const int timeoutCntMax = 20 * 50;
            const int sleepMs = 100;
            // Skipped when no resume is pending, as right after construction, when every flag
            // starts true.
            if (this.Status.isResumeCompleted == false) {
                while (true) {
                    System.Threading.Thread.Sleep(sleepMs);
                    timeoutCnt++;
                    if (this.Status.isResumeCompleted == true)
                        break;
                    if (timeoutCnt > timeoutCntMax)
                        return "Cannot pause integrator. ABB Simulator is resuming.";
                }
            }
            string result = this._link.Freeze(Delay);
            if (result != "Success")
                return result;
            // ABBLink.Freeze cleared isFreezeCompleted before its call, so this loop sleeps at least
            // once and ends when the FreezeCompleted callback, perhaps already come, sets it to true.
            timeoutCnt = 0;
            while (true) {
                System.Threading.Thread.Sleep(sleepMs);
                timeoutCnt++;
                if (this.Status.isFreezeCompleted == true)
                    break;
                if (timeoutCnt > timeoutCntMax)
                    return "Pausing ABB simulation cannot complete in time.";
            }

            return "Success";

        }

        /// <summary>
        /// Returns without waiting. The resume stays pending in Status until ResumeCompleted
        /// arrives, and a following Freeze waits for that.
        /// </summary>
        public string Resume(DateTime NewTime, float speedFactor, bool Replay) {
            return this._link.Resume(NewTime, speedFactor, Replay);
        }

        public string StepExecution(int ExecutionTime, float speedFactor) {
            return this._link.StepExecution(ExecutionTime, speedFactor);
        }

        /// <summary>
        /// This and the snapshot, initial-condition, abort, delete, alarm and switch-check commands
        /// below return at once with ABBLink's text; this class does not poll their flags.
        /// </summary>
        public string SaveSnapshot(string ID) {
            return this._link.SaveSnapshot(ID);
        }

        public string SaveSnapshotOnTheFly(string ID) {
            return this._link.SaveSnapshotOnTheFly(ID);
        }

        public string SaveIC(string ID, bool Full) {
            return this._link.SaveIC(ID, Full);
        }

        public string SaveAbort() {
            return this._link.SaveAbort();
        }

        public string LoadSnapshot(string ID) {
            return this._link.LoadSnapshot(ID);
        }

        public string LoadIC(string ID, bool Full) {
            return this._link.LoadIC(ID, Full);
        }

        public string LoadAbort() {
            return this._link.LoadAbort();
        }

        public string Delete(string ID) {
            return this._link.Delete(ID);
        }

        public string ClearEvents() {
            return this._link.ClearEvents();
        }

        public string ClearHistory() {
            return this._link.ClearHistory();
        }

        public string AckAllAlarms() {
            return this._link.AckAllAlarms();
        }

        public string AckLatchedHardwareStatus() {
            return this._link.AckLatchedHardwareStatus();
        }

        public string ClearAlarmComments() {
            return this._link.ClearAlarmComments();
        }

        public string ClearOperatorNotes() {
            return this._link.ClearOperatorNotes();
        }

        public string StartSwitchCheck() {
            return this._link.StartSwitchCheck();
        }

        public string StopSwitchCheck() {
            return this._link.StopSwitchCheck();
        }

        /// <summary>
        /// Unsubscribes from the simulator and releases the COM link; the server lock this object
        /// holds is only dropped when its finalizer runs.
        /// </summary>
        public string Release() {
            this._link.Dispose();
            return "Success";
        }

        #region Component Category Helper methods
        /// <summary>
        /// Runs when RegAsm registers the assembly and hands the type to COMHelper for local-server
        /// registration; a failure is printed and then rethrown.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never), ComRegisterFunction]
        public static void Register(Type t) {
            try {
                COMHelper.RegasmRegisterLocalServer(t);
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
                throw; // Re-throw the exception so RegAsm.exe returns Non Zero.
            }
        }

        /// <summary>
        /// The mirror of Register: it runs when RegAsm unregisters, and reports and rethrows
        /// failures the same way.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never), ComUnregisterFunction]
        public static void Unregister(Type t) {
            try {
                COMHelper.RegasmUnregisterLocalServer(t);
            }
            catch (Exception e) {
                Console.WriteLine(e.Message);
                throw; // Re-throw the exception so RegAsm.exe returns Non Zero.
            }
        }
        #endregion

        /// <summary>
        /// ClassId names this class in the Guid attribute and in CoRegisterClassObject; the class
        /// factory's riid check takes InterfaceId.
        /// </summary>
        internal const string ClassId = "0EAA4B2D-07C6-4E73-ABFD-59E8EC4AAFD6";
        internal const string InterfaceId = "7F8DD008-890B-4FA1-BA92-6F774BCB1BDE";
        internal const string EventsId = "D9D09F0F-D0AC-46BA-A43C-D7ACAA7870F8";

        private readonly ABBLink _link;
    }
}
