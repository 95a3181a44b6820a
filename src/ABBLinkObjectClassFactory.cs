/*
 * The class factory the server registers for ABBLinkObject. Each CreateInstance builds a new
 * object and returns its IABBLinkObject pointer, and it refuses aggregation or any other interface
 * id by throwing the matching HRESULT.
 */
using System;
using System.Runtime.InteropServices;

namespace IxsaTro {
    internal class ABBLinkObjectClassFactory : IClassFactory {
        #region IClassFactory Members

        public int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject) {
            ppvObject = IntPtr.Zero;

            if (pUnkOuter != IntPtr.Zero)
                Marshal.ThrowExceptionForHR(COMNative.CLASS_E_NOAGGREGATION);

            // Create the instance of the .NET object
            if (riid == new Guid(ABBLinkObject.InterfaceId) || riid == new Guid(COMNative.IID_IDispatch) || riid == new Guid(COMNative.IID_IUnknown)) {
                ppvObject = Marshal.GetComInterfaceForObject(new ABBLinkObject(), typeof(IABBLinkObject));
            }
            else
                Marshal.ThrowExceptionForHR(COMNative.E_NOINTERFACE);

            return COMNative.S_OK;
        }

        /// <summary>
        /// Returns S_OK without changing the server's lock count.
        /// </summary>
        public int LockServer(bool fLock) {
            return COMNative.S_OK;
        }
        #endregion
    }

}
