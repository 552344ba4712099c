using System.Runtime.InteropServices;

namespace GamingOSDLiteLibrary.Helper
{
    /// <summary>
    /// Reads the real Windows version. Environment.OSVersion reports 6.2 to a program whose
    /// manifest does not declare Windows 10, so the version comes from RtlGetVersion instead.
    /// </summary>
    public static class OSVersionHelper
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFO
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFO versionInfo);

        public static bool IsWindows10OrGreater
        {
            get
            {
                var info = new OSVERSIONINFO();
                info.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
                return RtlGetVersion(ref info) == 0 && info.dwMajorVersion >= 10;
            }
        }
    }
}
