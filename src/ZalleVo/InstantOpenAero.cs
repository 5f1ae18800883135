using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ZalleVo;

/// <summary>
/// Turns off the desktop window manager's open and close animation of a window, so that it
/// appears and hides at once.
/// </summary>
public static class InstantOpenAero
{
    const int TransitionsForceDisabled = 3;

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr window, int attribute, ref int value, int size);

    public static void Suppress(Window window)
    {
        var disabled = 1;
        DwmSetWindowAttribute(new WindowInteropHelper(window).Handle, TransitionsForceDisabled, ref disabled, sizeof(int));
    }
}
