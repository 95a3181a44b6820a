using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace IxsaTro.Tests {

    public class ServerTests {
        const int E_NOINTERFACE = unchecked((int)0x80004002);
        const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);

        [Fact]
        public void MainServesTheClassUntilItsLastObjectIsFinalized() {
            Thread server = Client.StartServer();
            Client.OnThread(() => {
                IntPtr unknown;
                Assert.Equal(0, Client.Create(Client.IID_IUnknown, IntPtr.Zero, out unknown));
                ((IABBLinkObject)Marshal.GetObjectForIUnknown(unknown)).StatusProperty = "used";
                Marshal.Release(unknown);
            });
            Thread second = new Thread(() => Program.Main(new string[0]));
            second.Start();
            Assert.True(second.Join(2000), "a second Run returns at once");
            Assert.True(server.Join(20000), "Run ends once the object is finalized");
            IntPtr none;
            Assert.Equal(Client.REGDB_E_CLASSNOTREG, Client.Create(Client.IID_IUnknown, IntPtr.Zero, out none));
        }

        [Fact]
        public void ClassFactoryGivesTheObjectForIUnknownAndIABBLinkObjectAndRefusesAggregationAndOtherInterfaces() {
            Thread server = Client.StartServer();
            Client.OnThread(() => {
                IntPtr unknown, typed, other;
                Assert.Equal(0, Client.Create(typeof(IABBLinkObject).GUID.ToString(), IntPtr.Zero, out typed));
                Marshal.Release(typed);
                Assert.Equal(0, Client.Create(Client.IID_IUnknown, IntPtr.Zero, out unknown));
                ((IABBLinkObject)Marshal.GetObjectForIUnknown(unknown)).Connect("simhost", 5000);
                Assert.Equal("simhost", ITSLink.ITSLinkInterface.Last.Host);
                Assert.Equal(CLASS_E_NOAGGREGATION, Client.Create(Client.IID_IUnknown, unknown, out other));
                Assert.Equal(E_NOINTERFACE, Client.Create(Guid.NewGuid().ToString(), IntPtr.Zero, out other));
                Marshal.Release(unknown);
            });
            Assert.True(server.Join(20000));
        }

        [Fact]
        public void RegisterMakesTheRegAsmEntryALocalServerAndUnregisterRemovesIt() {
            string keyCLSID = @"CLSID\{" + Client.ClassId + "}";
            Registry.ClassesRoot.CreateSubKey(keyCLSID + @"\InprocServer32").SetValue("", "mscoree.dll");
            try {
                ABBLinkObject.Register(typeof(ABBLinkObject));
                Assert.Null(Registry.ClassesRoot.OpenSubKey(keyCLSID + @"\InprocServer32"));
                Assert.Equal(typeof(ABBLinkObject).Assembly.Location, Registry.ClassesRoot.OpenSubKey(keyCLSID + @"\LocalServer32").GetValue(""));
                ABBLinkObject.Unregister(typeof(ABBLinkObject));
                Assert.Null(Registry.ClassesRoot.OpenSubKey(keyCLSID + @"\LocalServer32"));
                Assert.ThrowsAny<Exception>(() => ABBLinkObject.Unregister(typeof(ABBLinkObject)));
            }
            finally {
                Registry.ClassesRoot.DeleteSubKeyTree(keyCLSID, false);
            }
        }
    }
}
