using System;
using System.Threading;

namespace PositionTracker
{
	public class Worker
	{
		private Thread _thread;

		private Action _action;

		private ManualResetEvent _shutdownEvent = new ManualResetEvent(initialState: false);

		private AutoResetEvent _pauseEvent = new AutoResetEvent(initialState: true);

		public void Job()
		{
			do
			{
				// The event auto-resets on wake, so each pass after the first needs its own Resume
				// call.
				_pauseEvent.WaitOne(-1);
				if (_shutdownEvent.WaitOne(0))
				{
					break;
				}
				_action();
				// Passes are at least 800 ms apart.
				Thread.Sleep(800);
			}
			while (!_shutdownEvent.WaitOne(0));
		}

		public void Start(Action action)
		{
			_action = action;
			_thread = new Thread(Job);
			_thread.Start();
		}

		public void Resume()
		{
			_pauseEvent.Set();
		}

		public void Stop()
		{
			_shutdownEvent.Set();
			// Wakes a thread blocked on the pause event. The thread ends after the pass it is running,
			// without being waited for: a pass may be waiting on the UI thread that calls Stop.
			_pauseEvent.Set();
		}
	}
}
