using SecondScreenLibrary;
using System;
using System.Runtime.InteropServices;

namespace SelsaRio.ScenaMax
{
    /// <summary>
    /// user32 imports used by the gamma code: DisplayDevice and EnumDisplayDevices come from
    /// DisplayUtil, GetDC is added here.
    /// </summary>
    class User32APIs : DisplayUtil
    {
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr hWnd);
    }
}
