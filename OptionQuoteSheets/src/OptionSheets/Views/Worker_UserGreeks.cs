/*
 * Repeats MainControl.CalcUserGreeks on a separate thread with a one-second pause between calls,
 * until Stop. The pause event starts set and resets after each wait, so after the first call each
 * further call waits for Resume. Stop sets shutdown and pause together, letting a waiting loop
 * make a final call, then waits in Join.
 */
using System.Linq;
using System.Threading;

namespace OptionSheets.Views
{
    class Worker_UserGreeks
    {
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        private MainControl mainControl;
        public Worker_UserGreeks(MainControl _mainControl)
        {
            mainControl = _mainControl;
        }

        public void Job()
        {
            do
            {
                // Wait for singal to start
                this._pauseEvent.WaitOne(Timeout.Infinite);

                // do your work here
                mainControl.CalcUserGreeks();

                Thread.Sleep(1000); // Sleep 1 second
            } while (!this._shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            // Stop must follow Start, since it joins the thread created here.
            this._thread = new Thread(Job);
            this._thread.Start();
        }


        public void Resume()
        {
            this._pauseEvent.Set();
        }


        public void Stop()
        {
            this._shutdownEvent.Set();
            this._pauseEvent.Set();
            this._thread.Join();
        }
    }
}
