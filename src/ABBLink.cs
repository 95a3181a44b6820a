/*
 * Wraps the simulator's COM link object. It creates the link and subscribes itself to the link's
 * event interface. Each command is forwarded and its outcome becomes text: "Success" when the COM
 * call returns, or "Error:" plus the exception message when it throws. On a throw it also raises
 * the matching public event with the COM error code, or with E_EXCEPTION for other exceptions. For
 * start, freeze, resume, snapshot and initial-condition commands, a flag in the shared Status
 * object is cleared before the call and put back if the call fails, and the simulator's completion
 * callback, which may come while the call runs, sets it back to true for ABBLinkObject to poll.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Interop.ITSLinkClient;

namespace IxsaTro {

    /// <summary>
    /// Implements the simulator's event interface so the link object can call back into this
    /// instance once the constructor has registered it with Advise.
    /// </summary>
    public class ABBLink : _IITSLinkInterfaceVBEvents4 {

        #region Constructors

        /// <summary>
        /// With no host, the link class is resolved on this machine; with a host name, the same
        /// CLSID is resolved on that machine. Passing true makes a failed lookup throw, so
        /// construction fails instead of leaving _link unset.
        /// </summary>
        public ABBLink(string host = null) {
            _linkEventsCookie = 0;
            Type link = string.IsNullOrEmpty(host)
                ? Type.GetTypeFromCLSID(new Guid(CLSID_ITSLinkInterfaceVB4), true)
                : Type.GetTypeFromCLSID(new Guid(CLSID_ITSLinkInterfaceVB4), host, true);

            object linkInterface = Activator.CreateInstance(link);

            _link = (IITSLinkInterfaceVB4)linkInterface;
            // The same COM object is cast to its connection point container to find the event
            // source for the events interface id.
            IConnectionPointContainer cpc = (IConnectionPointContainer)linkInterface;
            IConnectionPoint cp;
            Guid riidEvent = new Guid(IID__IITSLinkInterfaceVBEvents4);
            cpc.FindConnectionPoint(ref riidEvent, out cp);
            // Registers this instance as the event sink, after which the simulator calls the
            // explicit interface methods below. The cookie is kept so Dispose can remove this same
            // subscription.
            cp.Advise(this, out _linkEventsCookie);
        }

        #endregion Constructors

        #region IITSLinkInterfaceVBEvents4 Members

        /// <summary>
        /// Callbacks like this one only return, so their lError value is not kept anywhere.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.AckAllAlarmsCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.AckLatchedHardwareStatusCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.ClearAlarmCommentsCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.ClearEventsCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.ClearHistoryCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.ClearOperatorNotesCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.DeleteCompleted(int lError) {
            return;
        }

        /// <summary>
        /// Sets the flag that ABBLinkObject.Freeze and ABBLinkObject.StartSimulation poll. It
        /// becomes true whatever lError holds, so an error reported here also ends those waits.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.FreezeCompleted(int lError) {
            this.Status.isFreezeCompleted = true;
            return;
        }

        void _IITSLinkInterfaceVBEvents4.LinkFailure(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.LoadAbortCompleted(int lError) {
            return;
        }

        /// <summary>
        /// Ends the pending state that LoadIC set after a successful call; lError is not inspected.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.LoadICCompleted(int lError) {
            this.Status.isLoadICCompleted = true;
            return;
        }

        /// <summary>
        /// Ends the pending state that LoadSnapshot set; lError is not inspected.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.LoadSnapshotCompleted(int lError) {
            this.Status.isLoadSnapshotCompleted = true;
            return;
        }

        /// <summary>
        /// Marks the resume as done; ABBLinkObject.Freeze waits for this before it sends a freeze.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.ResumeCompleted(int lError) {
            this.Status.isResumeCompleted = true;
            return;
        }

        void _IITSLinkInterfaceVBEvents4.SaveAbortCompleted(int lError) {
            return;
        }

        /// <summary>
        /// Ends the pending state that SaveIC set; lError is not inspected.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.SaveICCompleted(int lError) {
            this.Status.isSaveICCompleted = true;
            return;
        }

        void _IITSLinkInterfaceVBEvents4.SaveICResumeReady(int lError) {
            return;
        }

        /// <summary>
        /// Serves both SaveSnapshot and SaveSnapshotOnTheFly, because both clear this same flag.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.SaveSnapshotCompleted(int lError) {
            this.Status.isSaveSnapshotCompleted = true;
            return;
        }

        void _IITSLinkInterfaceVBEvents4.SaveSnapshotResumeReady(int lError) {
            return;
        }

        /// <summary>
        /// Ends the first wait in ABBLinkObject.StartSimulation, which then also marks the
        /// simulator as running.
        /// </summary>
        void _IITSLinkInterfaceVBEvents4.StartSimulationCompleted(int lError) {
            this.Status.isStartSimulationCompleted = true;
            return;
        }

        void _IITSLinkInterfaceVBEvents4.StepExecutionCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.StepExecutionStarted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.StopSimulationCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.SwitchCheckCompleted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.SwitchCheckStarted(int lError) {
            return;
        }

        void _IITSLinkInterfaceVBEvents4.SwitchCheckStatus(string bstrStatus) {
            return;
        }

        #endregion IITSLinkInterfaceVBEvents4 Members

        #region Link Functions

        /// <summary>
        /// The command methods below raise these when their COM call throws. They pass the
        /// exception's HRESULT or E_EXCEPTION, so a listener sees a failed command as a completion
        /// carrying an error code. Each starts with an empty handler, so raising one that nobody
        /// subscribed to is safe.
        /// </summary>
        public event SimulationCommandResult LinkFailure = delegate { };

        public event SimulationCommandResult StartSimulationCompleted = delegate { };

        public event SimulationCommandResult StopSimulationCompleted = delegate { };

        public event SimulationCommandResult FreezeCompleted = delegate { };

        public event SimulationCommandResult ResumeCompleted = delegate { };

        public event SimulationCommandResult StepExecutionStarted = delegate { };

        public event SimulationCommandResult StepExecutionCompleted = delegate { };

        public event SimulationCommandResult SaveSnapshotResumeReady = delegate { };

        public event SimulationCommandResult SaveSnapshotCompleted = delegate { };

        public event SimulationCommandResult SaveICResumeReady = delegate { };

        public event SimulationCommandResult SaveICCompleted = delegate { };

        public event SimulationCommandResult SaveAbortCompleted = delegate { };

        public event SimulationCommandResult LoadSnapshotCompleted = delegate { };

        public event SimulationCommandResult LoadICCompleted = delegate { };

        public event SimulationCommandResult LoadAbortCompleted = delegate { };

        public event SimulationCommandResult DeleteCompleted = delegate { };

        public event SimulationCommandResult ClearEventsCompleted = delegate { };

        public event SimulationCommandResult ClearHistoryCompleted = delegate { };

        public event SimulationCommandResult AckAllAlarmsCompleted = delegate { };

        public event SimulationCommandResult AckLatchedHardwareStatusCompleted = delegate { };

        public event SimulationCommandResult SwitchCheckStarted = delegate { };

        public event SimulationCommandString SwitchCheckStatus = delegate { };

        public event SimulationCommandResult SwitchCheckCompleted = delegate { };

        public event SimulationCommandResult ClearAlarmCommentsCompleted = delegate { };

        public event SimulationCommandResult ClearOperatorNotesCompleted = delegate { };

        /// <summary>
        /// Initialises the link with the simulator's host and port. Unlike the other commands, it
        /// raises no event on failure, and both exception kinds give the same "Error:" text.
        /// </summary>
        public string Connect(string Host, int Port) {
            try {
                this._link.Init(Host, Port);
            }
            catch (COMException ex) {
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// A COMException passes its HRESULT through StartSimulationCompleted; any other exception
        /// passes E_EXCEPTION, which is -1.
        /// </summary>
        public string StartSimulation() {
            // Marks the start as pending before the call, as the StartSimulationCompleted callback
            // that sets it back to true may come while the call runs.
            bool wasCompleted = this.Status.isStartSimulationCompleted;
            this.Status.isStartSimulationCompleted = false;
            try {
                this._link.StartSimulation();
            }
            catch (COMException ex) {
                this.Status.isStartSimulationCompleted = wasCompleted;
                this.StartSimulationCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isStartSimulationCompleted = wasCompleted;
                this.StartSimulationCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// No Status flag tracks stopping, so the returned text is the only result a caller gets.
        /// </summary>
        public string StopSimulation() {
            try {
                this._link.StopSimulation();
            }
            catch (COMException ex) {
                this.StopSimulationCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.StopSimulationCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Delay goes to the link unchanged.
        /// </summary>
        public string Freeze(int Delay) {
            // Stays false until the FreezeCompleted callback arrives, perhaps during the call;
            // ABBLinkObject spins on this flag.
            bool wasCompleted = this.Status.isFreezeCompleted;
            this.Status.isFreezeCompleted = false;
            try {
                this._link.Freeze(Delay);
            }
            catch (COMException ex) {
                this.Status.isFreezeCompleted = wasCompleted;
                this.FreezeCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isFreezeCompleted = wasCompleted;
                this.FreezeCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Uses Resume2 so the new simulation time, speed factor and replay mode reach the
        /// simulator in one call.
        /// </summary>
        public string Resume(DateTime NewTime, float speedFactor, bool Replay) {
            // Pending until ResumeCompleted arrives; a following ABBLinkObject.Freeze waits on it.
            bool wasCompleted = this.Status.isResumeCompleted;
            this.Status.isResumeCompleted = false;
            try {
                this._link.Resume2(NewTime, speedFactor, Replay);
            }
            catch (COMException ex) {
                this.Status.isResumeCompleted = wasCompleted;
                this.ResumeCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isResumeCompleted = wasCompleted;
                this.ResumeCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// A failure raises both StepExecutionStarted and StepExecutionCompleted with the same
        /// code, so a listener waiting for either stage hears of it.
        /// </summary>
        public string StepExecution(int ExecutionTime, float speedFactor) {
            try {
                this._link.StepExecution(ExecutionTime, speedFactor);
            }
            catch (COMException ex) {
                this.StepExecutionStarted(ex.ErrorCode);
                this.StepExecutionCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.StepExecutionStarted(E_EXCEPTION);
                this.StepExecutionCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// A failure raises the resume-ready stage and then the completion stage with the same
        /// code. isSaveSnapshotCompleted is cleared before the call, put back on a failure, and set
        /// again by the SaveSnapshotCompleted callback.
        /// </summary>
        public string SaveSnapshot(string ID) {
            bool wasCompleted = this.Status.isSaveSnapshotCompleted;
            this.Status.isSaveSnapshotCompleted = false;
            try {
                this._link.SaveSnapshot(ID);
            }
            catch (COMException ex) {
                this.Status.isSaveSnapshotCompleted = wasCompleted;
                this.SaveSnapshotResumeReady(ex.ErrorCode);
                this.SaveSnapshotCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isSaveSnapshotCompleted = wasCompleted;
                this.SaveSnapshotResumeReady(E_EXCEPTION);
                this.SaveSnapshotCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Shares its events and its Status flag with SaveSnapshot, so neither listeners nor the
        /// flag can tell the two kinds of save apart.
        /// </summary>
        public string SaveSnapshotOnTheFly(string ID) {
            bool wasCompleted = this.Status.isSaveSnapshotCompleted;
            this.Status.isSaveSnapshotCompleted = false;
            try {
                this._link.SaveSnapshotOnTheFly(ID);
            }
            catch (COMException ex) {
                this.Status.isSaveSnapshotCompleted = wasCompleted;
                this.SaveSnapshotResumeReady(ex.ErrorCode);
                this.SaveSnapshotCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isSaveSnapshotCompleted = wasCompleted;
                this.SaveSnapshotResumeReady(E_EXCEPTION);
                this.SaveSnapshotCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Full goes to the link unchanged. A failure reports both the resume-ready and the
        /// completion stage, and a success leaves isSaveICCompleted false until the callback.
        /// </summary>
        public string SaveIC(string ID, bool Full) {
            bool wasCompleted = this.Status.isSaveICCompleted;
            this.Status.isSaveICCompleted = false;
            try {
                this._link.SaveIC(ID, Full);
            }
            catch (COMException ex) {
                this.Status.isSaveICCompleted = wasCompleted;
                this.SaveICResumeReady(ex.ErrorCode);
                this.SaveICCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isSaveICCompleted = wasCompleted;
                this.SaveICResumeReady(E_EXCEPTION);
                this.SaveICCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Touches no Status flag, so a save flag left pending stays pending after an abort.
        /// </summary>
        public string SaveAbort() {
            try {
                this._link.SaveAbort();
            }
            catch (COMException ex) {
                this.SaveAbortCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.SaveAbortCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// A success leaves isLoadSnapshotCompleted false until the LoadSnapshotCompleted callback.
        /// </summary>
        public string LoadSnapshot(string ID) {
            bool wasCompleted = this.Status.isLoadSnapshotCompleted;
            this.Status.isLoadSnapshotCompleted = false;
            try {
                this._link.LoadSnapshot(ID);
            }
            catch (COMException ex) {
                this.Status.isLoadSnapshotCompleted = wasCompleted;
                this.LoadSnapshotCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isLoadSnapshotCompleted = wasCompleted;
                this.LoadSnapshotCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Full goes to the link unchanged; a success leaves isLoadICCompleted false until the
        /// LoadICCompleted callback.
        /// </summary>
        public string LoadIC(string ID, bool Full) {
            bool wasCompleted = this.Status.isLoadICCompleted;
            this.Status.isLoadICCompleted = false;
            try {
                this._link.LoadIC(ID, Full);
            }
            catch (COMException ex) {
                this.Status.isLoadICCompleted = wasCompleted;
                this.LoadICCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.Status.isLoadICCompleted = wasCompleted;
                this.LoadICCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Like SaveAbort, it leaves any pending load flag as it is.
        /// </summary>
        public string LoadAbort() {
            try {
                this._link.LoadAbort();
            }
            catch (COMException ex) {
                this.LoadAbortCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.LoadAbortCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        public string Delete(string ID) {
            try {
                this._link.Delete(ID);
            }
            catch (COMException ex) {
                this.DeleteCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.DeleteCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// This method and the clearing and acknowledging commands after it share one pattern: one
        /// COM call, one event on failure and no Status flag.
        /// </summary>
        public string ClearEvents() {
            try {
                this._link.ClearEvents();
            }
            catch (COMException ex) {
                this.ClearEventsCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.ClearEventsCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        public string ClearHistory() {
            try {
                this._link.ClearHistory();
            }
            catch (COMException ex) {
                this.ClearHistoryCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.ClearHistoryCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        public string AckAllAlarms() {
            try {
                this._link.AckAllAlarms();
            }
            catch (COMException ex) {
                this.AckAllAlarmsCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.AckAllAlarmsCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        public string AckLatchedHardwareStatus() {
            try {
                this._link.AckLatchedHardwareStatus();
            }
            catch (COMException ex) {
                this.AckLatchedHardwareStatusCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.AckLatchedHardwareStatusCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        public string ClearAlarmComments() {
            try {
                this._link.ClearAlarmComments();
            }
            catch (COMException ex) {
                this.ClearAlarmCommentsCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.ClearAlarmCommentsCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        public string ClearOperatorNotes() {
            try {
                this._link.ClearOperatorNotes();
            }
            catch (COMException ex) {
                this.ClearOperatorNotesCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.ClearOperatorNotesCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// A failure raises both the started and the completed event, so a listener waiting for
        /// either stage hears of it.
        /// </summary>
        public string StartSwitchCheck() {
            try {
                this._link.StartSwitchCheck();
            }
            catch (COMException ex) {
                this.SwitchCheckStarted(ex.ErrorCode);
                this.SwitchCheckCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.SwitchCheckStarted(E_EXCEPTION);
                this.SwitchCheckCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        /// <summary>
        /// Stopping has no start stage, so a failure raises only SwitchCheckCompleted.
        /// </summary>
        public string StopSwitchCheck() {
            try {
                this._link.StopSwitchCheck();
            }
            catch (COMException ex) {
                this.SwitchCheckCompleted(ex.ErrorCode);
                return "Error:" + ex.Message;
            }
            catch (Exception ex) {
                this.SwitchCheckCompleted(E_EXCEPTION);
                return "Error:" + ex.Message;
            }
            return "Success";
        }

        #endregion Link Functions

        /// <summary>
        /// Passed to the events in place of an HRESULT when the exception is not a COMException.
        /// </summary>
        private const int E_EXCEPTION = -1;

        /// <summary>
        /// Class id the constructor resolves to create the link object.
        /// </summary>
        private const string CLSID_ITSLinkInterfaceVB4 = "{7D4D44DA-80C8-449e-B491-E29616C49523}";

        /// <summary>
        /// Interface id of the link's event interface; the constructor and Dispose both look up the
        /// connection point with it.
        /// </summary>
        private const string IID__IITSLinkInterfaceVBEvents4 = "{6DD9252F-AB29-4ed4-8825-69CD41EF1F7A}";

        // The ABB sim interface
        private readonly IITSLinkInterfaceVB4 _link;

        /// <summary>
        /// Cookie returned by Advise, which Unadvise needs in Dispose; it stays 0 until the
        /// constructor subscribes.
        /// </summary>
        private readonly int _linkEventsCookie;

        /// <summary>
        /// The owner assigns the SimulatorStatus it polls, and the callbacks and commands write
        /// into that same object. It must be set before any flag-writing command or callback runs.
        /// </summary>
        public SimulatorStatus Status { get; set; }

        /// <summary>
        /// Unsubscribes the event sink and releases the COM link; commands after this have no live
        /// link to call.
        /// </summary>
        public void Dispose() {
            this.Dispose(true);
        }

        /// <summary>
        /// With disposing false, nothing is done. Unadvise runs before ReleaseComObject, because
        /// finding the connection point needs the link still held.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                IConnectionPointContainer cpContainer = this._link as IConnectionPointContainer;
                if (cpContainer != null) {
                    IConnectionPoint cp;
                    Guid riidEvent = new Guid(IID__IITSLinkInterfaceVBEvents4);
                    cpContainer.FindConnectionPoint(ref riidEvent, out cp);
                    cp.Unadvise(this._linkEventsCookie);
                }
                System.Runtime.InteropServices.Marshal.ReleaseComObject(this._link);
            }
        }
    }
}
