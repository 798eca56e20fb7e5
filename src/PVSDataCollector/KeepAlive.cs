using System;
using System.Threading;

namespace PVSDataCollector
{
    /// <summary>
    /// While started, pings the server through the channel's KeepAlive at a fixed interval so the
    /// server keeps the session. The timer runs on the thread pool, so it never keeps the process
    /// alive.
    /// </summary>
    class KeepAlive
    {
        private const int KEEP_ALIVE_INTERVAL = 60000;  // in milliseconds

        private Channel channel_ = null;
        private Timer timer_ = null;

        public KeepAlive(Channel channel)
        {
            channel_ = channel;
        }

        public void start()
        {
            stop();
            timer_ = new Timer(ping, null, KEEP_ALIVE_INTERVAL, KEEP_ALIVE_INTERVAL);
        }

        public void stop()
        {
            if (timer_ != null)
            {
                timer_.Dispose();
                timer_ = null;
            }
        }

        private void ping(object state)
        {
            channel_.KeepAlive(0);
        }
    }
}
