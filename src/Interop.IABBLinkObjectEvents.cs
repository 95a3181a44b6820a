using System;
using System.Runtime.InteropServices;
namespace IxsaTro
{
    public delegate void SimulationCommandResult(int lError);
    public delegate void SimulationCommandString(string bstrStatus);
    [ComVisible(true), Guid("D9D09F0F-D0AC-46BA-A43C-D7ACAA7870F8"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IABBLinkObjectEvents
    {

        [DispId(1)]
        void StatusPropertyChanging(string NewValue, ref bool Cancel);


    }
}
