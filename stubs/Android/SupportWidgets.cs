// Stand-in for the Android Support libraries' widgets (Android.Support.V4.View, V4.Widget, V7.Widget,
// Design.Widget, Design.Chip, Design.BottomNavigation), not the real thing. RecyclerView and ViewPager make and
// bind one view (or fragment) per item and keep them as children; the device taps rows and pages through them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1, PositionNone = -2;
        // As on a phone, one pager observes the adapter: the last that took it.
        internal Action Changed;

        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method InstantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public string GetPageTitle(int position) => GetPageTitleFormatted(position)?.ToString();
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ViewPager : ViewGroup
    {
        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        PagerAdapter adapter;
        int current;
        int offscreen = 1;
        readonly Dictionary<int, Java.Lang.Object> pages = new Dictionary<int, Java.Lang.Object>();

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        internal event Action AdapterChanged;

        /// <summary>Setting the adapter makes the current page and its neighbours (OffscreenPageLimit).</summary>
        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null) { adapter.Changed -= DataSetChanged; DestroyAll(); }
                adapter = value;
                current = 0;
                if (adapter != null) { adapter.Changed = DataSetChanged; Populate(); }
                AdapterChanged?.Invoke();
            }
        }
        public int OffscreenPageLimit { get => offscreen; set { offscreen = Math.Max(1, value); Populate(); } }

        /// <summary>The selected page; setting it makes the page and raises PageSelected.</summary>
        public virtual int CurrentItem
        {
            get => current;
            set => SetCurrentItem(value, true);
        }
        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count == 0) return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            // The real ViewPager raises no page selection when the position is unchanged. This
            // stub raises PageSelected again for the current position if that page has not been
            // made.
            if (item == current && pages.ContainsKey(item)) return;
            current = item;
            Populate();
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
        }

        /// <summary>The view of page N (made when it is within the offscreen limit of the current page), or null.</summary>
        public Android.Views.View GetPageView(int position) =>
            adapter != null && pages.TryGetValue(position, out var o) ? Children.FirstOrDefault(c => adapter.IsViewFromObject(c, o)) : null;
        public Android.Views.View CurrentPageView => GetPageView(current);

        void Populate()
        {
            if (adapter == null) return;
            int count = adapter.Count;
            int from = Math.Max(0, current - offscreen), to = Math.Min(count - 1, current + offscreen);
            var far = pages.Keys.Where(p => p < from || p > to).ToList();
            if (far.Count == 0 && !Enumerable.Range(from, Math.Max(0, to - from + 1)).Any(p => !pages.ContainsKey(p))) return;
            adapter.StartUpdate(this);
            // As on a phone, pages further from the current one than the offscreen limit are destroyed.
            foreach (var p in far) { adapter.DestroyItem(this, p, pages[p]); pages.Remove(p); }
            for (int p = from; p <= to; p++)
                if (!pages.ContainsKey(p)) pages[p] = adapter.InstantiateItem(this, p);
            if (pages.TryGetValue(current, out var cur)) adapter.SetPrimaryItem(this, current, cur);
            adapter.FinishUpdate(this);
        }

        void DestroyAll()
        {
            adapter.StartUpdate(this);
            foreach (var kv in pages.ToList()) adapter.DestroyItem(this, kv.Key, kv.Value);
            pages.Clear();
            adapter.FinishUpdate(this);
        }

        void DataSetChanged()
        {
            var count = adapter.Count;
            adapter.StartUpdate(this);
            foreach (var kv in pages.ToList())
            {
                var pos = adapter.GetItemPosition(kv.Value);
                if (pos == PagerAdapter.PositionNone || kv.Key >= count)
                {
                    adapter.DestroyItem(this, kv.Key, kv.Value);
                    pages.Remove(kv.Key);
                }
            }
            adapter.FinishUpdate(this);
            if (current >= count) current = Math.Max(0, count - 1);
            Populate();
            AdapterChanged?.Invoke();
        }

        /// <summary>
        /// Touches are ignored here, so this stub never swipes between pages and pages change only
        /// through SetCurrentItem. The real ViewPager turns pages on a horizontal drag.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public override bool OnInterceptTouchEvent(MotionEvent ev) => false;
    }
}

namespace Android.Support.V4.Widget
{
    public class NestedScrollView : FrameLayout
    {
        public NestedScrollView(Context context) : base(context) { }
        public NestedScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class RecyclerView : ViewGroup
    {
        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> views = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            public bool HasStableIds { get; set; }

            public void NotifyDataSetChanged() => Each(v => v.Rebuild());
            public void NotifyItemChanged(int position) => Each(v => v.Rebind(position, 1));

            void Each(Action<RecyclerView> a) { foreach (var v in views.ToList()) a(v); }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(Android.Views.View itemView) { ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView)); }
            public Android.Views.View ItemView { get; }
            internal int position = -1;
            /// <summary>
            /// All three positions read one field here. In the real library, AdapterPosition can
            /// differ from LayoutPosition while adapter updates are pending.
            /// </summary>
            public int LayoutPosition => position;
            public int AdapterPosition => position;
            public int Position => position;
            public int ItemViewType { get; internal set; }
            public bool IsRecyclable { get; set; } = true;
            public override string ToString() => $"ViewHolder{{position={position}}}";
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView owner;
            internal int first;
            public int ItemCount => owner?.adapter?.ItemCount ?? 0;
            /// <summary>
            /// The stub places the item at the top of its window, clamped so that a full window
            /// still fits. With 20 items and VisibleRows 8, ScrollToPosition(15) sets first to 12.
            /// The real manager scrolls only as far as needed to bring the item into view.
            /// </summary>
            public virtual void ScrollToPosition(int position) { if (owner != null) first = Math.Max(0, Math.Min(position, Math.Max(0, ItemCount - VisibleRows))); }
            /// <summary>
            /// Every item has a child view in this stub, so any position in range gives a view. The
            /// real method gives null for items that are not laid out on screen.
            /// </summary>
            public Android.Views.View FindViewByPosition(int position) => owner?.GetChildAt(position);
            /// <summary>How many rows the stand-in's "screen" shows at once (for the Find*VisibleItemPosition answers).</summary>
            public static int VisibleRows { get; set; } = 8;
        }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }

        public abstract class ItemAnimator : Java.Lang.Object
        {
            public bool SupportsChangeAnimations { get; set; } = true;
        }

        public class State : Java.Lang.Object
        {
            internal State() { }
        }

        public const int ScrollStateIdle = 0, ScrollStateDragging = 1, ScrollStateSettling = 2;
        public const int Horizontal = 0, Vertical = 1;

        Adapter adapter;
        LayoutManager layout;
        ItemAnimator animator = new DefaultItemAnimator();
        readonly List<ItemDecoration> decorations = new List<ItemDecoration>();
        readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        readonly List<ViewHolder> holders = new List<ViewHolder>();

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Setting the adapter makes and binds one view holder per item (its ItemView becomes child N).</summary>
        public void SetAdapter(Adapter adapter)
        {
            this.adapter?.views.Remove(this);
            this.adapter = adapter;
            adapter?.views.Add(this);
            Rebuild();
        }
        public Adapter GetAdapter() => adapter;
        public void SetLayoutManager(LayoutManager layout) { this.layout = layout; if (layout != null) layout.owner = this; }
        public LayoutManager GetLayoutManager() => layout;
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);
        public ItemAnimator GetItemAnimator() => animator;
        public bool HasFixedSize { get; set; }
        public void ScrollToPosition(int position) => layout?.ScrollToPosition(position);

        /// <summary>The holders made for the items, by position.</summary>
        public IReadOnlyList<ViewHolder> Holders => holders;

        /// <summary>Scrolls by dy as a finger would: moves the visible window and tells the scroll listeners.</summary>
        public void ScrollBy(int dx, int dy)
        {
            if (layout != null && adapter != null)
                layout.first = Math.Max(0, Math.Min(layout.first + Math.Sign(dy) * LayoutManager.VisibleRows, Math.Max(0, adapter.ItemCount - LayoutManager.VisibleRows)));
            // Listeners hear dragging, OnScrolled and idle even with no layout manager or adapter.
            // The real RecyclerView does nothing on ScrollBy without a layout manager.
            foreach (var l in scrollListeners.ToList()) l.OnScrollStateChanged(this, ScrollStateDragging);
            foreach (var l in scrollListeners.ToList()) l.OnScrolled(this, dx, dy);
            foreach (var l in scrollListeners.ToList()) l.OnScrollStateChanged(this, ScrollStateIdle);
        }
        /// <summary>Scrolls to the last item (the device's "scroll" command).</summary>
        public void ScrollToEnd() => ScrollBy(0, Math.Max(1, (adapter?.ItemCount ?? 0) * 100));

        /// <summary>
        /// The real RecyclerView creates holders only for rows on screen and recycles them. This
        /// stub creates and binds a fresh holder for every item on each rebuild, so a data-set
        /// change discards all earlier holders and their views.
        /// </summary>
        internal void Rebuild()
        {
            RemoveAllViews();
            holders.Clear();
            if (adapter == null) return;
            int n = adapter.ItemCount;
            for (int i = 0; i < n; i++)
            {
                var type = adapter.GetItemViewType(i);
                var h = adapter.OnCreateViewHolder(this, type);
                h.ItemViewType = type;
                h.position = i;
                (h.ItemView.ParentGroup)?.RemoveView(h.ItemView);
                AddView(h.ItemView);
                holders.Add(h);
                adapter.OnBindViewHolder(h, i);
            }
            if (layout != null && layout.first > Math.Max(0, n - LayoutManager.VisibleRows)) layout.first = Math.Max(0, n - LayoutManager.VisibleRows);
        }

        internal void Rebind(int start, int count)
        {
            if (adapter == null) return;
            if (holders.Count != adapter.ItemCount) { Rebuild(); return; }
            for (int i = start; i < start + count && i < holders.Count; i++)
            {
                if (i < 0) continue;
                if (adapter.GetItemViewType(i) != holders[i].ItemViewType) { Rebuild(); return; }
                adapter.OnBindViewHolder(holders[i], i);
            }
        }
    }

    public abstract class SimpleItemAnimator : RecyclerView.ItemAnimator { }

    public class DefaultItemAnimator : SimpleItemAnimator { }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// reverseLayout is ignored in this stub, whereas the real manager lays items out from the
        /// end when it is true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { Orientation = orientation; }
        public int Orientation { get; set; } = Vertical;
        /// <summary>
        /// With 20 items and VisibleRows 8, first 0 gives 7 and first 12 gives min(19, 19) = 19;
        /// the real method measures the views actually on screen.
        /// </summary>
        public int FindLastVisibleItemPosition() => ItemCount == 0 ? -1 : Math.Min(ItemCount - 1, first + VisibleRows - 1);
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0, Vertical = 1;
        public DividerItemDecoration(Context context, int orientation) { Orientation = orientation; }
        public int Orientation { get; }
        public Drawable Drawable { get; private set; }
        public void SetDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : base(context) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Toolbar : ViewGroup
    {
        public class NavigationClickEventArgs : EventArgs { }

        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var t = attrs?.GetAttributeValue(null, "title");
            if (t != null) Title = ResourceTable.Resolve(t);
        }
        public string Title { get; set; }
        public void SetTitleTextColor(int color) => TitleTextColor = color;
        public int TitleTextColor { get; private set; }
        public Drawable OverflowIcon { get; set; }
        public int PopupTheme { get; set; }
        public event EventHandler<NavigationClickEventArgs> NavigationClick;
        public void PerformNavigationClick() => NavigationClick?.Invoke(this, new NavigationClickEventArgs());
        /// <summary>The device's "tap TOOLBAR" taps its navigation (up) button.</summary>
        internal override bool OnPerformClick() { if (NavigationClick == null) return false; PerformNavigationClick(); return true; }
    }

    public class SearchView : LinearLayout
    {
        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }
        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; NewText = query; }
            public bool Handled { get; set; }
            public string NewText { get; }
            public string Query => NewText;
        }
        public class SearchAutoComplete : AutoCompleteTextView
        {
            public SearchAutoComplete(Context context) : base(context) { }
            }

        readonly SearchCore core;
        public SearchView(Context context) : this(context, null) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            core = new SearchCore(this, attrs);
            core.Changed = t => { var e = new QueryTextChangeEventArgs(false, t); QueryTextChange?.Invoke(this, e); return e.Handled; };
            core.Submitted = t => { var e = new QueryTextSubmitEventArgs(false, t); QueryTextSubmit?.Invoke(this, e); return e.Handled; };
        }
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler Close;
        public string Query => core.Query;
        public void SetQuery(string query, bool submit) => core.SetQuery(query, submit);
        public string QueryHint { get => core.Hint; set => core.Hint = value; }
        public bool Iconified { get => core.Iconified; set { core.Iconified = value; if (value) Close?.Invoke(this, EventArgs.Empty); } }
        public void OnActionViewExpanded() => core.Iconified = false;
        public void DispatchSetActivated(bool activated) => Activated = activated;
    }

    /// <summary>A popup menu; Show() opens it as a dialog whose items the device taps by title.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }
        public class DismissEventArgs : EventArgs { }

        readonly Context context;
        readonly Menu menu;
        PopupDialog dialog;
        public PopupMenu(Context context, Android.Views.View anchor) { this.context = context; Anchor = anchor; menu = new Menu(context); }
        /// <summary>
        /// The gravity is ignored in this stub, and Show opens a dialog listing the visible items
        /// rather than a popup placed at the anchor.
        /// </summary>
        public PopupMenu(Context context, Android.Views.View anchor, GravityFlags gravity) : this(context, anchor) { }
        public Android.Views.View Anchor { get; }
        public IMenu Menu => menu;
        public MenuInflater MenuInflater => new MenuInflater(context);
        public void Inflate(int menuRes) => MenuInflater.Inflate(menuRes, menu);
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;
        public void Show()
        {
            dialog = new PopupDialog(context, this);
            dialog.Show();
        }
        public void Dismiss() => dialog?.Dismiss();

        internal void Clicked(IMenuItem item) => MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));
        internal void Dismissed() => DismissEvent?.Invoke(this, new DismissEventArgs());

        sealed class PopupDialog : AlertDialogBase
        {
            readonly PopupMenu popup;
            readonly List<IMenuItem> shown;
            public PopupDialog(Context context, PopupMenu popup) : base(context)
            {
                this.popup = popup;
                shown = popup.menu.Items.Where(i => i.IsVisible).ToList();
                items = shown.Select(i => i.TitleFormatted).ToArray();
                itemsHandler = (s, e) => popup.Clicked(shown[e.Which]);
            }
            internal override void OnDismissed() => popup.Dismissed();
        }
    }
}

namespace Android.Support.V7.Widget.Helper
{
    /// <summary>Present because the app imports the namespace.</summary>
    public class ItemTouchHelper : Java.Lang.Object
    {
    }
}

namespace Android.Support.Design.BottomNavigation
{
    public static class LabelVisibilityMode
    {
        public const int LabelVisibilityAuto = -1, LabelVisibilitySelected = 0, LabelVisibilityLabeled = 1, LabelVisibilityUnlabeled = 2;
    }
}

namespace Android.Support.Design.Chip
{
    public class Chip : CompoundButton
    {
        View.IOnClickListener closeListener;
        public Chip(Context context) : base(context) { }
        public Chip(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool CloseIconVisible { get; set; }
        public Drawable CloseIcon { get; set; }
        public ColorStateList CloseIconTint { get; set; }
        public bool Checkable { get; set; } = true;
        public ColorStateList ChipBackgroundColor { get; set; }
        public void SetChipBackgroundColorResource(int id) => ChipBackgroundColor = ColorStateList.ValueOf(new Color(ResourceTable.GetColor(id)));
        public void SetOnCloseIconClickListener(View.IOnClickListener listener) => closeListener = listener;
        internal override bool OnPerformClick() { if (Checkable) Toggle(); return true; }
        /// <summary>Taps the chip's close icon.</summary>
        public void PerformCloseIconClick()
        {
            closeListener?.OnClick(this);
        }
    }

    public class ChipGroup : ViewGroup
    {
        public ChipGroup(Context context) : base(context) { }
        public ChipGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.Design.Widget
{
    public class CoordinatorLayout : ViewGroup
    {
        public abstract class Behavior : Java.Lang.Object { }
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public Behavior Behavior { get; set; }
        }
        public CoordinatorLayout(Context context) : base(context) { }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p == null ? null : new LayoutParams(p);
        public CoordinatorLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppBarLayout : LinearLayout
    {
        public class OffsetChangedEventArgs : EventArgs
        {
            public OffsetChangedEventArgs(AppBarLayout appBarLayout, int verticalOffset) { AppBarLayout = appBarLayout; VerticalOffset = verticalOffset; }
            public AppBarLayout AppBarLayout { get; }
            public int VerticalOffset { get; }
        }
        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public const int ScrollFlagScroll = 1, ScrollFlagExitUntilCollapsed = 2, ScrollFlagEnterAlways = 4, ScrollFlagEnterAlwaysCollapsed = 8, ScrollFlagSnap = 16;
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public int ScrollFlags { get; set; }
        }
        public class Behavior : CoordinatorLayout.Behavior { }

        public AppBarLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p == null ? null : new LayoutParams(p);
        public AppBarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
        public event EventHandler<OffsetChangedEventArgs> OffsetChanged;
        public bool Expanded { get; private set; } = true;
        /// <summary>
        /// Here this is a settable value that starts at 300, while the real bar computes it from
        /// its scrolling children. SetExpanded also ignores animate and raises OffsetChanged at
        /// once.
        /// </summary>
        public int TotalScrollRange { get; set; } = 300;
        /// <summary>Expands or collapses the bar; raises OffsetChanged with 0 or -TotalScrollRange.</summary>
        public void SetExpanded(bool expanded) => SetExpanded(expanded, false);
        public void SetExpanded(bool expanded, bool animate)
        {
            Expanded = expanded;
            OffsetChanged?.Invoke(this, new OffsetChangedEventArgs(this, expanded ? 0 : -TotalScrollRange));
        }
    }

    public class CollapsingToolbarLayout : FrameLayout
    {
        public CollapsingToolbarLayout(Context context) : base(context) { }
        public CollapsingToolbarLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        public bool TitleEnabled { get; set; } = true;
        /// <summary>
        /// Empty body in this stub; the real CollapsingToolbarLayout applies this text appearance
        /// to its expanded title.
        /// </summary>
        public void SetExpandedTitleTextAppearance(int resId) { }
        public int CollapsedTitleGravity { get; set; }
    }

    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetVisibility(ViewStates visibility) => Visibility = visibility;
    }

    public class BottomNavigationView : FrameLayout
    {
        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        readonly Menu menu;
        public BottomNavigationView(Context context) : this(context, null) { }
        public BottomNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            menu = new Menu(Context);
            // A bottom navigation's items are one exclusive checkable group.
            menu.exclusiveGroups.Add(0);
            var m = attrs?.GetAttributeValue(null, "menu");
            if (m != null) InflateMenu(ResourceTable.ParseReference(m));
        }
        public IMenu Menu => menu;
        public void InflateMenu(int resId)
        {
            new MenuInflater(Context).Inflate(resId, menu);
            if (menu.Size() > 0 && !menu.Items.Any(i => i.IsChecked)) menu.GetItem(0).SetChecked(true);
        }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        public int LabelVisibilityMode { get; set; } = -1;
        public ColorStateList ItemTextColor { get; set; }
        /// <summary>Taps an item: raises NavigationItemSelected and checks the item when the handler accepts it.</summary>
        public bool SelectItem(int itemId)
        {
            var item = menu.FindItem(itemId);
            if (item == null || !item.IsEnabled) return false;
            var e = new NavigationItemSelectedEventArgs(true, item);
            NavigationItemSelected?.Invoke(this, e);
            if (e.Handled) foreach (var i in menu.Items) i.SetChecked(i == item);
            return e.Handled;
        }
    }

    public class TabLayout : HorizontalScrollView
    {

        public sealed class Tab : Java.Lang.Object
        {
            internal TabLayout parent;
            public string Text { get; private set; }
            public Tab SetText(string text) { Text = text; return this; }
            public Android.Views.View CustomView { get; private set; }
            public Tab SetCustomView(Android.Views.View view) { CustomView = view; return this; }
            public int Position => parent?.tabs.IndexOf(this) ?? -1;
            public bool IsSelected => parent != null && parent.SelectedTabPosition == Position;
            /// <summary>Selects the tab as a tap would.</summary>
            public void Select() => parent?.SelectTab(this);
            public override string ToString() => Text;
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) { Tab = tab; }
            public Tab Tab { get; }
        }

        internal readonly List<Tab> tabs = new List<Tab>();
        int selected = -1;
        Android.Support.V4.View.ViewPager pager;

        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public Tab NewTab() => new Tab { parent = this };
        public void AddTab(Tab tab) => AddTab(tab, tabs.Count == 0);
        public void AddTab(Tab tab, bool setSelected)
        {
            tab.parent = this;
            tabs.Add(tab);
            if (setSelected || selected < 0) SelectTab(tab);
        }
        public Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;
        public int SelectedTabPosition => selected;

        internal void SelectTab(Tab tab)
        {
            int index = tabs.IndexOf(tab);
            if (index < 0) return;
            if (index == selected) return;
            selected = index;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
            if (pager != null && pager.CurrentItem != index) pager.CurrentItem = index;
        }

        /// <summary>One tab per page, titled by the adapter; tabs and pages follow each other.</summary>
        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            pager = viewPager;
            if (viewPager == null) return;
            Fill();
            viewPager.AdapterChanged += Fill;
            viewPager.PageSelected += (s, e) => { var t = GetTabAt(e.Position); if (t != null && selected != e.Position) SelectTab(t); };
        }

        void Fill()
        {
            tabs.Clear();
            selected = -1;
            var a = pager.Adapter;
            if (a == null) return;
            for (int i = 0; i < a.Count; i++) tabs.Add(new Tab { parent = this }.SetText(a.GetPageTitle(i)));
            selected = tabs.Count > 0 ? Math.Min(pager.CurrentItem, tabs.Count - 1) : -1;
        }
    }
}
