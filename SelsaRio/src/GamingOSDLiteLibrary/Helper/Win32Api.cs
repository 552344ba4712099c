using System.Diagnostics;
using System.Runtime.InteropServices;

namespace GamingOSDLiteLibrary.Helper
{
    public static class Win32Api
    {
        /// <summary>
        /// The numbers are the ones the panels pass: 0 closes the magnifier.
        /// </summary>
        public enum MagnifierMode
        {
            Close = 0,
            ZoomIn = 1,
            ZoomOut = 2
        }

        private const byte VK_ESCAPE = 0x1B;
        private const byte VK_LWIN = 0x5B;
        private const byte VK_OEM_PLUS = 0xBB;
        private const byte VK_OEM_MINUS = 0xBD;
        private const uint KEYEVENTF_KEYUP = 0x0002;

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, System.UIntPtr dwExtraInfo);

        /// <summary>
        /// Opens the Settings display page on Windows 10 and later, the control panel's display
        /// page before that.
        /// </summary>
        public static void ShowWindowsDisplayPanel()
        {
            if (OSVersionHelper.IsWindows10OrGreater)
            {
                Process.Start("ms-settings:display");
            }
            else
            {
                Process.Start("control.exe", "desk.cpl");
            }
        }

        /// <summary>
        /// Sends the magnifier's own shortcuts: Win+Plus starts it or zooms in, Win+Minus zooms
        /// out and Win+Esc closes it.
        /// </summary>
        public static void OpenMagnifier(MagnifierMode mode)
        {
            byte key;
            switch (mode)
            {
                case MagnifierMode.ZoomIn: key = VK_OEM_PLUS; break;
                case MagnifierMode.ZoomOut: key = VK_OEM_MINUS; break;
                default: key = VK_ESCAPE; break;
            }
            keybd_event(VK_LWIN, 0, 0, System.UIntPtr.Zero);
            keybd_event(key, 0, 0, System.UIntPtr.Zero);
            keybd_event(key, 0, KEYEVENTF_KEYUP, System.UIntPtr.Zero);
            keybd_event(VK_LWIN, 0, KEYEVENTF_KEYUP, System.UIntPtr.Zero);
        }
    }
}
