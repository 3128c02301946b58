/*
 * Runs MainControl.SetATM on its own thread about every three seconds until Stop. The auto-reset
 * pause event starts signalled, so the first pass runs at once, and each later pass needs Resume
 * or Stop to set it again. Stop sets shutdown, then sets pause to wake a waiting loop, and Join
 * blocks until the last SetATM call and sleep finish.
 */
using System.Linq;
using System.Threading;

namespace OptionSheets.Views
{
    class Worker_ATM
    {
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        private MainControl mainControl;
        public Worker_ATM(MainControl _mainControl)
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
                mainControl.SetATM();

                Thread.Sleep(3000); // Sleep 3 seconds
            } while (!this._shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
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
            // Stop joins the thread created in Start, so it must follow Start.
            this._thread.Join();
        }
    }
}
