/*
 * Both calls hand an argument string to Run, which starts shutdown.exe hidden and disposes the
 * Process at once, so neither waits for the tool or learns whether it succeeded.
 */
using System.Diagnostics;

namespace GamingOSDLiteLibrary.PowerMode
{
    /// <summary>
    /// Schedules and cancels a shutdown through shutdown.exe.
    /// </summary>
    public static class PowerManager
    {
        /// <summary>
        /// The count goes into the command line unchecked: 60 gives "/s /t 60".
        /// </summary>
        public static void Shutdown(int seconds)
        {
            Run("/s /t " + seconds);
        }

        public static void CancelShutdown()
        {
            Run("/a");
        }

        private static void Run(string arguments)
        {
            var info = new ProcessStartInfo("shutdown.exe", arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            using (Process.Start(info))
            {
            }
        }
    }
}
