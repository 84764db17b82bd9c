// Stand-in for the phone's UI thread: one thread runs posted work in order, and the device waits
// until the posted work, the async-void handlers (OperationStarted/OperationCompleted) and the awaits
// begun on this thread (a task the app starts and does not await itself, as a map's load) are done.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Threading;

namespace WelveVo.Device
{
    public sealed class UiContext : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        int operations;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Current == this) d(state);
            else using (var done = new ManualResetEventSlim()) { Post(s => { try { d(s); } finally { done.Set(); } }, state); done.Wait(); }
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);
        public override void OperationCompleted() => Interlocked.Decrement(ref operations);
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Counts each await begun on this thread as an operation until its continuation runs; dispose to stop.</summary>
        public IDisposable TrackAwaits() => new Awaits(this);

        /// <summary>The runtime's task events: TaskWaitBegin when code awaits an unfinished task, TaskWaitEnd when its continuation runs.</summary>
        sealed class Awaits : EventListener
        {
            readonly UiContext ui;
            readonly Dictionary<int, int> pending = new Dictionary<int, int>(); // awaited task ID -> awaits begun on the UI thread

            public Awaits(UiContext ui) { this.ui = ui; }

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Threading.Tasks.TplEventSource") EnableEvents(source, EventLevel.Verbose, (EventKeywords)2); // Tasks
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                // ui is null while the base constructor turns the events on.
                if (ui == null || e.EventName != "TaskWaitBegin" && e.EventName != "TaskWaitEnd") return;
                var task = (int)e.Payload[2];
                // Behavior 2: an await (1 is a blocking wait).
                if (e.EventName == "TaskWaitBegin")
                {
                    if (Current != ui || Convert.ToInt32(e.Payload[3]) != 2) return;
                    lock (pending) pending[task] = pending.GetValueOrDefault(task) + 1;
                    ui.OperationStarted();
                }
                else
                {
                    lock (pending)
                    {
                        if (!pending.TryGetValue(task, out var n)) return;
                        if (n == 1) pending.Remove(task); else pending[task] = n - 1;
                    }
                    ui.OperationCompleted();
                }
            }
        }

        /// <summary>True while the app waits for the user (a dialog asks): a handler awaiting the answer is not work to wait for.</summary>
        public Func<bool> WaitsForUser { get; set; }

        /// <summary>Runs posted work on this thread until nothing is queued or running (or the timeout passes).</summary>
        public void RunUntilIdle(Action<Exception> onError, int quietMs = 150, int timeoutMs = 60000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < deadline)
            {
                var wait = Volatile.Read(ref operations) > 0 ? 1000 : quietMs;
                if (!queue.TryTake(out var work, wait))
                {
                    if (Volatile.Read(ref operations) <= 0 || WaitsForUser?.Invoke() == true) return;
                    continue;
                }
                try { work.Item1(work.Item2); }
                catch (Exception e) { onError(e); }
            }
        }
    }
}
