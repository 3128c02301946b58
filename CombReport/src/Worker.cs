/*
 * Runs an action repeatedly on a dedicated thread. Each pass waits on an auto-reset pause event,
 * which starts signaled, so the action runs once and then once more for each Resume.
 */
using System.Threading;

public class Worker
{
    private System.Threading.ManualResetEvent _shutdownEvent =
            new System.Threading.ManualResetEvent(false);
    private System.Threading.AutoResetEvent _pauseEvent =
            new System.Threading.AutoResetEvent(true);
    bool _bGroup = false;
    private Thread _thread;
    private System.Action _action;
    
    public Worker(System.Action action)
    {
        _action = action;
    }

    public void Job()
    {
        do
        {
            // The auto-reset event clears itself on release, so repeated Resume calls before a
            // pass collapse into one pass.
            _pauseEvent.WaitOne(-1);
            _action.Invoke();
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
    /// Requires Start to have run first. Releasing the pause lets the action run once more, and
    /// then the loop sees the shutdown signal and exits.
    /// </summary>
    public void Stop()
    {
        // Signal thread to shut down.
        _shutdownEvent.Set();
        // Ensure thread is not paused, and will see the shutdown signal.
        _pauseEvent.Set();
        _thread.Join();
    }
}
