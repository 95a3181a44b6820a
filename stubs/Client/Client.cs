/*
 * Stand-in for a COM client, and for COM starting the local server for its first client. It
 * registers the link stand-in's class, starts IxsaTro's Program.Main on a background thread,
 * creates an ABBLinkObject through the ole32 stand-in's CoCreateInstance and runs its command
 * line as IABBLinkObject calls: each word that names a method (the property as get_StatusProperty
 * and set_StatusProperty) takes as many following words as the method has in-parameters. Then it
 * drops the object and waits, at most 30 s, for the server's entry point to return.
 *   client Connect localhost 5000 StartSimulation Freeze 0
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using IxsaTro;
using ITSLink;

namespace Client {

    static class Client {
        const string ABBLinkObjectClassId = "0EAA4B2D-07C6-4E73-ABFD-59E8EC4AAFD6";
        const string IID_IUnknown = "00000000-0000-0000-C000-000000000046";
        const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        [DllImport("ole32.dll")]
        static extern int CoCreateInstance(ref Guid rclsid, IntPtr pUnkOuter, uint dwClsContext, ref Guid riid, out IntPtr ppv);

        static int Main(string[] args) {
            var calls = new List<Tuple<MethodInfo, object[]>>();
            for (int i = 0; i < args.Length; ) {
                MethodInfo method = typeof(IABBLinkObject).GetMethod(args[i++]);
                if (method == null) {
                    Console.WriteLine("Unknown method: " + args[i - 1]);
                    return 1;
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                foreach (ParameterInfo parameter in parameters.Where(p => !p.IsOut)) {
                    if (i == args.Length) {
                        Console.WriteLine($"{method.Name}: {parameter.Name} is missing");
                        return 1;
                    }
                    try {
                        values[parameter.Position] = Convert.ChangeType(args[i++], parameter.ParameterType, CultureInfo.InvariantCulture);
                    }
                    catch (FormatException) {
                        Console.WriteLine($"{method.Name}: {parameter.Name} is not a {parameter.ParameterType.Name}: {args[i - 1]}");
                        return 1;
                    }
                }
                calls.Add(Tuple.Create(method, values));
            }

            ITSLinkInterface.Register();
            Thread server = new Thread(() => IxsaTro.Program.Main(new string[0])) { IsBackground = true };
            server.Start();
            int exitCode = 0;
            // A short-lived thread, so that no stale stack slot keeps the object alive once dropped.
            Thread client = new Thread(() => exitCode = Run(calls));
            client.Start();
            client.Join();
            if (!server.Join(30000)) {
                Console.WriteLine("The server is still running after 30 s");
                return 1;
            }
            Console.WriteLine("The server ended after its last object was released");
            return exitCode;
        }

        static int Run(List<Tuple<MethodInfo, object[]>> calls) {
            Guid clsid = new Guid(ABBLinkObjectClassId);
            Guid iid = new Guid(IID_IUnknown);
            IntPtr unknown = IntPtr.Zero;
            int hr = REGDB_E_CLASSNOTREG;
            // The server registers its class a moment after it starts.
            for (int tries = 0; hr == REGDB_E_CLASSNOTREG && tries < 50; tries++) {
                Thread.Sleep(100);
                hr = CoCreateInstance(ref clsid, IntPtr.Zero, 4 /* CLSCTX_LOCAL_SERVER */, ref iid, out unknown);
            }
            if (hr != 0) {
                Console.WriteLine($"CoCreateInstance failed: 0x{hr:X8}");
                return 1;
            }
            object linkObject = Marshal.GetObjectForIUnknown(unknown);
            foreach (var call in calls) {
                ParameterInfo[] parameters = call.Item1.GetParameters();
                object result = call.Item1.Invoke(linkObject, call.Item2);
                var inputs = parameters.Where(p => !p.IsOut).Select(p => Text(call.Item2[p.Position]));
                var outputs = parameters.Where(p => p.IsOut).Select(p => p.Name + "=" + Text(call.Item2[p.Position]));
                var results = call.Item1.ReturnType == typeof(void) ? outputs : new[] { Text(result) }.Concat(outputs);
                Console.WriteLine($"{call.Item1.Name}({string.Join(", ", inputs)}) -> {string.Join(", ", results)}");
            }
            Marshal.Release(unknown);
            return 0;
        }

        static string Text(object value) {
            return value is DateTime ? ((DateTime)value).ToString("s") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
