// Stand-in for Revit's AdWindows.dll: the host's main window handle. The stand-in host has no window.
using System;

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static IntPtr ApplicationWindow => IntPtr.Zero;
    }
}
