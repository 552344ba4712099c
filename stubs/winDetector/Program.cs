// Stand-in for the real winDetector.exe, which is not to be had. It serves the pipe "winDetector"
// that SelsaRio's app-link switch listens to: once a client connects, it writes one UTF-8 line per
// foreground change, the full path of the program whose window is now in front, and exits when
// its client goes.
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace winDetector
{
    class Program
    {
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool QueryFullProcessImageName(IntPtr hProcess, uint flags, StringBuilder exeName, ref uint size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        static void Main()
        {
            using (NamedPipeServerStream pipe = new NamedPipeServerStream("winDetector", PipeDirection.Out))
            {
                pipe.WaitForConnection();
                StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                string lastPath = null;
                try
                {
                    while (true)
                    {
                        string path = GetForegroundProcessPath();
                        if (path != null && path != lastPath)
                        {
                            writer.WriteLine(path);
                            lastPath = path;
                        }
                        Thread.Sleep(500);
                    }
                }
                catch (IOException)
                {
                    // The client has gone.
                }
            }
        }

        /// <summary>
        /// QueryFullProcessImageName also reads 64-bit processes from a 32-bit one, which the
        /// process's main module cannot. Returns null when there is no foreground window or the
        /// process cannot be opened.
        /// </summary>
        private static string GetForegroundProcessPath()
        {
            IntPtr hWnd = GetForegroundWindow();
            if (hWnd == IntPtr.Zero)
                return null;
            uint processId;
            GetWindowThreadProcessId(hWnd, out processId);
            IntPtr hProcess = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (hProcess == IntPtr.Zero)
                return null;
            try
            {
                StringBuilder name = new StringBuilder(1024);
                uint size = (uint)name.Capacity;
                return QueryFullProcessImageName(hProcess, 0, name, ref size) ? name.ToString() : null;
            }
            finally
            {
                CloseHandle(hProcess);
            }
        }
    }
}
