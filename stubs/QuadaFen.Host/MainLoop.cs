// Part of the host that stands in for the phone: the app's one main (UI) thread. On Android this is
// the activity's looper; here a dispatcher loop on a thread of its own, with a single-threaded
// SynchronizationContext, to which Device.BeginInvokeOnMainThread, Device.StartTimer and the
// continuations of the app's awaits post.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace QuadaFen.Host
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<Action> posts = new Queue<Action>();
        readonly List<(long Due, long Seq, Action Run)> timers = new List<(long, long, Action)>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        long timerSeq;
        long lastPostRunMs;
        bool running;
        bool stopped;

        /// <summary>What an action that ran on the loop threw; the loop goes on.</summary>
        public event Action<Exception> Faulted;

        public MainLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public long NowMs => clock.ElapsedMilliseconds;

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsMainThread)
                d(state);
            else
                Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action)
        {
            lock (gate)
            {
                posts.Enqueue(action);
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs action once after delay (on the loop).</summary>
        public void After(TimeSpan delay, Action action)
        {
            lock (gate)
            {
                timers.Add((NowMs + (long)Math.Max(0, delay.TotalMilliseconds), ++timerSeq, action));
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs func on the loop and waits for its result (from another thread).</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            if (stopped)
                throw new InvalidOperationException("the app has closed");
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                while (!done.Wait(100))
                    if (stopped && !thread.IsAlive)
                        throw new InvalidOperationException("the app has closed");
            }
            if (error != null)
                throw new AggregateException(error);
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>
        /// True while the loop has nothing to do: no post waiting or running, and none run for the
        /// last quietMs milliseconds. Timers count only through what they post.
        /// </summary>
        public bool IsQuiet(long quietMs)
        {
            lock (gate)
                return posts.Count == 0 && !running && NowMs - lastPostRunMs >= quietMs;
        }

        public void Stop()
        {
            lock (gate)
            {
                stopped = true;
                Monitor.PulseAll(gate);
            }
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                Action next = null;
                bool isPost = false;
                lock (gate)
                {
                    while (next == null)
                    {
                        if (stopped)
                            return;
                        if (posts.Count > 0)
                        {
                            next = posts.Dequeue();
                            isPost = true;
                            break;
                        }
                        int first = -1;
                        for (int i = 0; i < timers.Count; i++)
                            if (first < 0 || timers[i].Due < timers[first].Due || (timers[i].Due == timers[first].Due && timers[i].Seq < timers[first].Seq))
                                first = i;
                        if (first >= 0 && timers[first].Due <= NowMs)
                        {
                            next = timers[first].Run;
                            timers.RemoveAt(first);
                            break;
                        }
                        var wait = first >= 0 ? (int)(timers[first].Due - NowMs) : Timeout.Infinite;
                        Monitor.Wait(gate, wait);
                    }
                    running = isPost;
                }
                try
                {
                    next();
                }
                catch (Exception e)
                {
                    Faulted?.Invoke(e);
                }
                finally
                {
                    lock (gate)
                    {
                        if (isPost)
                            lastPostRunMs = NowMs;
                        running = false;
                    }
                }
            }
        }
    }
}
