/*
 * Declares the COM-visible command interface that outside callers use, identified by
 * ABBLinkObject.InterfaceId. Its commands share their names with IITSLinkInterfaceVB4, other than
 * Connect, Resume, GetProcessThreadID, Release and StatusProperty, but each returns a string where
 * that interface returns nothing.
 */
using System;
using System.Runtime.InteropServices;
namespace IxsaTro
{
    /// <summary>
    /// No InterfaceType is set, so COM sees the default dual interface, callable both through its
    /// vtable and through IDispatch.
    /// </summary>
    [ComVisible(true), Guid(ABBLinkObject.InterfaceId)]
    public interface IABBLinkObject
    {
        string StatusProperty { get; set; }
        void GetProcessThreadID(out uint processId, out uint threadId);
        string Connect(string host, int port);
        string StartSimulation();
        string StopSimulation();
        string Freeze(int Delay);
        /// <summary>
        /// Unlike Resume2 in IITSLinkInterfaceVB4, no parameter here has a default, so callers pass
        /// all three.
        /// </summary>
        string Resume(DateTime NewTime, float speedFactor, bool Replay);
        string StepExecution(int ExecutionTime, float speedFactor);
        string SaveSnapshot(string ID);
        string SaveSnapshotOnTheFly(string ID);
        string SaveIC(string ID, bool Full);
        string SaveAbort();
        string LoadSnapshot(string ID);
        string LoadIC(string ID, bool Full);
        string LoadAbort();
        string Delete(string ID);
        string ClearEvents();
        string ClearHistory();
        string AckAllAlarms();
        string AckLatchedHardwareStatus();
        string ClearAlarmComments();
        string ClearOperatorNotes();
        string StartSwitchCheck();
        string StopSwitchCheck();
        string Release();
    }
}
