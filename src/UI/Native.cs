/*
 * Sets dark title-bar chrome, rounded corners and a chosen border color on a WPF window's native
 * handle through dwmapi, one DwmSetWindowAttribute call per attribute, with every exception
 * swallowed.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ZALRATEC.Next.UI;

internal static class Native
{
    private const int DwmwaUseImmersiveDarkMode = 20;
    private const int DwmwaWindowCornerPreference = 33;
    private const int DwmwaBorderColor = 34;
    private const int DwmwcpRound = 2;

    [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
    private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

    // Applique chrome sombre + coins arrondis + bordure ambrée à une fenêtre WPF.
    public static void StyleWindow(Window window, Color border)
    {
        try
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            // The handle stays zero until the window's native source exists, so a call made before
            // that point does nothing.
            if (hwnd == IntPtr.Zero) return;
            int dark = 1;
            DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkMode, ref dark, sizeof(int));
            int round = DwmwcpRound;
            DwmSetWindowAttribute(hwnd, DwmwaWindowCornerPreference, ref round, sizeof(int));
            // Packs the color as a Win32 COLORREF, 0x00BBGGRR: R=0xFF, G=0x6A, B=0x2B gives
            // 0x002B6AFF, and alpha is dropped.
            int colorRef = border.R | (border.G << 8) | (border.B << 16);
            DwmSetWindowAttribute(hwnd, DwmwaBorderColor, ref colorRef, sizeof(int));
        }
        catch { /* best-effort */ }
    }
}
