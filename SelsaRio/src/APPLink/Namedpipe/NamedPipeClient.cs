using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace SelsaRio.APPLink.Namedpipe
{
    /// <summary>
    /// Reads the foreground program paths winDetector.exe writes to its pipe, one UTF-8 line each.
    /// </summary>
    class NamedPipeClient
    {
        private const string PipeName = "winDetector";

        /// <summary>
        /// Raised on the reading thread; the sender is the received line.
        /// </summary>
        public event EventHandler OnReceiveMessage;
        public event EventHandler OnDisconnect;

        private volatile bool isClosed;

        public void Start()
        {
            isClosed = false;
            new Thread(Run) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops raising events; the reading thread ends at its next line or when the server goes.
        /// </summary>
        public void Close()
        {
            isClosed = true;
        }

        private void Run()
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.In))
            {
                // Start runs before winDetector.exe is launched, so keep trying until the server is there.
                while (!isClosed)
                {
                    try
                    {
                        pipe.Connect(1000);
                        break;
                    }
                    catch (TimeoutException)
                    {
                    }
                }
                if (isClosed)
                    return;

                using (StreamReader reader = new StreamReader(pipe, Encoding.UTF8))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null && !isClosed)
                    {
                        if (OnReceiveMessage != null)
                            OnReceiveMessage(line, EventArgs.Empty);
                    }
                }
            }
            if (!isClosed && OnDisconnect != null)
                OnDisconnect(this, EventArgs.Empty);
        }
    }
}
