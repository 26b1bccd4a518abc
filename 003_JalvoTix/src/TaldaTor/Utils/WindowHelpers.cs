/*
 * Extension that makes Revit's main window the owner of a WPF window, so the window stays in front
 * of Revit and minimizes with it.
 */
using Autodesk.Revit.UI;
using System.Windows;
using System.Windows.Interop;


namespace TaldaTor.Utils
{
    internal static class WindowHelpers
    {
        public static void SetRevitAsOwner(this Window window, UIApplication application)
        {
            var interopHelper = new WindowInteropHelper(window);
            var ptrHandle = new JtWindowHandle(Autodesk.Windows.ComponentManager.ApplicationWindow);
            interopHelper.Owner = ptrHandle.Handle;
        }
    }
}
