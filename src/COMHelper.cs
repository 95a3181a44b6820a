/*
 * RegAsm registers a class as an in-process server; these hooks turn that entry into a local
 * server entry for this executable and take it away again.
 */
using System;
using Microsoft.Win32;

namespace IS.Helper {

    public static class COMHelper {

        /// <summary>
        /// Under HKCR\CLSID\{guid}, replaces InprocServer32 with LocalServer32 = the full path of
        /// the type's assembly.
        /// </summary>
        public static void RegasmRegisterLocalServer(Type t) {
            string keyCLSID = @"CLSID\" + t.GUID.ToString("B");
            Registry.ClassesRoot.DeleteSubKeyTree(keyCLSID + @"\InprocServer32", false);
            using (RegistryKey keyLocalServer = Registry.ClassesRoot.CreateSubKey(keyCLSID + @"\LocalServer32")) {
                keyLocalServer.SetValue("", t.Assembly.Location);
            }
        }

        /// <summary>
        /// Removes LocalServer32; throws when it is not there.
        /// </summary>
        public static void RegasmUnregisterLocalServer(Type t) {
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + t.GUID.ToString("B") + @"\LocalServer32");
        }
    }
}
