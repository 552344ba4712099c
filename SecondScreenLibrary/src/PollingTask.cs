using System.Threading;

namespace SecondScreenLibrary
{
    /// <summary>
    /// Raises OnHandleTask once every period on a background thread until Close is called.
    /// </summary>
    public class PollingTask
    {
        public delegate void dlg_HandleTask();
        public event dlg_HandleTask OnHandleTask;

        private readonly int periodMs;
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);

        public PollingTask(int periodMs)
        {
            this.periodMs = periodMs;
        }

        public void Start()
        {
            stopEvent.Reset();
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Stops the loop without waiting for it: a running handler may be waiting on the UI
        /// thread that calls Close.
        /// </summary>
        public void Close()
        {
            stopEvent.Set();
        }

        private void Run()
        {
            // The first call comes one period after Start.
            while (!stopEvent.WaitOne(periodMs))
            {
                OnHandleTask?.Invoke();
            }
        }
    }
}
