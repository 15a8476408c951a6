// Part of the plain stand-in of the Windows Phone platform: the UI dispatcher, a queue pumped on one thread.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public sealed class Dispatcher
    {
        // The phone has one UI thread; every element shares its dispatcher.
        internal static readonly Dispatcher UI = new Dispatcher();

        private readonly Queue<DispatcherOperation> queue = new Queue<DispatcherOperation>();
        private readonly List<DispatcherTimer> timers = new List<DispatcherTimer>();
        internal readonly Stopwatch Clock = Stopwatch.StartNew();

        private Dispatcher() { }

        public DispatcherOperation BeginInvoke(Action a) => BeginInvoke((Delegate)a);

        public DispatcherOperation BeginInvoke(Delegate d, params object[] args)
        {
            var op = new DispatcherOperation(d, args);
            lock (queue)
            {
                queue.Enqueue(op);
                Monitor.PulseAll(queue);
            }
            return op;
        }

        internal void AddTimer(DispatcherTimer t)
        {
            lock (queue)
            {
                if (!timers.Contains(t)) timers.Add(t);
                Monitor.PulseAll(queue);
            }
        }

        internal void RemoveTimer(DispatcherTimer t)
        {
            lock (queue) timers.Remove(t);
        }

        // Host hook: runs what is queued now and the timers that are due; returns how many queued items ran.
        internal int DoEvents()
        {
            int ran = 0;
            while (true)
            {
                DispatcherOperation op;
                lock (queue)
                {
                    if (queue.Count == 0) break;
                    op = queue.Dequeue();
                }
                Run(op.Invoke);
                ran++;
            }
            DispatcherTimer[] due;
            lock (queue) due = timers.FindAll(t => t.Due <= Clock.Elapsed).ToArray();
            foreach (var t in due)
            {
                t.Due = Clock.Elapsed + t.Interval;
                Run(t.RaiseTick);
            }
            return ran;
        }

        // Host hook: pumps until stop() answers true (checked between rounds).
        internal void Run(Func<bool> stop)
        {
            while (!stop())
                if (DoEvents() == 0) Wait(TimeSpan.FromMilliseconds(50));
        }

        // Host hook: pumps until nothing has been queued for the given quiet time (timers still tick), at most 20 times that long.
        internal void RunUntilIdle(TimeSpan quiet)
        {
            var last = Clock.Elapsed;
            var end = last + 20 * quiet;
            while (Clock.Elapsed - last < quiet && Clock.Elapsed < end)
            {
                if (DoEvents() > 0) last = Clock.Elapsed;
                else Wait(quiet - (Clock.Elapsed - last));
            }
        }

        private void Wait(TimeSpan max)
        {
            lock (queue)
            {
                if (queue.Count > 0) return;
                foreach (var t in timers)
                    if (t.Due - Clock.Elapsed < max) max = t.Due - Clock.Elapsed;
                if (max > TimeSpan.Zero) Monitor.Wait(queue, max);
            }
        }

        private static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                var ex = e is Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                // Where Application.Current is null or RaiseUnhandledException answers false, the
                // exception is only printed and pumping goes on; on the phone, an unhandled
                // exception closes the application.
                if (Application.Current == null || !Application.Current.RaiseUnhandledException(ex))
                    Console.Error.WriteLine("[Unhandled] " + ex);
            }
        }
    }

    public sealed class DispatcherOperation
    {
        private readonly Delegate method;
        private readonly object[] args;

        internal DispatcherOperation(Delegate method, object[] args)
        {
            this.method = method;
            this.args = args;
        }

        internal void Invoke()
        {
            if (method is Action a) a();
            else method.DynamicInvoke(args);
        }
    }

    public class DispatcherTimer
    {
        internal TimeSpan Due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = Dispatcher.UI.Clock.Elapsed + Interval;
            Dispatcher.UI.AddTimer(this);
        }

        public void Stop() => Dispatcher.UI.RemoveTimer(this);

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);
    }
}
