/*
 * Runs a callback repeatedly on its own thread at a fixed heartbeat until Stop is called. Each
 * pass hands Update the milliseconds since the previous pass started, then sleeps whatever remains
 * of the interval. Run does nothing while the loop is already running.
 */
using System;
using System.Threading;

namespace mmo
{
    public class Looper
    {
        private bool running = false;
        private int heartbeatInterval = 50;

        private Thread runThread;

        private DelegateIntParam Update;
        public void Run(int heartBeatInterval, DelegateIntParam update)
        {
            if (running) return;
            Update = update;
            heartbeatInterval = heartBeatInterval;
            running = true;
            runThread = new Thread(new ThreadStart(ThreadProc));
            runThread.Start();
            Console.WriteLine("Looper start run.");
        }

        private void ThreadProc()
        {
            long lastTick = DateTime.Now.Ticks;
            int delta;
            while (running)
            {
                // The first pass gets a delta near 0. Example: with an interval of 50 and an
                // Update taking 20 ms, the loop sleeps 30; an Update of 70 ms skips the sleep, and
                // the next delta is about 70.
                delta = (int)((DateTime.Now.Ticks - lastTick) / TimeSpan.TicksPerMillisecond);
                lastTick = DateTime.Now.Ticks;
                Update(delta);
                delta = (int)((DateTime.Now.Ticks - lastTick) / TimeSpan.TicksPerMillisecond);
                if (delta < heartbeatInterval)
                {
                    Thread.Sleep(heartbeatInterval - delta);
                }
            }
        }

        public void Stop()
        {
            // Join blocks until the current Update returns and the loop sees the flag.
            running = false;
            runThread.Join();
            Console.WriteLine("Looper stopped.");
        }
    }

}
