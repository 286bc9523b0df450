/*
 * Extension methods that read and write a window's native placement as a string, through its Win32
 * handle; an unavailable placement reads as empty.
 */
using OOSoftware.Shared.Lib.UI.Support;

using System.Windows;
using System.Windows.Interop;


namespace QUALERIO;

public static class MainWindowEx
{
    public static void SetPlacement(this Window window, string placementList, bool minimizeWindow)
    {
        WindowPlacement.SetPlacementList(new WindowInteropHelper(window).Handle, placementList, minimizeWindow);
    }

    public static string GetPlacement(this Window window)
        => WindowPlacement.GetPlacementList(new WindowInteropHelper(window).Handle) ?? string.Empty;
}
