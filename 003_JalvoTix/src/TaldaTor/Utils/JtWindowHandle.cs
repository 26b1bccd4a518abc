/*
 * Wraps a raw native window handle in an IWin32Window so it can be passed as one.
 */
using System;
using System.Windows.Interop;

namespace TaldaTor.Utils
{
    public class JtWindowHandle : IWin32Window
    {
        public IntPtr Handle { get; }

        public JtWindowHandle(IntPtr handle)
        {
            Handle = handle;
        }
    }
}
