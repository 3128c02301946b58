using System;
using System.Threading;

namespace WidgetsContainer.Views
{
    /// <summary>What LoadLayout opens: a saved page or a workspace layout.</summary>
    public enum LoadLayoutType
    {
        Layout,
        Page
    }

    /// <summary>What the layout dialog (LayoutSettingWindow) is opened for: 1 save and 2 load a workspace, 3 load and 4 save a page.</summary>
    public static class LayoutSettingMode
    {
        public const int Page = 4;
    }

    /// <summary>Hands on the profile data a worker has packed (a JSON object or array).</summary>
    public delegate void EventPackageHandler(object package);

    /// <summary>
    /// The background worker that opens queued flash order boxes one by one: Start runs the job on its
    /// thread, Resume runs it again for boxes queued after the last run.
    /// </summary>
    public class Worker_OpenFlashOrderBox
    {
        private readonly Action job;
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        private Thread thread;

        public Worker_OpenFlashOrderBox(Action job)
        {
            this.job = job;
        }

        public void Start()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "OpenFlashOrderBox" };
            thread.Start();
            signal.Set();
        }

        public void Resume()
        {
            signal.Set();
        }

        private void Run()
        {
            while (true)
            {
                signal.WaitOne();
                job();
            }
        }
    }
}
