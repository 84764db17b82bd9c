// Stand-in for ZXing.Net.Mobile (namespaces ZXing and ZXing.Mobile), not the real thing. There is no camera:
// a scan finishes with the code the device supplies.
//
// DEVICE API (static, in ZXing.Mobile.MobileBarcodeScanner):
//   MobileBarcodeScanner.Supply(code)    the device's `scan CODE`: finishes the scan in progress with the code,
//                                        or, when none is in progress, keeps the code for the next Scan()
//   MobileBarcodeScanner.CancelScan()    the device's back key on the scanner: the scan in progress returns null
//   MobileBarcodeScanner.IsScanning      whether a scan is waiting for a code (the scanner screen is open)
//   MobileBarcodeScanner.TopText/BottomText of the scanner in progress: MobileBarcodeScanner.Active
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZXing
{
    /// <summary>A decoded barcode.</summary>
    public sealed class Result
    {
        public Result(string text) { Text = text; }
        public string Text { get; }
        public override string ToString() => Text;
    }
}

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
    }

    public class MobileBarcodeScanner
    {
        static readonly object gate = new object();
        static readonly Queue<string> supplied = new Queue<string>();
        static TaskCompletionSource<Result> waiting;

        public static void Initialize(Android.App.Application application) { }

        public bool UseCustomOverlay { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }

        /// <summary>Returns the next code the device supplies (null when the device cancels the scan).</summary>
        public Task<Result> Scan(MobileBarcodeScanningOptions options)
        {
            TaskCompletionSource<Result> replaced, w;
            lock (gate)
            {
                if (supplied.Count > 0) return Task.FromResult(new Result(supplied.Dequeue()));
                replaced = waiting;
                waiting = w = new TaskCompletionSource<Result>();
                Active = this;
            }
            replaced?.TrySetResult(null); // a new scan ends one still waiting, as a cancel
            return w.Task;
        }

        // ---- device API ----

        public static bool IsScanning { get { lock (gate) return waiting != null; } }
        public static MobileBarcodeScanner Active { get; private set; }

        public static void Supply(string code)
        {
            TaskCompletionSource<Result> w;
            lock (gate)
            {
                w = waiting; waiting = null; Active = null;
                if (w == null) { supplied.Enqueue(code); return; }
            }
            w.TrySetResult(new Result(code));
        }

        public static void CancelScan()
        {
            TaskCompletionSource<Result> w;
            lock (gate) { w = waiting; waiting = null; Active = null; }
            w?.TrySetResult(null);
        }
    }
}
