using System;
using System.Diagnostics;
using System.IO;

namespace SelsaRio.Message
{
    /// <summary>
    /// Starts the Windows tools and helper programs the panels hand work to.
    /// </summary>
    static class MsgSender
    {
        /// <summary>
        /// DisplaySwitch.exe arguments, indexed by EnumDisplayViewOption.
        /// </summary>
        private static readonly string[] displaySwitchArgs = { "/internal", "/clone", "/extend", "/external" };

        /// <summary>
        /// Type 1 is display projection: option 0 to 3 selects internal, clone, extend or external.
        /// </summary>
        public static void SendToolMsg(int type, int option)
        {
            switch (type)
            {
                case 1:
                    Process.Start("DisplaySwitch.exe", displaySwitchArgs[option]);
                    break;
            }
        }

        /// <summary>
        /// Starts winDetector.exe from the program's folder unless it is already running.
        /// </summary>
        public static void LaunchWinDetector()
        {
            if (Process.GetProcessesByName("winDetector").Length > 0)
            {
                return;
            }
            Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "winDetector.exe"))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
        }
    }
}
