// Stand-in for Mono.Android's Android.Views namespace, not the real thing: views keep their state and
// raise their events through methods the console device calls (PerformClick, PerformLongClick, RequestFocus).
// LayoutInflater builds view trees from the Resources/layout XML files (see ResourceTable).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, Top = 48, Bottom = 80, Left = 3, Right = 5, CenterVertical = 16, CenterHorizontal = 1,
        Center = 17, Start = 8388611, End = 8388613, FillHorizontal = 7, FillVertical = 112, Fill = 119,
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0, StateUnchanged = 1, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4,
        StateAlwaysVisible = 5, AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48,
    }

    public enum WindowFeatures { NoTitle = 1 }

    [Flags]
    public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024, NotTouchable = 16, DimBehind = 2, Secure = 8192 }

    public enum MenuPerformFlags { None = 0 }



    public class MotionEvent : Java.Lang.Object { }

    public interface IViewParent : Android.Runtime.IJavaObject
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class View : Java.Lang.Object
    {
        public interface IOnClickListener : Android.Runtime.IJavaObject { void OnClick(View v); }

        public sealed class LongClickEventArgs : EventArgs { public bool Handled { get; set; } = true; }
        public sealed class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        Java.Lang.Object tag;
        readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();
        IOnClickListener clickListener;
        ViewStates visibility = ViewStates.Visible;
        bool enabled = true;

        public View(Context context) { Context = context ?? Android.App.Application.Context; }
        public View(Context context, IAttributeSet attrs) : this(context)
        {
            if (attrs == null) return;
            Attrs = attrs;
            var id = attrs.GetAttributeValue(null, "id");
            if (id != null) Id = ResourceTable.ParseReference(id);
            var vis = attrs.GetAttributeValue(null, "visibility");
            if (vis == "gone") visibility = ViewStates.Gone; else if (vis == "invisible") visibility = ViewStates.Invisible;
            var en = attrs.GetAttributeValue(null, "enabled");
            if (en != null) enabled = ResourceTable.Resolve(en) != "false";
            var t = attrs.GetAttributeValue(null, "tag");
            if (t != null) tag = Java.Lang.Object.Wrap(ResourceTable.Resolve(t));
            var bg = attrs.GetAttributeValue(null, "background");
            if (bg != null && bg.StartsWith("@")) background = new Drawable { ResourceId = ResourceTable.ParseReference(bg) };
            var w = attrs.GetAttributeValue(null, "layout_width"); var h = attrs.GetAttributeValue(null, "layout_height");
            if (w != null || h != null) LayoutParameters = new ViewGroup.MarginLayoutParams(ViewGroup.LayoutParams.ParseSize(w), ViewGroup.LayoutParams.ParseSize(h));
        }
        /// <summary>
        /// Both arguments are ignored and the view gets the application context, unlike
        /// Xamarin.Android, where this constructor wraps the given Java instance.
        /// </summary>
        public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : this((Context)null) { }

        /// <summary>The layout attributes this view was inflated with (null when made in code).</summary>
        public IAttributeSet Attrs { get; }
        public Context Context { get; }
        public Resources Resources => Context.Resources;
        public virtual int Id { get; set; } = -1;
        public IViewParent Parent => ParentGroup;
        internal ViewGroup ParentGroup { get; set; }
        public View RootView { get { View v = this; while (v.ParentGroup != null) v = v.ParentGroup; return v; } }

        public virtual ViewStates Visibility { get => visibility; set => visibility = value; }
        public virtual bool Enabled { get => enabled; set => enabled = value; }
        public virtual bool Clickable { get; set; }
        public virtual bool Focusable { get; set; } = true;
        public virtual bool Selected { get; set; }
        public virtual bool Activated { get; set; }
        public bool IsFocused { get; private set; }
        public virtual float Alpha { get; set; } = 1f;
        public virtual float Rotation { get; set; }
        public virtual float TranslationY { get; set; }
        public virtual int Top { get; set; }
        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }
        public virtual string ContentDescription { get; set; }

        public virtual Java.Lang.Object Tag { get => tag; set => tag = value; }
        public void SetTag(int key, Java.Lang.Object value) => keyedTags[key] = value;

        Drawable background;
        public virtual Drawable Background { get => background; set => background = value; }
        /// <summary>The background colour last set (ARGB), or null.</summary>
        public int? BackgroundColor { get; private set; }
        public virtual void SetBackgroundColor(Android.Graphics.Color color) { BackgroundColor = color.ToArgb(); background = new ColorDrawable(color); }
        public virtual void SetBackgroundResource(int resid) => background = resid == 0 ? null : new Drawable { ResourceId = resid };
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        /// <summary>
        /// Padding is discarded because the body is empty, whereas Android stores these values and
        /// uses them in measuring and layout.
        /// </summary>
        public void SetPadding(int left, int top, int right, int bottom) { }

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetOnClickListener(IOnClickListener l) { clickListener = l; Clickable = true; }

        /// <summary>A tap: raises Click (and the click listener). Returns whether anything handled it.</summary>
        public virtual bool PerformClick()
        {
            // Android's performClick does not check the enabled state and calls the listener
            // anyway; here a disabled view handles nothing and returns false.
            if (!Enabled) return false;
            bool handled = false;
            if (clickListener != null) { clickListener.OnClick(this); handled = true; }
            if (Click != null) { Click(this, EventArgs.Empty); handled = true; }
            return OnPerformClick() || handled;
        }
        /// <summary>What the view itself does on a tap (CompoundButton toggles, ...).</summary>
        internal virtual bool OnPerformClick() => false;
        public virtual bool PerformLongClick()
        {
            // Likewise, Android's performLongClick does not stop for a disabled view; this stub
            // returns false both when the view is disabled and when no handler is attached.
            if (!Enabled || LongClick == null) return false;
            var e = new LongClickEventArgs();
            LongClick(this, e);
            return e.Handled;
        }
        /// <summary>
        /// This is always false here, whereas Android's default OnTouchEvent returns true for a
        /// clickable or long-clickable view.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// This always succeeds here and ignores Focusable, Visibility and Enabled, whereas Android
        /// returns false for a view that cannot take focus.
        /// </summary>
        public bool RequestFocus()
        {
            if (IsFocused) return true;
            foreach (var v in Android.App.DeviceHost.Views(RootView).Where(v => v.IsFocused && v != this)) v.SetFocused(false);
            SetFocused(true);
            return true;
        }
        public void ClearFocus() => SetFocused(false);
        void SetFocused(bool f)
        {
            if (IsFocused == f) return;
            IsFocused = f;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(f));
        }
        public bool HasFocus => IsFocused;

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;
        public View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public bool Post(Action action) { Android.App.DeviceHost.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) => new Android.OS.Handler().PostDelayed(action, delayMillis);
        public void PostInvalidate() { }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);
        public WindowToken WindowToken { get; } = new WindowToken();

        /// <summary>Called when inflation has added the view's children.</summary>
        protected internal virtual void OnFinishInflate() { }

        public override string ToString() => $"{GetType().Name}#{ResourceTable.GetName(Id) ?? Id.ToString()}";
    }

    public sealed class WindowToken : Java.Lang.Object { }

    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        internal ViewPropertyAnimator(View view) { this.view = view; }
        public ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public ViewPropertyAnimator Rotation(float value) { view.Rotation = value; return this; }
        public ViewPropertyAnimator TranslationY(float value) { view.TranslationY = value; return this; }
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener)
        {
            // The listener gets start and end at once, while the builder chain is still being set
            // up and with a null animator. Android calls them when the animation actually starts
            // and ends, and passes the running Animator.
            if (listener != null) { listener.OnAnimationStart(null); listener.OnAnimationEnd(null); }
            return this;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public LayoutParams(LayoutParams source) { Width = source.Width; Height = source.Height; }
            public int Width { get; set; }
            public int Height { get; set; }
            internal static int ParseSize(string s) =>
                s == null ? WrapContent : s == "match_parent" || s == "fill_parent" ? MatchParent : s == "wrap_content" ? WrapContent : (int)ResourceTable.ParseDimension(s);
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }
            public MarginLayoutParams(LayoutParams source) : base(source) { }
            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public void SetMargins(int left, int top, int right, int bottom) { LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom; }
        }

        /// <summary>The child views in order.</summary>
        public IReadOnlyList<View> Children => children;
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        /// <summary>
        /// A child without LayoutParameters keeps null here, whereas Android's addView(child) fills
        /// in generateDefaultLayoutParams().
        /// </summary>
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, int index)
        {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if (child.ParentGroup != null) throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.ParentGroup = this;
            if (index < 0 || index > children.Count) children.Add(child); else children.Insert(index, child);
        }
        public virtual void AddView(View child, LayoutParams @params) { child.LayoutParameters = @params; AddView(child); }
        public virtual void AddView(View child, int width, int height) => AddView(child, new LayoutParams(width, height));
        public virtual void AddView(View child, int index, LayoutParams @params) { child.LayoutParameters = @params; AddView(child, index); }
        /// <summary>
        /// Android's base ViewGroup returns p itself. This stub returns a new MarginLayoutParams
        /// that copies only the width and height, so the margins of a MarginLayoutParams source are
        /// dropped; null gives null.
        /// </summary>
        protected internal virtual LayoutParams GenerateLayoutParams(LayoutParams p) => p == null ? null : new MarginLayoutParams(p);
        public virtual void RemoveView(View view)
        {
            if (view != null && children.Remove(view)) view.ParentGroup = null;
        }
        public virtual void RemoveAllViews()
        {
            foreach (var c in children) c.ParentGroup = null;
            children.Clear();
        }
        public virtual bool OnInterceptTouchEvent(MotionEvent ev) => false;
        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in children) { var v = c.FindViewTraversal(id); if (v != null) return v; }
            return null;
        }
    }


    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
        public int WindowAnimations { get; set; }
    }

    /// <summary>Builds view trees from Resources/layout files.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        LayoutInflater(Context context) { this.context = context; }
        public Context Context => context;

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var doc = ResourceTable.LoadXml("layout", resource);
            var e = doc.Root;
            if (e.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                foreach (var c in e.Elements()) AddChild(root, c);
                return root;
            }
            var view = Create(e);
            // When root is given but attachToRoot is false, Android still gives the view
            // LayoutParams generated from root; this stub ignores root in that case. When it does
            // attach, it keeps the view's own LayoutParams rather than ones generated from root.
            if (root != null && attachToRoot) { root.AddView(view); return root; }
            return view;
        }

        void AddChild(ViewGroup parent, XElement e)
        {
            if (e.Name.LocalName == "include")
            {
                var layout = ResourceTable.ParseReference(Attr(e, "layout"));
                var doc = ResourceTable.LoadXml("layout", layout);
                if (doc.Root.Name.LocalName == "merge") { foreach (var c in doc.Root.Elements()) AddChild(parent, c); return; }
                var v = Create(doc.Root);
                var id = Attr(e, "id");
                if (id != null) v.Id = ResourceTable.ParseReference(id);
                var vis = Attr(e, "visibility");
                if (vis != null) v.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                // Only id and visibility on the include element are applied, whereas Android also
                // lets layout_width, layout_height and other layout_ attributes there override
                // those of the included root.
                parent.AddView(v, parent.GenerateLayoutParams(v.LayoutParameters));
                return;
            }
            // Android gives focus to the enclosing view for this element; here it is dropped with
            // no effect.
            if (e.Name.LocalName == "requestFocus") return;
            var child = Create(e);
            // As Android does, an inflated child gets its parent's own LayoutParams type.
            parent.AddView(child, parent.GenerateLayoutParams(child.LayoutParameters));
        }

        static string Attr(XElement e, string name) => (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == name);

        View Create(XElement e)
        {
            var type = ViewType(e);
            var attrs = new XmlAttributeSet(e);
            View view;
            // Android's inflater needs the (Context, IAttributeSet) constructor, but this stub
            // falls back to a (Context) constructor, so such a view is built without its layout
            // attributes.
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
            try
            {
                if (ctor != null) view = (View)ctor.Invoke(new object[] { context, attrs });
                else view = (View)Activator.CreateInstance(type, context);
            }
            catch (TargetInvocationException ex) { throw new InflateException($"Binary XML: error inflating class {e.Name.LocalName}: {ex.InnerException?.Message}", ex.InnerException); }
            if (view is ViewGroup g)
            {
                foreach (var c in e.Elements()) AddChild(g, c);
                g.OnFinishInflate();
            }
            else if (e.Elements().Any(c => c.Name.LocalName != "requestFocus"))
                throw new InflateException($"{e.Name.LocalName} ({type.FullName}) cannot hold child views");
            return view;
        }

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>(StringComparer.Ordinal);

        /// <summary>
        /// Element names: a simple name is the type of that name in Android.Widget or Android.Views;
        /// android.support.xx.yy.Name is Android.Support.Xx.Yy.Name; any other dotted name is the app's custom view
        /// of that C# full name (case-insensitive, across the loaded assemblies).
        /// </summary>
        static Type ViewType(XElement e)
        {
            var name = e.Name.LocalName;
            if (name == "view") name = Attr(e, "class") ?? "View";
            if (typeCache.TryGetValue(name, out var t)) return t;
            var own = typeof(View).Assembly;
            if (!name.Contains('.'))
                t = own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name) ?? own.GetType("Android.Webkit." + name);
            else if (name.StartsWith("android.", StringComparison.Ordinal))
                t = own.GetType(string.Join(".", name.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))));
            else
                t = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(y => y != null); } })
                    .FirstOrDefault(x => typeof(View).IsAssignableFrom(x) && string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (t == null || !typeof(View).IsAssignableFrom(t)) throw new InflateException($"Binary XML: error inflating class {name}: no such view type");
            typeCache[name] = t;
            return t;
        }
    }

    public class InflateException : Java.Lang.Exception
    {
        public InflateException(string message) : base(message) { }
        public InflateException(string message, System.Exception inner) : base(message + (inner != null ? " --> " + inner : "")) { }
    }

    /// <summary>The attributes of one layout element; values are returned as written (ResourceTable.Resolve resolves them).</summary>
    public sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
    {
        readonly List<(string Name, string Value)> list;
        public XmlAttributeSet(XElement e) { list = e.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => (a.Name.LocalName, a.Value)).ToList(); }
        /// <summary>
        /// The namespace argument is ignored and attributes are matched by local name only, whereas
        /// Android matches the namespace as well. A name that is not present gives null.
        /// </summary>
        public string GetAttributeValue(string namespaceUri, string name) => list.FirstOrDefault(a => a.Name == name).Value;
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void SetGroupCheckable(int group, bool checkable, bool exclusive);
        bool PerformIdentifierAction(int id, MenuPerformFlags flags);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        int GroupId { get; }
        string TitleFormatted { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsChecked { get; }
        Drawable Icon { get; }
        View ActionView { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetTitle(int title);
        IMenuItem SetTitle(Java.Lang.ICharSequence title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetChecked(bool isChecked);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetActionView(View view);
    }

    /// <summary>The menu of an activity, toolbar, popup or bottom navigation view.</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<MenuItem> items = new List<MenuItem>();
        internal Menu(Context context) { Context = context; }
        internal Context Context { get; }
        /// <summary>The items in order.</summary>
        public IReadOnlyList<IMenuItem> Items => items;
        internal event Action<MenuItem> Changed;

        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            // The order argument is ignored and items stay in the order they were added, whereas
            // Android sorts menu items by their order value.
            var item = new MenuItem(this, groupId, itemId, title);
            items.Add(item);
            return item;
        }
        public IMenuItem FindItem(int id) => items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => items[index];
        public int Size() => items.Count;
        public void Clear() => items.Clear();
        internal readonly HashSet<int> exclusiveGroups = new HashSet<int>();
        public void SetGroupCheckable(int group, bool checkable, bool exclusive)
        {
            foreach (var i in items.Where(i => i.GroupId == group)) i.SetCheckable(checkable);
            if (exclusive) exclusiveGroups.Add(group); else exclusiveGroups.Remove(group);
        }
        /// <summary>Selects the item as if tapped (through the host activity's options handling).</summary>
        public bool PerformIdentifierAction(int id, MenuPerformFlags flags)
        {
            var item = FindItem(id);
            return item != null && Context is Android.App.Activity a && a.PerformOptionsItem(item);
        }
        internal void RaiseChanged(MenuItem item) => Changed?.Invoke(item);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        readonly Menu menu;
        internal MenuItem(Menu menu, int groupId, int itemId, string title) { this.menu = menu; GroupId = groupId; ItemId = itemId; TitleFormatted = title; }
        public int ItemId { get; }
        public int GroupId { get; }
        public string TitleFormatted { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsCheckable { get; private set; }
        public Drawable Icon { get; private set; }
        public View ActionView { get; private set; }
        internal EventHandler<IMenuItemOnMenuItemClickEventArgs> clickHandler;

        public IMenuItem SetTitle(string title) { TitleFormatted = title; return this; }
        public IMenuItem SetTitle(int title) { TitleFormatted = menu.Context.GetString(title); return this; }
        public IMenuItem SetTitle(Java.Lang.ICharSequence title) { TitleFormatted = title?.ToString(); return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetChecked(bool isChecked)
        {
            // Checking an item of an exclusive group unchecks the others, as Android does.
            if (isChecked && menu.exclusiveGroups.Contains(GroupId))
                foreach (var other in menu.Items.OfType<MenuItem>().Where(i => i != this && i.GroupId == GroupId)) other.IsChecked = false;
            IsChecked = isChecked; menu.RaiseChanged(this); return this;
        }
        public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = new Drawable { ResourceId = iconRes }; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        internal bool InvokeClick()
        {
            if (clickHandler == null) return false;
            var e = new IMenuItemOnMenuItemClickEventArgs(this);
            clickHandler(this, e);
            return e.Handled;
        }
        public override string ToString() => TitleFormatted;
    }

    public sealed class IMenuItemOnMenuItemClickEventArgs : EventArgs
    {
        public IMenuItemOnMenuItemClickEventArgs(IMenuItem item) { Item = item; }
        public IMenuItem Item { get; }
        public bool Handled { get; set; } = true;
    }

    /// <summary>Reads Resources/menu files into a menu.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }

        public void Inflate(int menuRes, IMenu menu)
        {
            var doc = ResourceTable.LoadXml("menu", menuRes);
            Add(doc.Root, menu, 0);
        }

        void Add(XElement parent, IMenu menu, int groupId)
        {
            foreach (var e in parent.Elements())
            {
                string A(string n) => (string)e.Attributes().FirstOrDefault(a => a.Name.LocalName == n);
                // Group attributes such as checkableBehavior are not read here, so a single-choice
                // group in XML does not become exclusive as it would on Android.
                if (e.Name.LocalName == "group") { Add(e, menu, ResourceTable.ParseReference(A("id"))); continue; }
                if (e.Name.LocalName != "item") continue;
                // The child elements of an item are never read, so a nested menu that Android
                // would inflate as a submenu is dropped. The orderInCategory and showAsAction
                // attributes are not applied either.
                var item = menu.Add(groupId, ResourceTable.ParseReference(A("id")), 0, ResourceTable.Resolve(A("title")) ?? "");
                if (A("visible") == "false") item.SetVisible(false);
                if (A("enabled") == "false") item.SetEnabled(false);
                if (A("checkable") == "true") item.SetCheckable(true);
                if (A("checked") == "true") item.SetChecked(true);
                var icon = A("icon");
                if (icon != null) item.SetIcon(ResourceTable.ParseReference(icon));
                var actionLayout = A("actionLayout");
                if (actionLayout != null) item.SetActionView(LayoutInflater.From(context).Inflate(ResourceTable.ParseReference(actionLayout), null, false));
            }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    /// <summary>The soft keyboard: the console has none, so it only records whether it would be shown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public static bool KeyboardShown { get; private set; }
        public bool ShowSoftInput(Android.Views.View view, ShowFlags flags) { KeyboardShown = true; return true; }
    }
}
