/*
 * Stand-in for RegAsm, the .NET assembly registration tool: regasm [/u] ASSEMBLY. To register, for
 * each class with a [ComRegisterFunction] method it writes HKCR\CLSID\{guid} (the class's full
 * name) with InprocServer32 = mscoree.dll, then calls that method with the class's type. With /u
 * it calls the [ComUnregisterFunction] method, then deletes HKCR\CLSID\{guid}.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace RegAsm {

    static class RegAsm {

        static int Main(string[] args) {
            bool unregister = args.Length == 2 && args[0] == "/u";
            if (args.Length != (unregister ? 2 : 1)) {
                Console.WriteLine("usage: regasm [/u] ASSEMBLY");
                return 1;
            }
            try {
                foreach (Type type in Assembly.LoadFrom(args.Last()).GetTypes()) {
                    Type hook = unregister ? typeof(ComUnregisterFunctionAttribute) : typeof(ComRegisterFunctionAttribute);
                    MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).FirstOrDefault(m => m.IsDefined(hook, false));
                    if (method == null)
                        continue;
                    string keyCLSID = @"CLSID\" + type.GUID.ToString("B");
                    if (unregister) {
                        method.Invoke(null, new object[] { type });
                        Registry.ClassesRoot.DeleteSubKeyTree(keyCLSID);
                        Console.WriteLine($"Unregistered {type.FullName} {keyCLSID}");
                    }
                    else {
                        Registry.ClassesRoot.CreateSubKey(keyCLSID).SetValue("", type.FullName);
                        Registry.ClassesRoot.CreateSubKey(keyCLSID + @"\InprocServer32").SetValue("", "mscoree.dll");
                        method.Invoke(null, new object[] { type });
                        Console.WriteLine($"Registered {type.FullName} {keyCLSID}");
                    }
                }
                return 0;
            }
            catch (Exception e) {
                Console.WriteLine("RegAsm failed: " + (e is TargetInvocationException ? e.InnerException.Message : e.Message));
                return 1;
            }
        }
    }
}
