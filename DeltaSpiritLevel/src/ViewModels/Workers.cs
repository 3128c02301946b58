/*
 * Runs one view model method on its own thread each time it is woken. Start creates the thread,
 * and Resume signals an auto-reset event. The loop runs Work once per signal, then sleeps the
 * subclass's pause (100 or 500 ms) before checking for shutdown. Stop signals shutdown, wakes the
 * loop and waits for the thread to end.
 */
using System;
using System.Threading;

namespace DeltaSpiritLevel.ViewModels
{
    /// <summary>
    /// A thread that runs one of the view model's queued jobs each time it is woken (Start, then Resume after each
    /// Enqueue), as TQuoteOrderBox's Worker_* threads do; the job itself drains the view model's queue.
    /// </summary>
    internal abstract class Worker
    {
        private Thread _thread;
        protected readonly DeltaSpiritLevelViewModel _viewModel;
        private readonly int _pause;

        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so the first Work runs right after Start without a Resume. Being
        /// auto-reset, several Resume calls made while Work runs collapse into one more run.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        protected Worker(DeltaSpiritLevelViewModel vm, int pause)
        {
            _viewModel = vm;
            _pause = pause;
        }

        protected abstract void Work();

        public void Job()
        {
            do // until Stop
            {
                _pauseEvent.WaitOne(Timeout.Infinite); // waits for Resume
                Work();
                // The pause caps the rate: a 500 ms worker runs Work at most about twice a second,
                // however often Resume is called.
                Thread.Sleep(_pause);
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
            // Shutdown is set before the loop is woken, so the loop runs Work once more, then sees
            // the flag and exits. Start must have run first, since _thread is set only there, and
            // Join blocks the caller until that last Work and pause finish.
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }

    internal class Worker_ChangeShowStrike : Worker
    {
        public Worker_ChangeShowStrike(DeltaSpiritLevelViewModel vm) : base(vm, 100) { }
        protected override void Work() => _viewModel.ChangeShowStrike();
    }

    internal class Worker_CalcPositionQty : Worker
    {
        public Worker_CalcPositionQty(DeltaSpiritLevelViewModel vm) : base(vm, 500) { }
        protected override void Work() => _viewModel.CalcPositionQty();
    }

    internal class Worker_CalcPL : Worker
    {
        public Worker_CalcPL(DeltaSpiritLevelViewModel vm) : base(vm, 500) { }
        protected override void Work() => _viewModel.CalcPL();
    }

    internal class Worker_CalcPositionGreeks : Worker
    {
        public Worker_CalcPositionGreeks(DeltaSpiritLevelViewModel vm) : base(vm, 500) { }
        protected override void Work() => _viewModel.CalcPositionGreeks();
    }

    internal class Worker_CalcOrderGreeks : Worker
    {
        public Worker_CalcOrderGreeks(DeltaSpiritLevelViewModel vm) : base(vm, 500) { }
        protected override void Work() => _viewModel.CalcOrderGreeks();
    }

    internal class Worker_SetHedgeSide : Worker
    {
        public Worker_SetHedgeSide(DeltaSpiritLevelViewModel vm) : base(vm, 500) { }
        protected override void Work() => _viewModel.SetHedgeSide();
    }

    internal class Worker_CalcExpectDelta : Worker
    {
        public Worker_CalcExpectDelta(DeltaSpiritLevelViewModel vm) : base(vm, 500) { }
        protected override void Work() => _viewModel.CalcExpectDelta();
    }

    /// <summary>Moves the delta dial through the angles the ExpectDelta setter queued.</summary>
    internal class Worker_ChangeAngle : Worker
    {
        public Worker_ChangeAngle(DeltaSpiritLevelViewModel vm) : base(vm, 100) { }
        protected override void Work() => _viewModel.DequeueAngleQueue();
    }
}
