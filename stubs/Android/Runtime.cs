// Stand-in for Mono.Android's Android.Runtime, Android.OS and Android.Util namespaces, not the real thing.
// Handler/Looper run work on the "UI thread": through the SynchronizationContext that DeviceHost captured,
// or, when there is none, after the host operation in progress (or at once when none is in progress).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Android.App;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public class Handler : Java.Lang.Object
    {
        readonly object gate = new object();
        readonly List<CancellationTokenSource> pending = new List<CancellationTokenSource>();

        public Handler() { }

        public bool Post(Action action)
        {
            DeviceHost.RunOnUiThread(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            var cts = new CancellationTokenSource();
            lock (gate) pending.Add(cts);
            Task.Delay(TimeSpan.FromMilliseconds(Math.Max(0, delayMillis)), cts.Token).ContinueWith(t =>
            {
                lock (gate) pending.Remove(cts);
                if (!t.IsCanceled) DeviceHost.RunOnUiThread(action);
            }, TaskScheduler.Default);
            return true;
        }

        /// <summary>Cancels the delayed work not yet run (the token argument is ignored, as null is what the app passes).</summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token)
        {
            lock (gate)
            {
                foreach (var cts in pending) cts.Cancel();
                pending.Clear();
            }
        }
    }

    /// <summary>Key/value store passed between activities and fragments.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other.Values) Values[kv.Key] = kv.Value; }

        public bool ContainsKey(string key) => key != null && Values.ContainsKey(key);
        public void Remove(string key) { if (key != null) Values.Remove(key); }

        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutLong(string key, long value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public void PutDouble(string key, double value) => Values[key] = value;
        public void PutBundle(string key, Bundle value) => Values[key] = value;
        public void PutIntArray(string key, int[] value) => Values[key] = value;
        public void PutStringArray(string key, string[] value) => Values[key] = value;

        public string GetString(string key) => Get(key) is object o ? o as string ?? Convert.ToString(o, CultureInfo.InvariantCulture) : null;
        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key) is object o && IsNumber(o) ? Convert.ToInt32(o) : defaultValue;
        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Get(key) is bool b ? b : defaultValue;
        public double GetDouble(string key) => GetDouble(key, 0);
        public double GetDouble(string key, double defaultValue) => Get(key) is object o && IsNumber(o) ? Convert.ToDouble(o) : defaultValue;
        public Bundle GetBundle(string key) => Get(key) as Bundle;
        public int[] GetIntArray(string key) => Get(key) as int[];
        public string[] GetStringArray(string key) => Get(key) as string[];

        /// <summary>The raw value stored under the key (null when absent).</summary>
        public object Get(string key) => key != null && Values.TryGetValue(key, out var v) ? v : null;

        static bool IsNumber(object o) => o is int || o is long || o is double || o is float || o is short || o is byte;
    }
}

namespace Android.Util
{
    /// <summary>The attributes of a view element in a layout file.</summary>
    public interface IAttributeSet
    {
        /// <summary>The value of the attribute with this local name (any namespace), or null.</summary>
        string GetAttributeValue(string namespaceUri, string name);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int HeightPixels { get; set; } = 1920;
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
    }
}
