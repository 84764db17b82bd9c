// Stand-in for ArcGIS Runtime's Esri.ArcGISRuntime namespace (licensing and the loadable pattern), not the real thing.
// SetLicense only records the string it is given: no licence key is made, checked or needed here.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime
{
    public static class ArcGISRuntimeEnvironment
    {
        /// <summary>The licence string the app passed to SetLicense (null when it has not).</summary>
        public static string LicenseKey { get; private set; }

        public static void SetLicense(string licenseKey) => LicenseKey = licenseKey;
    }

    public enum LoadStatus { Loaded = 0, Loading = 1, FailedToLoad = 2, NotLoaded = 3 }

    public sealed class LoadStatusEventArgs : EventArgs
    {
        internal LoadStatusEventArgs(LoadStatus status) { Status = status; }
        public LoadStatus Status { get; }
    }

    public interface ILoadable
    {
        LoadStatus LoadStatus { get; }
        Exception LoadError { get; }
        event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        Task LoadAsync();
        Task RetryLoadAsync();
        void CancelLoad();
    }

    /// <summary>The load state machine each loadable object uses: one load at a time, a failed load is kept until a retry.</summary>
    internal sealed class Loader
    {
        readonly object gate = new object();
        readonly object owner;
        readonly Func<CancellationToken, Task> work;
        CancellationTokenSource cancel;
        Task current;

        public Loader(object owner, Func<CancellationToken, Task> work) { this.owner = owner; this.work = work; }

        public LoadStatus Status { get; private set; } = LoadStatus.NotLoaded;
        public Exception Error { get; private set; }
        public event EventHandler<LoadStatusEventArgs> Changed;

        public Task LoadAsync()
        {
            TaskCompletionSource<bool> done;
            CancellationToken token;
            lock (gate)
            {
                if (current != null) return current;
                done = new TaskCompletionSource<bool>();
                current = done.Task;
                cancel = new CancellationTokenSource();
                token = cancel.Token;
                Status = LoadStatus.Loading;
                Error = null;
            }
            _ = Run(done, token);
            return done.Task;
        }

        public Task RetryLoadAsync()
        {
            lock (gate) { if (Status == LoadStatus.FailedToLoad) current = null; }
            return LoadAsync();
        }

        public void Cancel()
        {
            lock (gate) { if (Status == LoadStatus.Loading) cancel?.Cancel(); }
        }

        async Task Run(TaskCompletionSource<bool> done, CancellationToken token)
        {
            try
            {
                Raise(LoadStatus.Loading);
                token.ThrowIfCancellationRequested();
                await work(token);
                token.ThrowIfCancellationRequested();
            }
            catch (Exception e)
            {
                Error = e is OperationCanceledException ? new OperationCanceledException("The load was cancelled.") : e;
                Status = LoadStatus.FailedToLoad;
                try { Raise(Status); } finally { done.TrySetException(Error); }
                return;
            }
            Status = LoadStatus.Loaded;
            try { Raise(Status); } finally { done.TrySetResult(true); }
        }

        void Raise(LoadStatus status) => Changed?.Invoke(owner, new LoadStatusEventArgs(status));
    }
}
