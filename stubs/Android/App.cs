// Stand-in for Mono.Android's Android.App namespace, not the real thing.
//
// HOST API for the console device (all static, in Android.App.DeviceHost):
//   Application.RegisterResources(typeof(WelveVo.Droid.Resource), folder)   map ids, layouts, values
//   DeviceHost.UiContext = SynchronizationContext.Current                     (optional) the "UI thread"
//   DeviceHost.StartApplication(Type applicationType)                         creates the Application, OnCreate
//   DeviceHost.Start(Type activityType, Intent intent = null)                 starts an activity (full lifecycle)
//   DeviceHost.CurrentActivity / DeviceHost.Activities                        top activity / back stack
//   DeviceHost.Dialogs / DeviceHost.TopDialog                                 open dialogs (last = on top)
//   DeviceHost.DialogButtons(dialog) / DeviceHost.TapDialogButton(label)      labels of / tap a dialog button or item
//   DeviceHost.Toasts                                                         shown toasts
//   DeviceHost.Back()                                                         back key (dialog, then activity)
//   DeviceHost.OptionsMenu / DeviceHost.SelectOptionsItem(itemId)             the current activity's options menu
//   DeviceHost.Errors                                                         exceptions the app left unhandled
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SupportFragment = Android.Support.V4.App.Fragment;
using SupportFragmentManager = Android.Support.V4.App.FragmentManager;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public enum PopBackStackFlags { None = 0, Inclusive = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
        public string Name { get; set; }
        public string Theme { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application() { Current = this; }
        public Application(IntPtr javaReference, JniHandleOwnership transfer) { Current = this; }

        /// <summary>The running application object (null before one is made).</summary>
        public static Application Current { get; internal set; }
        public static Context Context => (Context)Current ?? DefaultContext.Instance;

        public virtual void OnCreate() { }

        /// <summary>Path of the app's AndroidManifest.xml (default: beside the binaries or in Properties/ there).</summary>
        public static string ManifestPath
        {
            get
            {
                if (manifestPath != null) return manifestPath;
                var a = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                var b = Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml");
                return File.Exists(a) ? a : b;
            }
            set { manifestPath = value; AppManifest.Reset(); }
        }
        static string manifestPath;


        /// <summary>Registers the app's generated Resource class and its Resources folder (null: "Resources" beside the binaries).</summary>
        public static void RegisterResources(Type resourceClass, string resourceFolder = null) => ResourceTable.Register(resourceClass, resourceFolder);

        sealed class DefaultContext : ContextWrapper { internal static readonly DefaultContext Instance = new DefaultContext(); }
    }

    /// <summary>Present because the app imports it statically.</summary>
    public class ActionBar : Java.Lang.Object { }

    public class Activity : ContextWrapper
    {
        internal SupportFragmentManager fragments;
        internal Activity resultTo;
        internal SupportFragment resultFragment;
        internal int requestCode = -1;
        internal Result resultCode = Result.Canceled;
        internal Intent resultData;
        internal int state; // 0 new, 1 created, 2 started, 3 resumed, -1 destroyed
        View contentView;
        Menu optionsMenu;

        public Activity() { }
        public Activity(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Intent Intent { get; set; }
        public Application Application => Application.Current;
        public override Context ApplicationContext => (Context)Application.Current ?? this;
        public Window Window { get; } = new Window();
        public bool IsFinishing { get; private set; }
        public virtual string Title { get; set; }
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

        /// <summary>The options menu built by OnCreateOptionsMenu/OnPrepareOptionsMenu (null before the activity resumes).</summary>
        public IMenu OptionsMenu => optionsMenu;

        // ---- lifecycle the app overrides ----
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnBackPressed()
        {
            if (fragments != null && fragments.BackStackEntryCount > 0) fragments.PopBackStack();
            else Finish();
        }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        // ---- calls the app makes ----
        public virtual void SetContentView(int layoutResID)
        {
            Window.DecorView.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.DecorView, true);
            contentView = Window.DecorView;
        }
        public virtual void SetContentView(View view)
        {
            Window.DecorView.RemoveAllViews();
            Window.DecorView.AddView(view);
            contentView = Window.DecorView;
        }
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public override void StartActivity(Intent intent) => DeviceHost.StartActivity(this, intent, -1, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => DeviceHost.StartActivity(this, intent, requestCode, null);
        public void SetResult([GeneratedEnum] Result resultCode) { this.resultCode = resultCode; resultData = null; }
        public void SetResult([GeneratedEnum] Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            DeviceHost.Finish(this);
        }
        public void FinishAffinity() => DeviceHost.FinishAffinity(this);
        public void RunOnUiThread(Action action) => DeviceHost.RunOnUiThread(action);
        /// <summary>
        /// Always returns true and changes nothing. On Android the feature takes effect, and asking
        /// for it after content was set throws.
        /// </summary>
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public virtual void InvalidateOptionsMenu() { if (state >= 3) BuildOptionsMenu(); }
        /// <summary>
        /// Every permission is reported as granted and no prompt is shown, unlike Android, which
        /// asks the user and can report Denied. The result still arrives later, posted after the
        /// current host work.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            DeviceHost.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));

        // ---- driven by DeviceHost ----
        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            state = 1;
            fragments?.DispatchState(SupportFragment.CREATED);
        }
        internal void PerformStart()
        {
            if (state >= 2) return;
            fragments?.DispatchState(SupportFragment.ACTIVITY_CREATED);
            OnStart();
            state = 2;
            fragments?.DispatchState(SupportFragment.STARTED);
        }
        internal void PerformRestart() { if (state == 1) OnRestart(); PerformStart(); }
        internal void PerformResume()
        {
            if (state >= 3) return;
            OnResume();
            state = 3;
            fragments?.DispatchState(SupportFragment.RESUMED);
            OnPostResume();
            BuildOptionsMenu();
        }
        internal void PerformPause()
        {
            if (state < 3) return;
            fragments?.DispatchState(SupportFragment.STARTED);
            OnPause();
            state = 2;
        }
        internal void PerformStop()
        {
            if (state < 2) return;
            fragments?.DispatchState(SupportFragment.ACTIVITY_CREATED);
            OnStop();
            state = 1;
        }
        internal void PerformDestroy()
        {
            if (state < 0) return;
            PerformPause();
            PerformStop();
            fragments?.DispatchState(SupportFragment.INITIALIZING);
            OnDestroy();
            state = -1;
        }
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        internal void BuildOptionsMenu()
        {
            var menu = new Menu(this);
            OnCreateOptionsMenu(menu);
            foreach (var f in MenuFragments()) f.OnCreateOptionsMenu(menu, MenuInflater);
            OnPrepareOptionsMenu(menu);
            foreach (var f in MenuFragments()) f.OnPrepareOptionsMenu(menu);
            optionsMenu = menu;
        }

        internal IEnumerable<SupportFragment> MenuFragments() =>
            fragments == null ? Enumerable.Empty<SupportFragment>() : fragments.AllActive().Where(f => f.HasOptionsMenu && !f.IsHidden && f.IsAdded);

        /// <summary>Selects an options menu item as the user would (activity first, then its fragments).</summary>
        public bool PerformOptionsItem(IMenuItem item)
        {
            if (item == null) return false;
            // An item with an action view shows that view in the bar: a tap lands on the view.
            if (item.ActionView != null && item.ActionView.PerformClick()) return true;
            if (item is MenuItem mi && mi.InvokeClick()) return true;
            if (OnOptionsItemSelected(item)) return true;
            foreach (var f in MenuFragments().ToList()) if (f.OnOptionsItemSelected(item)) return true;
            return false;
        }

    }

    /// <summary>The window of an activity or dialog: holds the view tree (DecorView).</summary>
    public class Window : Java.Lang.Object
    {
        internal Window() { DecorView = new FrameLayout(Application.Context); }
        public FrameLayout DecorView { get; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public WindowManagerFlags Flags { get; private set; }
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
        public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
        public void SetWindowAnimations(int resId) => Attributes.WindowAnimations = resId;
        public Android.Graphics.Drawables.Drawable BackgroundDrawable { get; private set; }
        public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable drawable) => BackgroundDrawable = drawable;
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        readonly List<IDialogInterfaceOnShowListener> showListeners = new List<IDialogInterfaceOnShowListener>();

        public Dialog(Context context) { Context = context; }
        /// <summary>
        /// The theme id is ignored here, while on Android it styles the dialog.
        /// </summary>
        public Dialog(Context context, int themeResId) { Context = context; }

        public Context Context { get; }
        public Window Window { get; } = new Window();
        public bool IsShowing { get; private set; }
        public bool Cancelable { get; private set; } = true;
        /// <summary>The title set on the dialog (shown by the device).</summary>
        public string Title { get; private set; }

        public event EventHandler ShowEvent;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        bool created;

        public virtual void SetContentView(int layoutResID)
        {
            Window.DecorView.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, Window.DecorView, true);
        }
        public virtual void SetContentView(View view)
        {
            Window.DecorView.RemoveAllViews();
            if (view != null) { (view.Parent as ViewGroup)?.RemoveView(view); Window.DecorView.AddView(view); }
        }
        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public virtual void SetTitle(string title) => Title = title;
        public virtual void SetTitle(int titleId) => Title = Context.GetString(titleId);
        public virtual void SetCancelable(bool flag) => Cancelable = flag;
        public bool RequestWindowFeature(int featureId) => true;
        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => showListeners.Add(listener);

        public virtual void Show()
        {
            if (!created) { created = true; OnCreate(null); }
            if (IsShowing) return;
            IsShowing = true;
            DeviceHost.AddDialog(this);
            foreach (var l in showListeners.ToList()) l.OnShow(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        public virtual void Hide() { IsShowing = false; DeviceHost.RemoveDialog(this); }
        public virtual void Dismiss()
        {
            if (!IsShowing && !DeviceHost.Dialogs.Contains(this)) return;
            IsShowing = false;
            DeviceHost.RemoveDialog(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
            OnDismissed();
        }
        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
        internal virtual void OnDismissed() { }
        /// <summary>The back key on this dialog.</summary>
        public virtual void OnBackPressed() { if (Cancelable) Cancel(); }
    }

    /// <summary>The shared work of Android.App.AlertDialog and Android.Support.V7.App.AlertDialog.</summary>
    public abstract class AlertDialogBase : Dialog
    {
        internal AlertDialogBase(Context context) : base(context) { }

        internal readonly Dictionary<int, (string Label, EventHandler<DialogClickEventArgs> Handler)> buttonSpecs = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();
        internal string[] items;
        internal EventHandler<DialogClickEventArgs> itemsHandler;
        internal IListAdapter adapter;

        /// <summary>The message set on the dialog.</summary>
        public string Message { get; internal set; }
        /// <summary>The list items (SetItems / SetAdapter), or null.</summary>
        public IReadOnlyList<string> Items => items ?? (adapter != null ? Enumerable.Range(0, adapter.Count).Select(i => adapter.GetItem(i)?.ToString()).ToArray() : null);
        public View View { get; internal set; }

        public void SetMessage(string message) => Message = message;
        public void SetView(View view) { View = view; SetContentView(view); }
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) { buttonSpecs[whichButton] = (text, handler); buttons.Remove(whichButton); }

        /// <summary>The button Positive (-1), Negative (-2) or Neutral (-3), or null.</summary>
        public Button GetButton(int whichButton)
        {
            if (!buttonSpecs.TryGetValue(whichButton, out var spec)) return null;
            if (!buttons.TryGetValue(whichButton, out var b))
            {
                b = new Button(Context) { Text = spec.Label, Id = whichButton };
                b.Click += (s, e) => { spec.Handler?.Invoke(this, new DialogClickEventArgs(whichButton)); Dismiss(); };
                buttons[whichButton] = b;
            }
            return b;
        }

        /// <summary>Taps list item N as the user would.</summary>
        public void TapItem(int which)
        {
            itemsHandler?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public override void Show()
        {
            base.Show();
            foreach (var k in buttonSpecs.Keys.ToList()) GetButton(k);
        }
    }

    public class AlertDialog : AlertDialogBase
    {
        protected AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            /// <summary>
            /// The theme id is dropped and the dialog is built as with the plain constructor, while
            /// on Android the theme styles the dialog.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
            public Builder SetTitle(string title) { d.SetTitle(title); return this; }
            public Builder SetTitle(int titleId) { d.SetTitle(titleId); return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetMessage(int messageId) { d.Message = d.Context.GetString(messageId); return this; }
            /// <summary>
            /// The icon is discarded and never shown, where Android shows it beside the title.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetIcon(Android.Graphics.Drawables.Drawable icon) => this;
            public Builder SetCancelable(bool cancelable) { d.SetCancelable(cancelable); return this; }
            public Builder SetView(View view) { d.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(-1, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(-2, text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { d.items = items; d.itemsHandler = handler; return this; }
            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { d.adapter = adapter; d.itemsHandler = handler; return this; }
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public ProgressDialog(Context context, int theme) : base(context) { }
        public bool Indeterminate { get; set; } = true;
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        public static ProgressDialog Show(Context context, string title, string message) => Show(context, title, message, true, false);
        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var d = new ProgressDialog(context) { Indeterminate = indeterminate };
            d.SetTitle(title); d.SetMessage(message); d.SetCancelable(cancelable);
            d.Show();
            return d;
        }
    }


    /// <summary>A date picker: its "date" field holds the date as yyyy-MM-dd (the device types another); OK reports it.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { Year = year; MonthOfYear = monthOfYear; DayOfMonth = dayOfMonth; }
            public int Year { get; }
            /// <summary>0-based, as on Android.</summary>
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }

        readonly EditText field;
        public event EventHandler<DateSetEventArgs> DateSet;

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            field = new EditText(context) { Id = ResourceTable.GetId("id", "date") };
            UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(field);
            if (callBack != null) DateSet += callBack;
            SetButton(-1, "OK", (s, e) =>
            {
                var d = DateTime.ParseExact(field.Text.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                DateSet?.Invoke(this, new DateSetEventArgs(d.Year, d.Month - 1, d.Day));
            });
            SetButton(-2, "Cancel", null);
        }

        public void UpdateDate(int year, int monthOfYear, int dayOfMonth) =>
            field.Text = new DateTime(year, monthOfYear + 1, dayOfMonth).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>A time picker: its "time" field holds the time as HH:mm (the device types another); OK reports it.</summary>
    public class TimePickerDialog : AlertDialog
    {
        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }

        readonly EditText field;
        public event EventHandler<TimeSetEventArgs> TimeSet;

        /// <summary>
        /// is24HourView is ignored: the field always holds a 24-hour HH:mm text. On Android, false
        /// gives a 12-hour picker with AM and PM.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            field = new EditText(context) { Id = ResourceTable.GetId("id", "time") };
            UpdateTime(hourOfDay, minute);
            SetView(field);
            if (callBack != null) TimeSet += callBack;
            SetButton(-1, "OK", (s, e) =>
            {
                var t = TimeSpan.ParseExact(field.Text.Trim(), @"h\:mm", System.Globalization.CultureInfo.InvariantCulture);
                TimeSet?.Invoke(this, new TimeSetEventArgs(t.Hours, t.Minutes));
            });
            SetButton(-2, "Cancel", null);
        }

        public void UpdateTime(int hourOfDay, int minute) => field.Text = $"{hourOfDay:00}:{minute:00}";
    }

    /// <summary>The stand-in's "system": activity stack, dialogs, toasts and the UI thread.</summary>
    public static class DeviceHost
    {
        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static bool busy;
        static readonly List<Activity> activities = new List<Activity>();
        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly List<string> toasts = new List<string>();

        /// <summary>The UI thread's context; when set, posted work and RunOnUiThread go through it.</summary>
        public static SynchronizationContext UiContext { get; set; }

        public static IReadOnlyList<Activity> Activities { get { lock (gate) return activities.ToList(); } }
        public static Activity CurrentActivity { get { lock (gate) return activities.LastOrDefault(); } }
        public static IReadOnlyList<Dialog> Dialogs { get { lock (gate) return dialogs.ToList(); } }
        public static Dialog TopDialog { get { lock (gate) return dialogs.LastOrDefault(); } }
        public static IReadOnlyList<string> Toasts { get { lock (gate) return toasts.ToList(); } }
        public static IMenu OptionsMenu => CurrentActivity?.OptionsMenu;
        public static List<Exception> Errors { get; } = new List<Exception>();
        /// <summary>Raised for each exception that the app left unhandled in work the host ran.</summary>
        public static event EventHandler<Exception> UnhandledError;

        /// <summary>Creates the app's Application object (by its type) and calls OnCreate.</summary>
        public static Application StartApplication(Type applicationType)
        {
            var app = (Application)Activator.CreateInstance(applicationType);
            Application.Current = app;
            Run(app.OnCreate);
            return app;
        }

        /// <summary>Starts an activity by type as the launcher would; returns it once it has resumed (or finished).</summary>
        public static Activity Start(Type activityType, Intent intent = null)
        {
            intent ??= new Intent();
            intent.Component = activityType;
            Activity started = null;
            Run(() => started = Launch(CurrentActivity, intent, -1, null));
            return started;
        }

        /// <summary>Runs work as a host operation: work it posts or starts runs after it.</summary>
        public static void Run(Action op)
        {
            lock (gate) { queue.Enqueue(op); if (busy) return; busy = true; }
            while (true)
            {
                Action next;
                lock (gate)
                {
                    if (queue.Count == 0) { busy = false; return; }
                    next = queue.Dequeue();
                }
                try { next(); }
                catch (Exception e) { Report(e); }
            }
        }

        internal static void Report(Exception e)
        {
            lock (gate) Errors.Add(e);
            UnhandledError?.Invoke(null, e);
        }

        /// <summary>Runs work on the UI thread: at once when already there (or there is no UI context).</summary>
        public static void RunOnUiThread(Action action)
        {
            var ctx = UiContext;
            if (ctx == null || SynchronizationContext.Current == ctx) action();
            else ctx.Post(_ => { try { action(); } catch (Exception e) { Report(e); } }, null);
        }

        /// <summary>Posts work to the UI thread: after the host operation in progress, or through the UI context.</summary>
        public static void Post(Action action)
        {
            var ctx = UiContext;
            if (ctx != null) { ctx.Post(_ => Run(action), null); return; }
            Run(action);
        }

        internal static void StartActivity(Activity from, Intent intent, int requestCode, SupportFragment fragment)
        {
            if (intent?.Component == null)
            {
                // Implicit intents (call, browse) have no activity here: they are recorded as a toast-like note.
                lock (gate) toasts.Add("[intent] " + intent);
                return;
            }
            from ??= CurrentActivity;
            Run(() => Launch(from, intent, requestCode, fragment));
        }

        static Activity Launch(Activity from, Intent intent, int requestCode, SupportFragment fragment)
        {
            var type = intent.Component;
            if ((intent.Flags & ActivityFlags.ClearTask) != 0 && (intent.Flags & ActivityFlags.NewTask) != 0)
                foreach (var a in Activities.Reverse()) Destroy(a, false);
            else if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
                if (existing != null)
                {
                    foreach (var a in Activities.Reverse().TakeWhile(a => a != existing)) Destroy(a, false);
                    if ((intent.Flags & ActivityFlags.SingleTop) != 0)
                    {
                        existing.PerformNewIntent(intent);
                        existing.PerformRestart();
                        existing.PerformResume();
                        return existing;
                    }
                    Destroy(existing, false);
                }
            }
            var act = (Activity)Activator.CreateInstance(type);
            act.Intent = intent;
            if ((intent.Flags & ActivityFlags.ForwardResult) != 0 && from != null)
            {
                act.resultTo = from.resultTo; act.requestCode = from.requestCode; act.resultFragment = from.resultFragment;
                from.resultTo = null; from.requestCode = -1;
            }
            else if (requestCode >= 0)
            {
                act.resultTo = from; act.requestCode = requestCode; act.resultFragment = fragment;
            }
            var previous = CurrentActivity;
            previous?.PerformPause();
            lock (gate) activities.Add(act);
            // Every new activity gets a null bundle, and OnSaveInstanceState is never called in
            // this stub. On Android, an activity recreated after a configuration change or process
            // death receives the state it saved.
            act.PerformCreate(null);
            if (!act.IsFinishing) { act.PerformStart(); if (!act.IsFinishing) act.PerformResume(); }
            if (CurrentActivity != previous) previous?.PerformStop();
            return act;
        }

        internal static void Finish(Activity act) => Run(() => Destroy(act, true));


        /// <summary>Finishes this activity and those below it in the task; activities started above it stay.</summary>
        internal static void FinishAffinity(Activity act) => Run(() =>
        {
            var list = Activities.ToList();
            foreach (var a in list.Take(list.IndexOf(act) + 1).Reverse()) Destroy(a, false);
        });

        static void Destroy(Activity act, bool deliverResult)
        {
            bool wasTop;
            lock (gate)
            {
                if (!activities.Contains(act)) return;
                wasTop = activities.LastOrDefault() == act;
                if (wasTop) act.PerformPause();
                activities.Remove(act);
            }
            foreach (var d in Dialogs.Where(d => d.Context == act)) { try { d.Dismiss(); } catch (Exception e) { Report(e); } }
            var target = act.resultTo;
            if (deliverResult && target != null && act.requestCode >= 0 && Activities.Contains(target))
            {
                try
                {
                    // A fragment's request comes back through its activity as on a phone: the activity sees the
                    // code with the fragment's index in the high bits, and its base hands the fragment its own code.
                    if (act.resultFragment != null) act.resultFragment.OnActivityResult(act.requestCode, (int)act.resultCode, act.resultData);
                    // The high bits here are always 1, whatever fragment asked. On Android they
                    // hold that fragment's request index plus one, so different fragments get
                    // different values.
                    target.DeliverResult(act.resultFragment != null ? (1 << 16) + (act.requestCode & 0xffff) : act.requestCode, act.resultCode, act.resultData);
                }
                catch (Exception e) { Report(e); }
            }
            var top = CurrentActivity;
            if (wasTop && top != null) { top.PerformRestart(); top.PerformResume(); }
            act.PerformDestroy();
        }

        internal static void AddDialog(Dialog d) { lock (gate) { dialogs.Remove(d); dialogs.Add(d); } }
        internal static void RemoveDialog(Dialog d) { lock (gate) dialogs.Remove(d); }
        internal static void AddToast(string text) { lock (gate) toasts.Add(text); }

        /// <summary>The labels the device can tap in a dialog: its buttons, list items and the texts of its buttons.</summary>
        public static IReadOnlyList<string> DialogButtons(Dialog dialog)
        {
            var labels = new List<string>();
            if (dialog is AlertDialogBase a)
            {
                foreach (var k in new[] { -1, -3, -2 }) { var b = a.GetButton(k); if (b != null) labels.Add(b.Text); }
                if (a.Items != null) labels.AddRange(a.Items);
            }
            labels.AddRange(Views(dialog.Window.DecorView).OfType<Button>().Where(b => b.Visibility == ViewStates.Visible).Select(b => b.Text));
            return labels;
        }

        /// <summary>Taps, in the top dialog, the button, list item or clickable view whose text is the label (case-insensitive).</summary>
        public static bool TapDialogButton(string label)
        {
            var dialog = TopDialog;
            if (dialog == null) return false;
            bool done = false;
            Run(() =>
            {
                bool Match(string s) => string.Equals(s?.Trim(), label?.Trim(), StringComparison.OrdinalIgnoreCase);
                if (dialog is AlertDialogBase a)
                {
                    foreach (var k in new[] { -1, -2, -3 })
                    {
                        var b = a.GetButton(k);
                        if (b != null && Match(b.Text)) { b.PerformClick(); done = true; return; }
                    }
                    var items = a.Items;
                    if (items != null) for (int i = 0; i < items.Count; i++) if (Match(items[i])) { a.TapItem(i); done = true; return; }
                }
                var v = Views(dialog.Window.DecorView).FirstOrDefault(x => x.Visibility == ViewStates.Visible && x is TextView t && Match(t.Text));
                if (v != null) { v.PerformClick(); done = true; }
            });
            return done;
        }

        /// <summary>The back key: cancels the top dialog if cancelable, else goes back in the current activity.</summary>
        public static void Back()
        {
            Run(() =>
            {
                var d = TopDialog;
                if (d != null) { d.OnBackPressed(); return; }
                CurrentActivity?.OnBackPressed();
            });
        }

        /// <summary>Selects the item with this id in the current activity's options menu.</summary>
        public static bool SelectOptionsItem(int itemId)
        {
            var act = CurrentActivity;
            var item = act?.OptionsMenu?.FindItem(itemId);
            if (item == null) return false;
            bool r = false;
            Run(() => r = act.PerformOptionsItem(item));
            return r;
        }

        /// <summary>All views of a tree, depth first.</summary>
        public static IEnumerable<View> Views(View root)
        {
            if (root == null) yield break;
            yield return root;
            if (root is ViewGroup g) foreach (var c in g.Children.ToList()) foreach (var v in Views(c)) yield return v;
        }
    }
}
