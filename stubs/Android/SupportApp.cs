// Stand-in for the Android Support libraries' app parts (Android.Support.V4.App, Android.Support.V4.Content,
// Android.Support.V7.App and the Design library's bottom sheets), not the real thing.
// Fragment transactions run at once on Commit; a fragment follows its host's state (created, started,
// resumed) through its lifecycle, and its view is placed into the container view of the given id.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        internal const int INITIALIZING = 0, CREATED = 1, ACTIVITY_CREATED = 2, STARTED = 3, RESUMED = 4;
        internal int state;
        internal FragmentManager manager;
        internal int containerId;
        internal ViewGroup explicitContainer;
        internal ViewGroup placedIn;
        FragmentManager child;

        public Fragment() { }
        public Fragment(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Bundle Arguments { get; set; }
        public FragmentActivity Activity => manager?.HostActivity;
        public Context Context => Activity;
        public Android.Views.View View { get; private set; }
        public Fragment ParentFragment => manager?.parent;
        public FragmentManager FragmentManager => manager;
        public FragmentManager ChildFragmentManager => child ??= new FragmentManager(null, this);
        public Fragment TargetFragment { get; private set; }
        public int TargetRequestCode { get; private set; }
        public void SetTargetFragment(Fragment fragment, int requestCode) { TargetFragment = fragment; TargetRequestCode = requestCode; }
        public bool HasOptionsMenu { get; set; }
        public string Tag { get; internal set; }
        public int Id => containerId;
        public bool IsAdded { get; internal set; }
        public bool IsHidden { get; internal set; }
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.Visibility == ViewStates.Visible;
        public bool IsRemoving { get; internal set; }
        public Resources Resources => Resources.Instance;
        public LayoutInflater LayoutInflater => LayoutInflater.From(Activity);

        // ---- lifecycle the app overrides ----
        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(Android.Views.View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        /// <summary>Results of StartActivityForResult; the base passes them on to the Result overload.</summary>
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) => OnActivityResult(requestCode, (Result)resultCode, data);
        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        // ---- calls the app makes ----
        public void StartActivity(Intent intent) => DeviceHost.StartActivity(Activity, intent, -1, null);
        public void StartActivityForResult(Intent intent, int requestCode) => DeviceHost.StartActivity(Activity, intent, requestCode, this);
        /// <summary>
        /// Every permission comes back as Granted, after the work in progress, with no prompt
        /// shown. On Android the user is asked and may deny some or all of them.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode) =>
            DeviceHost.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));

        // ---- driven by FragmentManager ----
        internal void MoveTo(int target)
        {
            while (state < target)
            {
                switch (state)
                {
                    case INITIALIZING:
                        OnAttach(Activity);
                        // OnCreate and OnActivityCreated always get null here, and MoveTo never
                        // calls OnSaveInstanceState, so saved state never returns. Android calls
                        // OnSaveInstanceState when the host saves its state, and passes the saved
                        // Bundle back when it recreates a fragment.
                        OnCreate(null);
                        state = CREATED;
                        child?.DispatchState(CREATED);
                        break;
                    case CREATED:
                        CreateView();
                        OnActivityCreated(null);
                        state = ACTIVITY_CREATED;
                        child?.DispatchState(ACTIVITY_CREATED);
                        break;
                    case ACTIVITY_CREATED:
                        OnStart();
                        state = STARTED;
                        child?.DispatchState(STARTED);
                        AfterStart();
                        break;
                    case STARTED:
                        OnResume();
                        state = RESUMED;
                        child?.DispatchState(RESUMED);
                        break;
                }
            }
            while (state > target)
            {
                switch (state)
                {
                    case RESUMED:
                        child?.DispatchState(STARTED);
                        OnPause();
                        state = STARTED;
                        break;
                    case STARTED:
                        child?.DispatchState(ACTIVITY_CREATED);
                        OnStop();
                        BeforeStopDone();
                        state = ACTIVITY_CREATED;
                        break;
                    case ACTIVITY_CREATED:
                        child?.DispatchState(CREATED);
                        OnDestroyView();
                        RemoveView();
                        state = CREATED;
                        break;
                    case CREATED:
                        child?.DispatchState(INITIALIZING);
                        OnDestroy();
                        OnDetach();
                        state = INITIALIZING;
                        break;
                }
            }
        }

        internal virtual void CreateView()
        {
            // The container of that id in the host's current views; a pager's own view while it is not attached yet.
            var container = (containerId != 0 ? manager?.FindContainer(containerId) : null) ?? explicitContainer;
            var view = OnCreateView(LayoutInflater.From(Activity), container, null);
            View = view;
            if (view != null)
            {
                // A container not in the views yet (a page still being made commits into its own layout):
                // as a phone runs a commit after the work in progress, the view goes in once it is there.
                if (container == null && containerId != 0)
                    DeviceHost.Post(() => { if (View == view && placedIn == null) PlaceView(view, manager?.FindContainer(containerId)); });
                else
                    PlaceView(view, container);
                OnViewCreated(view, null);
            }
        }
        internal virtual void PlaceView(Android.Views.View view, ViewGroup container)
        {
            if (container == null) return;
            (view.ParentGroup)?.RemoveView(view);
            container.AddView(view);
            placedIn = container;
            if (IsHidden) view.Visibility = ViewStates.Gone;
        }
        internal virtual void AfterStart() { }
        internal virtual void BeforeStopDone() { }
        void RemoveView()
        {
            if (View != null) (View.ParentGroup)?.RemoveView(View);
            placedIn = null;
            View = null;
        }
        internal FragmentManager ChildManagerOrNull => child;
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity() { }
        public FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) { }
        public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager(this, null);
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        public interface IBackStackEntry : IJavaObject
        {
            int Id { get; }
            string Name { get; }
        }

        readonly FragmentActivity activity;
        internal readonly Fragment parent;
        internal readonly List<Fragment> added = new List<Fragment>();
        readonly List<FragmentTransaction> backStack = new List<FragmentTransaction>();
        int curState;
        Dictionary<Fragment, int> popMoves;
        static int nextBackStackId;

        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity; this.parent = parent;
            // A manager first asked for after the activity has started catches up with the activity's state.
            curState = parent?.state ?? (activity == null ? 0 : activity.state >= 3 ? Fragment.RESUMED : activity.state == 2 ? Fragment.STARTED : activity.state == 1 ? Fragment.CREATED : Fragment.INITIALIZING);
        }

        internal FragmentActivity HostActivity => activity ?? parent?.Activity;

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public Fragment FindFragmentByTag(string tag) => tag == null ? null : added.LastOrDefault(f => f.Tag == tag) ?? AllHere().LastOrDefault(f => f.Tag == tag);
        public Fragment FindFragmentById(int id) => added.LastOrDefault(f => f.containerId == id) ?? AllHere().LastOrDefault(f => f.containerId == id);
        public IList<Fragment> Fragments => added.ToList();
        public int BackStackEntryCount => backStack.Count;
        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        IEnumerable<Fragment> AllHere() => added.Concat(backStack.SelectMany(t => t.RemovedFragments)).Distinct();
        internal IEnumerable<Fragment> AllActive() => added.SelectMany<Fragment, Fragment>(f => new[] { f }.Concat(f.ChildManagerOrNull?.AllActive() ?? Enumerable.Empty<Fragment>())).ToList();

        /// <summary>
        /// The pop happens at once, here and in the other PopBackStack overloads. The library's
        /// PopBackStack only queues the pop to run later on the main thread; only the
        /// PopBackStackImmediate methods pop synchronously there.
        /// </summary>
        public void PopBackStack() => PopBackStackImmediate();
        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            Pop(1);
            return true;
        }
        public void PopBackStack(string name, int flags) => PopBackStackImmediate(name, flags);
        public bool PopBackStackImmediate(string name, int flags)
        {
            int index = name == null ? -1 : backStack.FindLastIndex(t => t.Name == name);
            return PopTo(index, name == null, flags);
        }
        /// <summary>
        /// A negative id finds no entry, so nothing is popped. The library's FragmentManager throws
        /// IllegalArgumentException for a negative id.
        /// </summary>
        public void PopBackStack(int id, int flags) => PopTo(backStack.FindLastIndex(t => t.Id == id), false, flags);

        bool PopTo(int index, bool all, int flags)
        {
            int count;
            if (index < 0) count = all && (flags & PopBackStackInclusive) != 0 ? backStack.Count : all ? 1 : 0;
            else count = backStack.Count - index - ((flags & PopBackStackInclusive) != 0 ? 0 : 1);
            if (count <= 0) return false;
            Pop(count);
            return true;
        }

        void Pop(int count)
        {
            // As on a phone, the entries are undone first and the fragments move to their states once, at the end:
            // one that an entry puts back and an earlier entry takes away again is never made.
            popMoves = new Dictionary<Fragment, int>();
            for (int i = 0; i < count && backStack.Count > 0; i++)
            {
                var t = backStack[backStack.Count - 1];
                backStack.RemoveAt(backStack.Count - 1);
                t.Reverse();
            }
            var moves = popMoves;
            popMoves = null;
            foreach (var move in moves.OrderBy(m => added.IndexOf(m.Key))) Move(move.Key, move.Value);
            HostActivity?.InvalidateOptionsMenu();
        }

        void Move(Fragment f, int state)
        {
            if (popMoves != null) { popMoves[f] = state; return; }
            f.MoveTo(state);
            if (state == Fragment.INITIALIZING && !added.Contains(f)) f.manager = null;
        }

        internal int Execute(FragmentTransaction t)
        {
            t.Run();
            if (t.AddToStack)
            {
                t.Id = nextBackStackId++;
                backStack.Add(t);
            }
            if (HostActivity != null && HostActivity.state >= 3 && t.TouchesMenu) HostActivity.InvalidateOptionsMenu();
            return t.AddToStack ? t.Id : -1;
        }

        internal void AddFragment(Fragment f)
        {
            if (added.Contains(f)) return;
            f.manager = this;
            f.IsAdded = true; f.IsRemoving = false;
            added.Add(f);
            Move(f, curState);
        }

        internal void RemoveFragment(Fragment f, bool keep)
        {
            if (!added.Remove(f)) return;
            f.IsRemoving = true;
            Move(f, keep ? Fragment.CREATED : Fragment.INITIALIZING);
            f.IsAdded = false;
        }


        internal void DispatchState(int state)
        {
            curState = state;
            foreach (var f in added.ToList()) if (added.Contains(f)) f.MoveTo(state);
        }

        internal ViewGroup FindContainer(int id)
        {
            Android.Views.View root = parent != null ? parent.View : activity?.Window.DecorView;
            return root?.FindViewById(id) as ViewGroup;
        }
    }

    public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        enum Cmd { Add, Replace, Remove }
        sealed class Op
        {
            public Cmd Cmd; public Fragment Fragment; public int ContainerId; public ViewGroup Container; public string Tag;
            public List<Fragment> Replaced = new List<Fragment>();
        }

        readonly FragmentManager manager;
        readonly List<Op> ops = new List<Op>();
        bool committed;

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public int Id { get; internal set; } = -1;
        public string Name { get; private set; }
        internal bool AddToStack { get; private set; }
        internal bool TouchesMenu => ops.Any(o => o.Fragment.HasOptionsMenu || o.Replaced.Any(r => r.HasOptionsMenu));
        internal IEnumerable<Fragment> RemovedFragments => ops.SelectMany(o => o.Cmd == Cmd.Remove ? new List<Fragment> { o.Fragment } : o.Replaced);

        FragmentTransaction Push(Cmd cmd, Fragment f, int containerId, string tag, ViewGroup container = null)
        {
            if (f == null) throw new ArgumentNullException("fragment");
            ops.Add(new Op { Cmd = cmd, Fragment = f, ContainerId = containerId, Tag = tag, Container = container });
            return this;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Push(Cmd.Add, fragment, containerViewId, null);
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) => Push(Cmd.Add, fragment, containerViewId, tag);
        public FragmentTransaction Add(Fragment fragment, string tag) => Push(Cmd.Add, fragment, 0, tag);
        internal FragmentTransaction Add(ViewGroup container, Fragment fragment, string tag) => Push(Cmd.Add, fragment, container.Id, tag, container);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Push(Cmd.Replace, fragment, containerViewId, null);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Push(Cmd.Replace, fragment, containerViewId, tag);
        public FragmentTransaction Remove(Fragment fragment) => Push(Cmd.Remove, fragment, 0, null);
        public FragmentTransaction AddToBackStack(string name) { AddToStack = true; Name = name; return this; }

        public int Commit() => CommitInternal();
        public int CommitAllowingStateLoss() => CommitInternal();
        /// <summary>
        /// This stub accepts a transaction that was added to the back stack and pushes the entry as
        /// usual. The library's CommitNowAllowingStateLoss throws IllegalStateException for such a
        /// transaction.
        /// </summary>
        public void CommitNowAllowingStateLoss() => CommitInternal();

        int CommitInternal()
        {
            // The library throws IllegalStateException here, so a catch for that exception type
            // will not catch the exception this stub throws.
            if (committed) throw new Java.Lang.Exception("commit already called");
            committed = true;
            // Runs at once; a fragment only goes as far through its lifecycle as its host already is.
            return manager.Execute(this);
        }

        internal void Run()
        {
            foreach (var op in ops)
            {
                var f = op.Fragment;
                switch (op.Cmd)
                {
                    case Cmd.Add:
                        f.containerId = op.ContainerId; f.explicitContainer = op.Container;
                        if (op.Tag != null) f.Tag = op.Tag;
                        manager.AddFragment(f);
                        break;
                    case Cmd.Replace:
                        // As the Support Library of the app's time did: every fragment in the container goes,
                        // the new one too when it is already there, so replacing a fragment by itself remakes its view.
                        op.Replaced = manager.added.Where(x => x.containerId == op.ContainerId).ToList();
                        foreach (var old in op.Replaced) manager.RemoveFragment(old, AddToStack);
                        f.containerId = op.ContainerId;
                        if (op.Tag != null) f.Tag = op.Tag;
                        manager.AddFragment(f);
                        break;
                    case Cmd.Remove: manager.RemoveFragment(f, AddToStack); break;
                }
            }
        }

        internal void Reverse()
        {
            for (int i = ops.Count - 1; i >= 0; i--)
            {
                var op = ops[i];
                var f = op.Fragment;
                switch (op.Cmd)
                {
                    case Cmd.Add: manager.RemoveFragment(f, false); break;
                    case Cmd.Replace:
                        manager.RemoveFragment(f, false);
                        foreach (var old in op.Replaced.Where(x => x != f)) manager.AddFragment(old);
                        break;
                    case Cmd.Remove: manager.AddFragment(f); break;
                }
            }
        }
    }

    public class DialogFragment : Fragment
    {
        public const int StyleNormal = 0, StyleNoTitle = 1, StyleNoFrame = 2, StyleNoInput = 3;
        bool dismissed;

        public DialogFragment() { }
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;
        public bool ShowsDialog { get; set; } = true;
        public int Theme { get; private set; }
        /// <summary>
        /// Only the theme is kept and the style argument is dropped. StyleNoTitle, StyleNoFrame and
        /// StyleNoInput therefore change nothing here, while the library's DialogFragment applies
        /// them to the dialog's window.
        /// </summary>
        public void SetStyle(int style, int theme) => Theme = theme;

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);
        public virtual void OnDismiss(IDialogInterface dialog) { if (!dismissed) DismissInternal(); }
        public virtual void OnCancel(IDialogInterface dialog) { }

        public virtual void Show(FragmentManager manager, string tag)
        {
            dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }
        public int Show(FragmentTransaction transaction, string tag)
        {
            dismissed = false;
            return transaction.Add(this, tag).Commit();
        }
        public virtual void Dismiss() => DismissInternal();
        public void DismissAllowingStateLoss() => DismissInternal();

        void DismissInternal()
        {
            if (dismissed) return;
            dismissed = true;
            if (Dialog != null && Dialog.IsShowing) Dialog.Dismiss();
            // As on a phone, the removal is committed after the work in progress (a handler may still use Activity).
            var manager = FragmentManager;
            if (manager != null) DeviceHost.Post(() => manager.BeginTransaction().Remove(this).CommitAllowingStateLoss());
        }

        internal override void CreateView()
        {
            if (!ShowsDialog || containerId != 0) { base.CreateView(); return; }
            Dialog = OnCreateDialog(null);
            Dialog.SetCancelable(Cancelable);
            Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            base.CreateView();
        }
        internal override void PlaceView(Android.Views.View view, ViewGroup container)
        {
            if (Dialog != null && (!ShowsDialog || containerId == 0)) Dialog.SetContentView(view);
            else base.PlaceView(view, container);
        }
        internal override void AfterStart() { if (Dialog != null && !dismissed) Dialog.Show(); }
        /// <summary>
        /// Stopping dismisses the dialog and marks the fragment dismissed, so AfterStart does not
        /// show it again when the host restarts. The library's DialogFragment only hides the dialog
        /// on stop and shows it again on start.
        /// </summary>
        internal override void BeforeStopDone() { if (Dialog != null && Dialog.IsShowing) { dismissed = true; Dialog.Dismiss(); } }
    }

    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        readonly FragmentManager manager;
        // As on a phone, the pages it has, by position: a pager made again (its fragment's view remade) gets them back.
        readonly Dictionary<int, Fragment> pages = new Dictionary<int, Fragment>();
        protected FragmentStatePagerAdapter(FragmentManager fm) { manager = fm; }
        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (pages.TryGetValue(position, out var kept)) return kept;
            var f = pages[position] = GetItem(position);
            // Each page is committed on its own, at once. The library's adapter gathers the pages
            // into one transaction and commits it when the pager finishes its update.
            manager.BeginTransaction().Add(container, f, null).CommitNowAllowingStateLoss();
            return f;
        }
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            // The page is dropped without saving its state. The library's
            // FragmentStatePagerAdapter saves the fragment's state here and gives it to the
            // fragment that GetItem makes the next time this position is shown.
            pages.Remove(position);
            if (@object is Fragment f && f.FragmentManager != null) f.FragmentManager.BeginTransaction().Remove(f).CommitNowAllowingStateLoss();
        }
        public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => @object is Fragment f && f.View == view;
    }

}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The drawable only carries the id; no resource is loaded and an unknown id gives no
        /// error. Android's ContextCompat.GetDrawable loads the resource and throws for an id it
        /// cannot find.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id) => new Drawable { ResourceId = id };
    }
}

namespace Android.Support.V4.Content.Res
{
    /// <summary>Present because the app imports the namespace.</summary>
    public static class ResourcesCompat
    {
    }
}

namespace Android.Support.V4.Util
{
    /// <summary>Present because the app imports the namespace.</summary>
    public class Pair : Java.Lang.Object
    {
    }
}

namespace Android.Support.Transitions
{
    /// <summary>Present because the app imports the namespace.</summary>
    public static class TransitionManager
    {
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        internal Android.Support.V7.Widget.Toolbar toolbar;
        string title;
        public string Title { get => toolbar?.Title ?? title; set { title = value; if (toolbar != null) toolbar.Title = value; } }
        public bool DisplayHomeAsUp { get; private set; }
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;
        /// <summary>
        /// Both of these setters have empty bodies, so the home icon and title display do not
        /// change. On the library's ActionBar they set its display options.
        /// </summary>
        public void SetDisplayShowHomeEnabled(bool showHome) { }
        public void SetDisplayShowTitleEnabled(bool showTitle) { }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar actionBar = new ActionBar();
        public AppCompatActivity() { }
        public AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) { }
        public ActionBar SupportActionBar => actionBar;
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            var title = actionBar.Title ?? Title;
            actionBar = new ActionBar { toolbar = toolbar };
            if (toolbar != null && toolbar.Title == null) toolbar.Title = title;
        }
        public override string Title { get => base.Title; set { base.Title = value; if (actionBar != null) actionBar.Title = value; } }
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    public class AlertDialog : AlertDialogBase
    {
        protected AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            /// <summary>
            /// The theme id is ignored, so the dialog is made exactly as with the context-only
            /// constructor.
            /// </summary>
            public Builder(Context context, int themeResId) : this(context) { }
            public Context Context => d.Context;
            public Builder SetTitle(string title) { d.SetTitle(title); return this; }
            public Builder SetTitle(int titleId) { d.SetTitle(titleId); return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetMessage(int messageId) { d.Message = d.Context.GetString(messageId); return this; }
            /// <summary>
            /// Both SetIcon overloads ignore the icon they are given.
            /// </summary>
            public Builder SetIcon(int iconId) => this;
            public Builder SetIcon(Drawable icon) => this;
            public Builder SetCancelable(bool cancelable) { d.SetCancelable(cancelable); return this; }
            public Builder SetView(Android.Views.View view) { d.SetView(view); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(-1, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(-2, text, handler); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { d.items = items; d.itemsHandler = handler; return this; }
            public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { d.adapter = adapter; d.itemsHandler = handler; return this; }
            /// <summary>
            /// Every call gives back the same dialog instance. The library's Builder makes a new
            /// AlertDialog on each Create.
            /// </summary>
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class BottomSheetDialog : Android.Support.V7.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context) : base(context) { }
        public BottomSheetDialog(Context context, int theme) : base(context, theme) { }
        /// <summary>As the library's dialog: the content sits in the sheet's frame, id design_bottom_sheet.</summary>
        public override void SetContentView(Android.Views.View view)
        {
            var sheet = new FrameLayout(Context) { Id = ResourceTable.GetId("id", "design_bottom_sheet") };
            if (view != null) { (view.Parent as ViewGroup)?.RemoveView(view); sheet.AddView(view); }
            base.SetContentView(sheet);
        }
    }

    public class BottomSheetDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public BottomSheetDialogFragment() { }
        public override Dialog OnCreateDialog(Bundle savedInstanceState) => new BottomSheetDialog(Activity, Theme);
    }

    public class BottomSheetBehavior : Java.Lang.Object
    {
        public const int StateExpanded = 3, StateCollapsed = 4;
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Android.Views.View, BottomSheetBehavior> behaviors = new System.Runtime.CompilerServices.ConditionalWeakTable<Android.Views.View, BottomSheetBehavior>();
        /// <summary>
        /// Setting State only stores the number; no sheet moves. In the library, setting the state
        /// expands or collapses the sheet.
        /// </summary>
        public int State { get; set; } = StateCollapsed;
        public int PeekHeight { get; set; }
        /// <summary>
        /// Any view gets a behavior here, made on first use and kept for that view. The library's
        /// From throws IllegalArgumentException when the view is not a child of a CoordinatorLayout
        /// or has no BottomSheetBehavior.
        /// </summary>
        public static BottomSheetBehavior From(Android.Views.View view) => behaviors.GetValue(view, v => new BottomSheetBehavior());
    }

}
