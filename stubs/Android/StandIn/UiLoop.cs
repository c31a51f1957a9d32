// The phone stand-in's UI thread: one queue of work, run on the thread that pumps it, with its own
// SynchronizationContext so that `await` in the app comes back to it, as on Android's main looper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace StandIn
{
    internal sealed class UiLoop : SynchronizationContext
    {
        private readonly object gate = new object();
        private readonly List<(long due, long seq, Action action)> queue = new List<(long, long, Action)>();
        private long seq;
        private int operations;
        private int requestsInFlight;
        private long lastPost;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        internal readonly List<Exception> Crashes = new List<Exception>();
        internal Thread Thread;

        internal UiLoop()
        {
            HttpWatch.Start(this);
        }

        internal long Now => clock.ElapsedMilliseconds;

        internal void Enqueue(Action action, long delayMs = 0)
        {
            lock (gate)
            {
                queue.Add((Now + Math.Max(0, delayMs), seq++, action));
                lastPost = Now;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// The base SynchronizationContext.Post hands the callback to the thread pool; this one
        /// queues it for the thread running Pump, so it runs only while Pump runs.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        /// <summary>
        /// The base Send runs the callback at once on the calling thread; here a call from another
        /// thread queues it and blocks until the pumping thread has run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Enqueue(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>
        /// The base CreateCopy returns a new context; this returns the same loop, so every copy
        /// shares its queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// These do nothing in the base class; here the count keeps Pump from calling the loop idle
        /// while an async void method runs.
        /// </summary>
        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            lock (gate)
            {
                lastPost = Now;
                Monitor.PulseAll(gate);
            }
        }

        internal void RequestStarted() => Interlocked.Increment(ref requestsInFlight);

        internal void RequestStopped()
        {
            Interlocked.Decrement(ref requestsInFlight);
            lock (gate)
            {
                lastPost = Now;
                Monitor.PulseAll(gate);
            }
        }

        private bool TryTakeDue(out Action action)
        {
            lock (gate)
            {
                int best = -1;
                for (int i = 0; i < queue.Count; i++)
                    if (queue[i].due <= Now && (best < 0 || queue[i].due < queue[best].due || (queue[i].due == queue[best].due && queue[i].seq < queue[best].seq)))
                        best = i;
                if (best < 0)
                {
                    action = null;
                    return false;
                }
                action = queue[best].action;
                queue.RemoveAt(best);
                return true;
            }
        }

        /// <summary>Runs queued work on this thread until stop() holds or the loop is idle: nothing
        /// queued, no async void handler running, no web request out, nothing posted for quietMs.</summary>
        internal bool Pump(Func<bool> stop, int quietMs, int timeoutMs)
        {
            var previous = Current;
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            long start = Now;
            try
            {
                while (true)
                {
                    while (TryTakeDue(out var action))
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            Crashes.Add(e);
                            Phone.Current?.Write("FATAL EXCEPTION: " + e.GetType().Name + ": " + e.Message);
                        }
                        if (stop != null && stop())
                            return true;
                    }
                    if (stop != null && stop())
                        return true;
                    lock (gate)
                    {
                        bool idle = queue.Count == 0 && Volatile.Read(ref operations) <= 0 && Volatile.Read(ref requestsInFlight) <= 0;
                        if (stop == null && idle && Now - lastPost >= quietMs)
                            return true;
                        if (Now - start > timeoutMs)
                            return false;
                        Monitor.Wait(gate, 10);
                    }
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    /// <summary>Counts the app's web requests in flight (HttpClient's diagnostic events), so that
    /// the loop is not idle while a response is on its way.</summary>
    internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static UiLoop loop;
        private static bool started;

        internal static void Start(UiLoop newLoop)
        {
            loop = newLoop;
            if (started)
                return;
            started = true;
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, a, b) => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start")
                loop?.RequestStarted();
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop")
                loop?.RequestStopped();
        }

        public void OnCompleted() { }

        public void OnError(Exception error) { }
    }
}
