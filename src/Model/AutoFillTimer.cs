/*
 * Wraps a System.Threading.Timer that a leg starts and stops for auto-fill. IsRunning only reports
 * whether a timer object exists, and Stop followed by Start creates a fresh timer and captures the
 * current context again.
 */
using System;
using System.Threading;

namespace ETFArbitragingWindow.Model
{
    /// <summary>
    /// 自动撤补的计时器：每秒执行一次 tick；启动时若有同步上下文（界面线程），tick 回到该线程执行
    /// </summary>
    internal class AutoFillTimer : IDisposable
    {
        private readonly Action _tick;
        private Timer _timer;
        private SynchronizationContext _context;

        public AutoFillTimer(Action tick)
        {
            _tick = tick;
        }

        public bool IsRunning
        {
            get { return _timer != null; }
        }

        public void Start()
        {
            if (_timer != null)
                return;
            _context = SynchronizationContext.Current;
            // First tick comes after 1000 ms, then one every 1000 ms; a second Start while running
            // returns early and keeps the context captured first.
            _timer = new Timer(OnTimer, null, 1000, 1000);
        }

        public void Stop()
        {
            var timer = _timer;
            // The field is cleared before Dispose so that a tick already posted sees the stop and
            // skips the callback.
            _timer = null;
            if (timer != null)
                timer.Dispose();
        }

        private void OnTimer(object state)
        {
            if (_context != null)
                _context.Post(x => Tick(), null);
            else
                Tick();
        }

        private void Tick()
        {
            // 停止后已排队的 tick 不再执行；lock 防止无上下文时两次 tick 重叠
            lock (_tick)
            {
                if (_timer != null)
                    _tick();
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
