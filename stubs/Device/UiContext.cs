// Stand-in for the phone's UI thread: one thread runs posted work in order, and the device waits
// until the posted work and the async-void handlers (OperationStarted/OperationCompleted) are done.
using System;
using System.Collections.Concurrent;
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
