/*
 * Win32 user32 imports that read and write a window's attribute values, such as its style, by
 * index.
 */
using System;
using System.Runtime.InteropServices;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
