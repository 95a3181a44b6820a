// What the tests share: a short-lived thread to use objects on, and COM activation through the
// ole32 stand-in. The server's state is static, so no two tests run at once.
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxsaTro.Tests {

    static class Client {
        public const string ClassId = "0EAA4B2D-07C6-4E73-ABFD-59E8EC4AAFD6";
        public const string IID_IUnknown = "00000000-0000-0000-C000-000000000046";
        public const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        [DllImport("ole32.dll")]
        public static extern int CoCreateInstance(ref Guid rclsid, IntPtr pUnkOuter, uint dwClsContext, ref Guid riid, out IntPtr ppv);

        public static int Create(string iid, IntPtr outer, out IntPtr ppv) {
            Guid clsid = new Guid(ClassId);
            Guid riid = new Guid(iid);
            return CoCreateInstance(ref clsid, outer, 4 /* CLSCTX_LOCAL_SERVER */, ref riid, out ppv);
        }

        /// <summary>
        /// Runs body on a thread that ends with it, so Mono's conservative stack scan keeps
        /// nothing that body dropped alive; its exceptions are thrown again here.
        /// </summary>
        public static void OnThread(Action body) {
            ExceptionDispatchInfo failure = null;
            Thread thread = new Thread(() => {
                try {
                    body();
                }
                catch (Exception e) {
                    failure = ExceptionDispatchInfo.Capture(e);
                }
            });
            thread.Start();
            thread.Join();
            failure?.Throw();
        }

        /// <summary>
        /// Starts Program.Main on its own thread, as COM starts the local server, once every
        /// object dropped before has been finalized, and waits until its class is registered (asked
        /// for an interface it refuses, so that no object is made).
        /// </summary>
        public static Thread StartServer() {
            ITSLink.ITSLinkInterface.Register();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Thread server = new Thread(() => Program.Main(new string[0]));
            server.Start();
            IntPtr none;
            for (int tries = 0; tries < 50 && Create(Guid.NewGuid().ToString(), IntPtr.Zero, out none) == REGDB_E_CLASSNOTREG; tries++)
                Thread.Sleep(100);
            return server;
        }
    }
}
