/*
 * The Windows API calls the server makes: thread and process ids, and the thread message queue
 * that ABBCOMServer pumps until WM_QUIT.
 */
using System;
using System.Runtime.InteropServices;

namespace IS.Helper {

    [StructLayout(LayoutKind.Sequential)]
    public struct MSG {
        public IntPtr hwnd;
        public uint message;
        public UIntPtr wParam;
        public IntPtr lParam;
        public uint time;
        public int ptX;
        public int ptY;
    }

    public static class NativeMethod {
        public const uint WM_QUIT = 0x0012;

        // "kernel32" rather than "kernel32.dll": Windows resolves both alike, while Mono maps only
        // the latter to itself.
        [DllImport("kernel32")]
        public static extern uint GetCurrentThreadId();

        [DllImport("kernel32")]
        public static extern uint GetCurrentProcessId();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetMessage(ref MSG lpMsg, IntPtr hWnd, uint wMsgFilterMin, uint wMsgFilterMax);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool TranslateMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        public static extern IntPtr DispatchMessage(ref MSG lpMsg);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostThreadMessage(uint idThread, uint Msg, UIntPtr wParam, IntPtr lParam);
    }
}
