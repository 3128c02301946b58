/*
 * Each worker runs one view operation, Reset(null) or CalcHedgeQty, on its own thread, once per
 * Resume. The pause event is an auto-reset event created signalled, so Start triggers one
 * immediate run, and each later Resume releases one more run. Several Resume calls made before the
 * thread waits again collapse into a single run. Stop signals shutdown and then wakes the thread,
 * which makes one final call before the loop sees the shutdown flag, and Join blocks until that
 * call returns.
 */
#nullable disable
using System.Threading;

using PositionTracker;

namespace PositionTracker.Views
{
   public class Reset_Worker
   {
      PositionTrackerView View;
      Thread _thread;
      ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
      AutoResetEvent _pauseEvent = new AutoResetEvent(true);

      public Reset_Worker(PositionTrackerView View)
      {
         this.View = View;
      }

      public void Job()
      {
         do
         {
            _pauseEvent.WaitOne(Timeout.Infinite);

            // Runs on the worker thread, not on the thread that called Resume.
            View.Reset(null);
         } while (!_shutdownEvent.WaitOne(0));
      }
      public void Start()
      {
         _thread = new Thread(new ThreadStart(Job));
         _thread.Start();
      }
      public void Resume()
      {
         _pauseEvent.Set();
      }
      /// <summary>
      /// Start must have been called first, since Join is called on _thread.
      /// </summary>
      public void Stop()
      {
         // signal the shutdown event
         _shutdownEvent.Set();

         // make sure to resume any paused threads
         _pauseEvent.Set();

         // wait for the thread to stop
         _thread.Join();
      }
   }

   public class Worker_CalcHedgeQty
   {
      PositionTrackerView View;

      private Thread _thread;
      ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
      AutoResetEvent _pauseEvent = new AutoResetEvent(true);

      public Worker_CalcHedgeQty(PositionTrackerView View)
      {
         this.View = View;
      }

      public void Job()
      {
         do
         {
            _pauseEvent.WaitOne(Timeout.Infinite);

            View.CalcHedgeQty();
         } while (!_shutdownEvent.WaitOne(0));
      }
      public void Start()
      {
         _thread = new Thread(new ThreadStart(Job));
         _thread.Start();
      }
      public void Resume()
      {
         _pauseEvent.Set();
      }
      public void Stop()
      {
         // signal the shutdown event
         _shutdownEvent.Set();

         // make sure to resume any paused threads
         _pauseEvent.Set();

         // wait for the thread to stop
         _thread.Join();
      }
   }
}
