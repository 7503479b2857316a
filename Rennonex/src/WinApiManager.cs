using System;
using System.Runtime.InteropServices;

namespace Rennonex
{
    public static class WinApiManager
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Field order and int sizes must match the Win32 RECT layout.
            /// </summary>
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct TOOLINFO
        {
            /// <summary>
            /// Callers set cbSize to Marshal.SizeOf of this struct before sending it. The tooltip
            /// control checks that size.
            /// </summary>
            public int cbSize;
            public int uFlags;
            public IntPtr hwnd;
            public IntPtr uId;
            public RECT rect;
            public IntPtr hinst;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszText;
            public IntPtr lParam;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref TOOLINFO lParam);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static int MakeLong(int low, int high)
        {
            // Low goes into bits 0 to 15 and high into bits 16 to 31. For example, MakeLong(5, 2)
            // gives 0x20005.
            return (high << 16) | (low & 0xFFFF);
        }
    }
}
