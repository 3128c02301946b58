/*
 * Runs a background loop that calls GetUpdatePositionQueue and then sleeps one second. The
 * auto-reset pause event starts signaled, so the first pass runs immediately and every later pass
 * blocks until Resume is called.
 */
using System.Linq;
using System.Threading;
using OptionChains.ViewModels;

class Worker_UpdatePosition
{
    Thread _thread;
    private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
    private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
    TQuoteViewModel tQuoteViewModel;

    public Worker_UpdatePosition(TQuoteViewModel _tQuoteViewModel)
    {
        tQuoteViewModel = _tQuoteViewModel;
    }

    public void Job()//啟動thread執行的副程式
    {
        do
        {
            _pauseEvent.WaitOne(Timeout.Infinite);  
            tQuoteViewModel.GetUpdatePositionQueue(null);
            Thread.Sleep(1000);
        }
        while (!_shutdownEvent.WaitOne(0));
    }
    public void Start()
    {
        _thread = new Thread(Job);
        _thread.Start();
    }
    public void Resume()
    {
        _pauseEvent.Set();
    }
    /// <summary>
    /// Requires a prior Start; it wakes a waiting loop, which makes one final call before exiting.
    /// </summary>
    public void Stop()
    {
        _shutdownEvent.Set();
        _pauseEvent.Set();
        _thread.Join();
    }
}
