/*
 * Declares, as embedded interop types, the client side of a COM simulation link.
 * IITSLinkInterfaceVB4 holds the commands a caller invokes, each returning nothing and reporting
 * failure through its HRESULT. _IITSLinkInterfaceVBEvents4 is the dispatch interface through which
 * notifications come back, each with an int error code except one that carries a status string.
 * Commands bind by vtable slot, so member order matters, while notifications bind by DispId, so
 * the numbers matter and order does not. None of these types contains code, because the runtime
 * supplies every body.
 */
namespace Interop.ITSLinkClient
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    // The base of IITSLinkInterfaceVB4; none of its members is called, so none is declared. Its
    // id is this project's own, as nothing asks the link for it.
    [CompilerGenerated, ComImport, Guid("16DAC99D-C5DF-4AAA-B2D6-DA813ACE7105"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IITSLinkInterfaceVB3
    {
    }

    /// <summary>
    /// TypeIdentifier with ComImport makes this an embedded type that is matched to other copies by
    /// its Guid, so the Guid must stay as it is. COM interop does not lay base members into a
    /// derived interface's vtable, so Init takes the first slot after QueryInterface, AddRef and
    /// Release, and each later member takes the next slot. Inserting, removing or reordering a
    /// member shifts every following call onto a different native method.
    /// </summary>
    [CompilerGenerated, ComImport, Guid("58C65004-953E-463C-8580-5F8225C6B42C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeIdentifier]
    public interface IITSLinkInterfaceVB4 : IITSLinkInterfaceVB3
    {
        /// <summary>
        /// InternalCall with the Runtime code type means no managed body exists and the runtime
        /// marshals the call to the COM object. Without PreserveSig, a failing HRESULT surfaces as
        /// an exception rather than a return value, and Host crosses as a BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Init([MarshalAs(UnmanagedType.BStr), In] string Host, [In] int Port);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StartSimulation();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StopSimulation();
        /// <summary>
        /// The default of 0 is compiled into each caller, so Freeze() passes Delay 0, and changing
        /// it here only affects callers compiled afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Freeze([In] int Delay = 0);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SaveSnapshot([MarshalAs(UnmanagedType.BStr), In] string ID);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SaveSnapshotOnTheFly([MarshalAs(UnmanagedType.BStr), In] string ID);
        /// <summary>
        /// Full defaults to false, so SaveIC(id) sends false, and LoadIC below uses the same
        /// default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SaveIC([MarshalAs(UnmanagedType.BStr), In] string ID, [In] bool Full = false);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void SaveAbort();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LoadSnapshot([MarshalAs(UnmanagedType.BStr), In] string ID);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LoadIC([MarshalAs(UnmanagedType.BStr), In] string ID, [In] bool Full = false);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void LoadAbort();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Delete([MarshalAs(UnmanagedType.BStr), In] string ID);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearEvents();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearHistory();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StartSwitchCheck();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StopSwitchCheck();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AckAllAlarms();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AckLatchedHardwareStatus();
        /// <summary>
        /// C# cannot declare a DateTime constant, so the default for NewTime is carried as a tick
        /// count by DateTimeConstant together with Optional. A caller that omits every argument
        /// passes the DateTime of that tick count, speedFactor 1 and Replay false.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Resume2([In][DateTimeConstant(599264352000000000L), Optional] DateTime NewTime, [In] float speedFactor = 1f, [In] bool Replay = false);
        /// <summary>
        /// ExecutionTime has no default and must always be given, while speedFactor defaults to 1f
        /// as it does in Resume2.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void StepExecution([In] int ExecutionTime, [In] float speedFactor = 1f);
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearAlarmComments();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void ClearOperatorNotes();
    }

    /// <summary>
    /// The COM source calls each member through IDispatch::Invoke by DispId, so the DispIds must
    /// match what the source fires, and declaration order has no effect. Like the command
    /// interface, this one is embedded and matched by its Guid.
    /// </summary>
    [CompilerGenerated, ComImport, Guid("6DD9252F-AB29-4ED4-8825-69CD41EF1F7A"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeIdentifier]
    public interface _IITSLinkInterfaceVBEvents4
    {
        /// <summary>
        /// Every notification except SwitchCheckStatus carries a single int lError, the same shape
        /// as the SimulationCommandResult delegate in IxsaTro.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(1)]
        void StartSimulationCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(2)]
        void StopSimulationCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(3)]
        void FreezeCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(4)]
        void ResumeCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(5)]
        void SaveSnapshotResumeReady([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(6)]
        void SaveSnapshotCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(7)]
        void SaveICResumeReady([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(8)]
        void SaveICCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(9)]
        void SaveAbortCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(10)]
        void LoadSnapshotCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(11)]
        void LoadICCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(12)]
        void LoadAbortCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(13)]
        void DeleteCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(14)]
        void ClearEventsCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(15)]
        void ClearHistoryCompleted([In] int lError);
        /// <summary>
        /// The DispIds run without a gap from 1 to 0x19, and this one, 0x10, is 16.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x10)]
        void LinkFailure([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x11)]
        void SwitchCheckStarted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x12)]
        void SwitchCheckCompleted([In] int lError);
        /// <summary>
        /// This is the only notification that carries text instead of an error code, marshalled as
        /// a BSTR, matching the SimulationCommandString delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x13)]
        void SwitchCheckStatus([MarshalAs(UnmanagedType.BStr), In] string bstrStatus);
        /// <summary>
        /// 20 is written in decimal but equals 0x14, so the sequence stays unbroken between 0x13
        /// and 0x15.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(20)]
        void AckAllAlarmsCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x15)]
        void AckLatchedHardwareStatusCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x16)]
        void StepExecutionStarted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x17)]
        void StepExecutionCompleted([In] int lError);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x18)]
        void ClearAlarmCommentsCompleted([In] int lError);
        /// <summary>
        /// 0x19 (25) is the highest DispId declared, and a member given an id already used here
        /// would collide with the existing one.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x19)]
        void ClearOperatorNotesCompleted([In] int lError);
    }
}
