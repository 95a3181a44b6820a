/*
 * Stand-in for the simulator's link COM object (ITSLinkInterfaceVB4) and for the simulator behind
 * it, a plain model computed from the calls: connected host and port, running, frozen, simulation
 * time, speed, replay mode, and the times kept under snapshot and initial-condition ids.
 * ITSLinkInterface.Register puts its class factory into the ole32 stand-in's class table; whatever
 * builds an ABBLinkObject calls it first. Each command served is one line on standard output; a
 * refused one throws a COMException with E_FAIL. Completion callbacks come later, from another
 * thread, or with no delay during the call itself, to every sink that Advise holds, through the
 * sink's events interface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace ITSLink {

    /// <summary>
    /// The link interface as the simulator serves it, in the order of IxsaTro's copy; the date
    /// comes as the OLE date a native server receives, since Mono can't pass a DateTime in.
    /// </summary>
    [ComImport, Guid("58C65004-953E-463C-8580-5F8225C6B42C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IITSLinkInterfaceVB4 {
        void Init(string Host, int Port);
        void StartSimulation();
        void StopSimulation();
        void Freeze(int Delay);
        void SaveSnapshot(string ID);
        void SaveSnapshotOnTheFly(string ID);
        void SaveIC(string ID, bool Full);
        void SaveAbort();
        void LoadSnapshot(string ID);
        void LoadIC(string ID, bool Full);
        void LoadAbort();
        void Delete(string ID);
        void ClearEvents();
        void ClearHistory();
        void StartSwitchCheck();
        void StopSwitchCheck();
        void AckAllAlarms();
        void AckLatchedHardwareStatus();
        void Resume2(double NewTime, float speedFactor, bool Replay);
        void StepExecution(int ExecutionTime, float speedFactor);
        void ClearAlarmComments();
        void ClearOperatorNotes();
    }

    [ComImport, Guid("00000001-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IClassFactory {
        [PreserveSig]
        int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

        [PreserveSig]
        int LockServer(bool fLock);
    }

    class ITSLinkClassFactory : IClassFactory {
        /// <summary>
        /// CreateInstance ignores pUnkOuter in this stub, so an aggregating caller still gets an
        /// object. Under COM's class-factory rules, a factory that does not support aggregation
        /// returns CLASS_E_NOAGGREGATION instead.
        /// </summary>
        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject) {
            IntPtr unknown = Marshal.GetIUnknownForObject(new ITSLinkInterface());
            int hr = Marshal.QueryInterface(unknown, ref riid, out ppvObject);
            Marshal.Release(unknown);
            return hr;
        }

        /// <summary>
        /// LockServer ignores fLock and keeps no lock count in this stub. Under COM's class-factory
        /// contract, a lock keeps the server loaded until the matching unlock.
        /// </summary>
        public int LockServer(bool fLock) {
            return 0;
        }
    }

    public class ITSLinkInterface : IITSLinkInterfaceVB4, IConnectionPointContainer, IConnectionPoint {
        public const string ClassId = "7D4D44DA-80C8-449e-B491-E29616C49523";
        const string EventsId = "6DD9252F-AB29-4ED4-8825-69CD41EF1F7A";
        const int E_FAIL = unchecked((int)0x80004005);
        const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        static bool registered;

        /// <summary>
        /// How long the simulator takes to complete a command other than Freeze, in milliseconds.
        /// </summary>
        public static int CallbackDelay { get; set; } = 50;

        /// <summary>
        /// Registers the link's class with the ole32 stand-in, once a process.
        /// </summary>
        public static void Register() {
            lock (typeof(ITSLinkInterface)) {
                if (registered)
                    return;
                Guid clsid = new Guid(ClassId);
                uint cookie;
                Marshal.ThrowExceptionForHR(CoRegisterClassObject(ref clsid, new ITSLinkClassFactory(), 4 /* CLSCTX_LOCAL_SERVER */, 1 /* REGCLS_MULTIPLEUSE */, out cookie));
                registered = true;
            }
        }

        [DllImport("ole32.dll")]
        static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.Interface)] IClassFactory pUnk, uint dwClsContext, uint flags, out uint lpdwRegister);

        /// <summary>
        /// The link object created last, for a test to look at the simulator behind it.
        /// </summary>
        public static ITSLinkInterface Last { get; private set; }

        public ITSLinkInterface() {
            Last = this;
        }

        public string Host { get; private set; }
        public bool Running { get; private set; }
        public bool Frozen { get; private set; }
        public DateTime Time { get; private set; } = new DateTime(2000, 1, 1);
        public float Speed { get; private set; } = 1;
        public bool Replay { get; private set; }

        /// <summary>
        /// Every command served and every callback raised so far, in order.
        /// </summary>
        public string[] Log {
            get {
                lock (this.log)
                    return this.log.ToArray();
            }
        }

        public Dictionary<int, object> Sinks { get; } = new Dictionary<int, object>();

        readonly List<string> log = new List<string>();
        readonly Dictionary<string, DateTime> snapshots = new Dictionary<string, DateTime>();
        readonly Dictionary<string, DateTime> initialConditions = new Dictionary<string, DateTime>();
        int lastCookie;

        public void Init(string Host, int Port) {
            if (string.IsNullOrEmpty(Host) || Port < 1 || Port > 65535)
                throw this.Refuse($"Init {Host} {Port}", "a host and a port from 1 to 65535 are needed");
            this.Host = Host;
            this.Serve($"Init {Host} {Port}", 0);
        }

        public void StartSimulation() {
            this.Plain("StartSimulation", "StartSimulationCompleted");
            this.Running = true;
        }

        public void StopSimulation() {
            this.Plain("StopSimulation", "StopSimulationCompleted");
            this.Running = false;
        }

        public void Freeze(int Delay) {
            this.CheckConnected($"Freeze {Delay}");
            this.Frozen = true;
            this.Serve($"Freeze {Delay}", Delay, "FreezeCompleted");
        }

        public void Resume2(double NewTime, float speedFactor, bool Replay) {
            string command = FormattableString.Invariant($"Resume2 {DateTime.FromOADate(NewTime):s} {speedFactor} {Replay}");
            this.CheckConnected(command);
            if (NewTime != 0)
                this.Time = DateTime.FromOADate(NewTime);
            this.Speed = speedFactor;
            this.Replay = Replay;
            this.Frozen = false;
            this.Serve(command + (NewTime != 0 ? this.TimeText() : ""), CallbackDelay, "ResumeCompleted");
        }

        public void StepExecution(int ExecutionTime, float speedFactor) {
            string command = FormattableString.Invariant($"StepExecution {ExecutionTime} {speedFactor}");
            this.CheckConnected(command);
            this.Time = this.Time.AddMilliseconds(ExecutionTime * (double)speedFactor);
            this.Serve(command + this.TimeText(), CallbackDelay, "StepExecutionStarted", "StepExecutionCompleted");
        }

        public void SaveSnapshot(string ID) {
            this.Save(this.snapshots, "SaveSnapshot " + ID, ID, "SaveSnapshotResumeReady", "SaveSnapshotCompleted");
        }

        public void SaveSnapshotOnTheFly(string ID) {
            this.Save(this.snapshots, "SaveSnapshotOnTheFly " + ID, ID, "SaveSnapshotResumeReady", "SaveSnapshotCompleted");
        }

        public void SaveIC(string ID, bool Full) {
            this.Save(this.initialConditions, $"SaveIC {ID} {Full}", ID, "SaveICResumeReady", "SaveICCompleted");
        }

        public void LoadSnapshot(string ID) {
            this.Load(this.snapshots, "LoadSnapshot " + ID, ID, "LoadSnapshotCompleted");
        }

        public void LoadIC(string ID, bool Full) {
            this.Load(this.initialConditions, $"LoadIC {ID} {Full}", ID, "LoadICCompleted");
        }

        public void Delete(string ID) {
            this.CheckConnected("Delete " + ID);
            bool known = this.snapshots.Remove(ID ?? "") | this.initialConditions.Remove(ID ?? "");
            if (!known)
                throw this.Refuse("Delete " + ID, "nothing is saved under this id");
            this.Serve("Delete " + ID, CallbackDelay, "DeleteCompleted");
        }

        public void SaveAbort() {
            this.Plain("SaveAbort", "SaveAbortCompleted");
        }

        public void LoadAbort() {
            this.Plain("LoadAbort", "LoadAbortCompleted");
        }

        public void ClearEvents() {
            this.Plain("ClearEvents", "ClearEventsCompleted");
        }

        public void ClearHistory() {
            this.Plain("ClearHistory", "ClearHistoryCompleted");
        }

        public void AckAllAlarms() {
            this.Plain("AckAllAlarms", "AckAllAlarmsCompleted");
        }

        public void AckLatchedHardwareStatus() {
            this.Plain("AckLatchedHardwareStatus", "AckLatchedHardwareStatusCompleted");
        }

        public void ClearAlarmComments() {
            this.Plain("ClearAlarmComments", "ClearAlarmCommentsCompleted");
        }

        public void ClearOperatorNotes() {
            this.Plain("ClearOperatorNotes", "ClearOperatorNotesCompleted");
        }

        public void StartSwitchCheck() {
            this.Plain("StartSwitchCheck", "SwitchCheckStarted");
        }

        public void StopSwitchCheck() {
            this.Plain("StopSwitchCheck", "SwitchCheckCompleted");
        }

        void Save(Dictionary<string, DateTime> saved, string command, string ID, params string[] callbacks) {
            this.CheckConnected(command);
            if (string.IsNullOrEmpty(ID))
                throw this.Refuse(command, "an id is needed");
            saved[ID] = this.Time;
            this.Serve(command, CallbackDelay, callbacks);
        }

        void Load(Dictionary<string, DateTime> saved, string command, string ID, string callback) {
            this.CheckConnected(command);
            DateTime time;
            if (!saved.TryGetValue(ID ?? "", out time))
                throw this.Refuse(command, "nothing is saved under this id");
            this.Time = time;
            this.Serve(command + this.TimeText(), CallbackDelay, callback);
        }

        void Plain(string command, string callback) {
            this.CheckConnected(command);
            this.Serve(command, CallbackDelay, callback);
        }

        void CheckConnected(string command) {
            if (this.Host == null)
                throw this.Refuse(command, "not connected: Init first");
        }

        string TimeText() {
            return $" time={this.Time:yyyy-MM-ddTHH:mm:ss.fff}";
        }

        COMException Refuse(string command, string why) {
            Console.WriteLine($"ITSLink: {command} refused: {why}");
            return new COMException(why, E_FAIL);
        }

        /// <summary>
        /// Prints and logs the command, then raises the callbacks, each with 0, after delayMs, or
        /// before it returns when delayMs is 0.
        /// </summary>
        void Serve(string command, int delayMs, params string[] callbacks) {
            Console.WriteLine("ITSLink: " + command);
            lock (this.log)
                this.log.Add(command);
            if (callbacks.Length == 0)
                return;
            Action raise = () => {
                Thread.Sleep(delayMs);
                foreach (string callback in callbacks) {
                    object[] sinks;
                    lock (this.Sinks)
                        sinks = this.Sinks.Values.ToArray();
                    lock (this.log)
                        this.log.Add(callback);
                    foreach (object sink in sinks) {
                        Type events = sink.GetType().GetInterfaces().First(i => i.GUID == new Guid(EventsId));
                        events.GetMethod(callback).Invoke(sink, new object[] { 0 });
                    }
                }
            };
            if (delayMs == 0)
                raise();
            else
                new Thread(() => raise()) { IsBackground = true }.Start();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) {
            if (riid != new Guid(EventsId))
                throw new COMException("no such connection point", CONNECT_E_NOCONNECTION);
            ppCP = this;
        }

        /// <summary>
        /// Advise accepts any object as a sink without querying it for the events interface. A COM
        /// connection point refuses such a sink with CONNECT_E_CANNOTCONNECT. Here a sink that
        /// lacks the interface is only found out later, when Serve's First call throws.
        /// </summary>
        public void Advise(object pUnkSink, out int pdwCookie) {
            lock (this.Sinks) {
                pdwCookie = ++this.lastCookie;
                this.Sinks.Add(pdwCookie, pUnkSink);
            }
        }

        public void Unadvise(int dwCookie) {
            lock (this.Sinks) {
                if (!this.Sinks.Remove(dwCookie))
                    throw new COMException("no such connection", CONNECT_E_NOCONNECTION);
            }
        }

        /// <summary>
        /// EnumConnectionPoints, GetConnectionInterface, GetConnectionPointContainer and
        /// EnumConnections all throw NotImplementedException in this stub, which reaches a COM
        /// caller as E_NOTIMPL. A COM connection point and its container answer all four.
        /// </summary>
        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) {
            throw new NotImplementedException();
        }

        public void GetConnectionInterface(out Guid pIID) {
            throw new NotImplementedException();
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) {
            throw new NotImplementedException();
        }

        public void EnumConnections(out IEnumConnections ppEnum) {
            throw new NotImplementedException();
        }
    }
}
