/*
 * Runs a derived class's ThreadLoop on one named background thread. Start ignores repeated calls
 * while the thread is alive. Stop signals the loop through ThreadStopping and then waits a bounded
 * time for it to end.
 */
using Serilog;

namespace Seltevik.Core
{
    // a named worker thread: the derived class does its work in ThreadLoop and ends it when ThreadStopping is called
    public abstract class ThreadBase
    {
        protected ILogger logger;
        private Thread _thread;

        public string Name { get; }

        public bool IsRunning => _thread != null && _thread.IsAlive;

        protected ThreadBase(string name)
        {
            Name = name;
            logger = Log.ForContext<ThreadBase>();
        }

        public void Start(object param = null)
        {
            if (IsRunning) return;
            // A background thread does not keep the process alive once the foreground threads have
            // ended.
            _thread = new Thread(ThreadLoop) { Name = Name, IsBackground = true };
            _thread.Start(param);
        }

        public void Stop(int timeout = 5000)
        {
            if (_thread == null) return;
            ThreadStopping();
            if (!_thread.Join(timeout))
                logger.Warning("Thread {0} did not stop within {1} ms", Name, timeout);
            // The reference is dropped even when the join timed out, so IsRunning reports false
            // from then on.
            _thread = null;
        }

        protected abstract void ThreadLoop(object param);

        protected virtual void ThreadStopping()
        {
        }
    }
}
