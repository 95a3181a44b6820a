/*
 * Declares callback delegates shaped like the link's notifications, taking an int error code or a
 * status string, plus a dispatch event interface.
 */
using System;
using System.Runtime.InteropServices;
namespace IxsaTro
{
    public delegate void SimulationCommandResult(int lError);
    public delegate void SimulationCommandString(string bstrStatus);
    [ComVisible(true), Guid(ABBLinkObject.EventsId), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IABBLinkObjectEvents
    {

        [DispId(1)]
        void StatusPropertyChanging(string NewValue, ref bool Cancel);


    }
}
