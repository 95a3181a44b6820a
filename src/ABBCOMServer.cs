/*
 * Runs the out-of-process COM server. Run registers the ABBLinkObject class factory, pumps Windows
 * messages on the calling thread until WM_QUIT arrives, then revokes the registration. Objects
 * call Lock when built and Unlock when finalized, and when the count returns to zero, Unlock posts
 * WM_QUIT to the recorded main thread. A timer forces a garbage collection every 5 seconds, giving
 * finalizers of objects that clients have dropped a chance to run.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using IS.Helper;

namespace IxsaTro {

    sealed class ABBCOMServer {

        readonly object syncRoot = new object();

        static ABBCOMServer _instance = new ABBCOMServer();

        private ABBCOMServer() {
            this._bRunning = false;
            this._nMainThreadID = 0;
            this._nLockCnt = 0;
            this._gcTimer = null;
        }

        public static ABBCOMServer Instance {
            get {
                return _instance;
            }
        }

        static void GarbageCollect(object stateInfo) {
            System.GC.Collect();
        }

        void PreMessageLoop() {
            Guid clsid = new Guid(ABBLinkObject.ClassId);
            // The class is registered suspended and then resumed, so clients can only reach it
            // once registration succeeded; a failed resume revokes the registration before
            // throwing.
            int nRetVal = COMNative.CoRegisterClassObject(ref clsid, new ABBLinkObjectClassFactory(), CLSCTX.LOCAL_SERVER, REGCLS.MULTIPLEUSE | REGCLS.SUSPENDED, out this._cookieABBLinkObject);
            if (nRetVal != COMNative.S_OK)
                throw new System.ApplicationException("CoRegisterClassObject failed w/err 0x" + nRetVal.ToString("X"));

            nRetVal = COMNative.CoResumeClassObjects();
            if (nRetVal != COMNative.S_OK) {
                if (this._cookieABBLinkObject != 0)
                    COMNative.CoRevokeClassObject(this._cookieABBLinkObject);
                throw new System.ApplicationException("CoResumeClassObjects failed w/err 0x" + nRetVal.ToString("X"));
            }

            this._nMainThreadID = NativeMethod.GetCurrentThreadId();
            this._nLockCnt = 0;
            // The first collection runs 5000 ms after start, then every 5000 ms.
            this._gcTimer = new Timer(new TimerCallback(GarbageCollect), null, 5000, 5000);
        }

        void RunMessageLoop() {
            MSG msg = default(MSG);
            // GetMessage returns false on WM_QUIT, which ends the loop and leads to
            // PostMessageLoop.
            while (NativeMethod.GetMessage(ref msg, System.IntPtr.Zero, 0, 0)) {
                NativeMethod.TranslateMessage(ref msg);
                NativeMethod.DispatchMessage(ref msg);
            }
        }

        void PostMessageLoop() {
            if (this._cookieABBLinkObject != 0)
                COMNative.CoRevokeClassObject(this._cookieABBLinkObject);
            if (_gcTimer != null)
                this._gcTimer.Dispose();
            Thread.Sleep(1000);
        }

        /// <summary>
        /// A second call while the server is running returns at once, and PostMessageLoop runs even
        /// if the loop throws.
        /// </summary>
        public void Run() {
            lock (this.syncRoot) {
                if (this._bRunning)
                    return;
                this._bRunning = true;
            }

            try {
                this.PreMessageLoop();
                try {
                    this.RunMessageLoop();
                }
                finally {
                    this.PostMessageLoop();
                }
            }
            finally {
                this._bRunning = false;
            }
        }

        public int Lock() {
            return Interlocked.Increment(ref this._nLockCnt);
        }

        /// <summary>
        /// For example, two objects created give a count of 2; the first finalizer leaves 1, and
        /// the second reaches 0 and posts WM_QUIT.
        /// </summary>
        public int Unlock() {
            int nLockCnt = Interlocked.Decrement(ref this._nLockCnt);
            if (nLockCnt == 0) {
                NativeMethod.PostThreadMessage(this._nMainThreadID, NativeMethod.WM_QUIT, System.UIntPtr.Zero, System.IntPtr.Zero);
            }
            return nLockCnt;
        }

        public int GetLockCount() {
            return this._nLockCnt;
        }

        bool _bRunning;
        uint _nMainThreadID;
        int _nLockCnt;
        Timer _gcTimer;
        uint _cookieABBLinkObject;

    }

}
