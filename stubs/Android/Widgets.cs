// Stand-in for Mono.Android's Android.Widget namespace, not the real thing: widgets keep their state
// (text, checked, selection, adapter) and raise their events when the device changes it (setting Text raises
// TextChanged, SetSelection raises ItemSelected, PerformClick on a CheckBox toggles it and raises CheckedChange).
// Adapter views make and bind one view per item and keep them as children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Widgets keep their state in fields and properties and raise their C# events straight from
    /// the setters. TextView.ChangeText raises the text events and calls any ITextWatcher, then
    /// OnTextSet, which EditText uses to move the cursor and AutoCompleteTextView uses to filter
    /// its adapter. Adapter views call Rebuild to make their children through the adapter when the
    /// adapter is set and when their registered DataSetObserver reports a change. Spinners then
    /// defer the first ItemSelected through DeviceHost.Post. A RadioButton that becomes checked
    /// tells its RadioGroup, which unchecks the other RadioButtons it finds. SearchCore adds a text
    /// box and a close button to a SearchView.
    /// </summary>
    public enum Orientation { Horizontal = 0, Vertical = 1 }
    public enum ToastLength { Short = 0, Long = 1 }
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }
    public enum TranscriptMode { Disabled = 0, Normal = 1, AlwaysScroll = 2 }
    public enum LayoutRules
    {
        LeftOf = 0, RightOf = 1, Above = 2, Below = 3, AlignBaseline = 4, AlignLeft = 5, AlignTop = 6, AlignRight = 7,
        AlignBottom = 8, AlignParentLeft = 9, AlignParentTop = 10, AlignParentRight = 11, AlignParentBottom = 12,
        CenterInParent = 13, CenterHorizontal = 14, CenterVertical = 15, StartOf = 16, EndOf = 17,
        AlignStart = 18, AlignEnd = 19, AlignParentStart = 20, AlignParentEnd = 21,
    }

    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration) { Text = text; Duration = duration; }
        public string Text { get; }
        public ToastLength Duration { get; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.GetString(resId), duration);
        public static Toast MakeText(Context context, Java.Lang.ICharSequence text, ToastLength duration) => new Toast(text?.ToString(), duration);
        /// <summary>
        /// Nothing is drawn in this stub: the text is only handed to DeviceHost.AddToast, whereas
        /// Android queues the toast and shows it on screen.
        /// </summary>
        public void Show() => Android.App.DeviceHost.AddToast(Text);
    }

    // ---------------------------------------------------------------- text

    public class TextView : View
    {
        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(Android.Views.InputMethods.ImeAction actionId) { ActionId = actionId; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
            public bool Handled { get; set; } = true;
        }

        string text = "";
        Java.Lang.ICharSequence formatted;
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs == null) return;
            var t = attrs.GetAttributeValue(null, "text");
            if (t != null) text = ResourceTable.Resolve(t) ?? "";
            var h = attrs.GetAttributeValue(null, "hint");
            if (h != null) Hint = ResourceTable.Resolve(h);
            var it = attrs.GetAttributeValue(null, "inputType");
            if (it != null) InputType = ParseInputType(it);
        }

        /// <summary>The text. Setting it raises BeforeTextChanged, TextChanged and AfterTextChanged.</summary>
        public virtual string Text
        {
            get => text;
            set => ChangeText(value ?? "", null);
        }
        public Java.Lang.ICharSequence TextFormatted
        {
            get => formatted ?? new Java.Lang.String(text);
            set => ChangeText(value?.ToString() ?? "", value);
        }
        void ChangeText(string value, Java.Lang.ICharSequence spans)
        {
            var old = text;
            formatted = spans;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(old, 0, old.Length, value.Length));
            foreach (var w in watchers.ToList()) w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, value.Length);
            text = value;
            OnTextSet();
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            foreach (var w in watchers.ToList()) w.OnTextChanged(new Java.Lang.String(value), 0, old.Length, value.Length);
            var editable = new SpannableStringBuilder(value);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
            foreach (var w in watchers.ToList()) w.AfterTextChanged(editable);
        }
        internal virtual void OnTextSet() { }

        public void SetText(string text, BufferType type) => Text = text;
        public void SetText(Java.Lang.ICharSequence text, BufferType type) => TextFormatted = text;
        public int Length() => text.Length;

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;
        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        /// <summary>The keyboard's action key (Done, Search ...) as the user would press it.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction action)
        {
            if (EditorAction == null) return false;
            var e = new EditorActionEventArgs(action);
            EditorAction(this, e);
            return e.Handled;
        }

        public virtual string Hint { get; set; }
        string error;
        /// <summary>The error shown on the field (null when none).</summary>
        public string Error { get => error; set => error = value; }
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        /// <summary>The text colour last set (ARGB).</summary>
        public int CurrentTextColor { get; private set; } = Color.Black.ToArgb();
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        /// <summary>
        /// Only the list's default colour is kept in this stub, whereas Android uses the colour
        /// that matches the view's current state (pressed, disabled and so on).
        /// </summary>
        public void SetTextColor(ColorStateList colors) { if (colors != null) CurrentTextColor = colors.DefaultColor; }
        public float TextSize { get; set; } = 14f;
        public Typeface Typeface { get; set; }
        /// <summary>
        /// The style argument is ignored in this stub, whereas Android picks or synthesizes the
        /// bold or italic variant of tf for it.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf;
        public GravityFlags Gravity { get; set; }
        public void SetSingleLine(bool singleLine) { }
        public void SetCursorVisible(bool visible) { }
        /// <summary>
        /// Empty in this stub, and so is the overload below: Android applies the style's text
        /// colour, size and typeface, but CurrentTextColor and TextSize are left unchanged here.
        /// </summary>
        public void SetTextAppearance(int resId) { }
        public void SetTextAppearance(Android.Content.Context context, int resId) { }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }
        public bool LinksClickable { get; set; }
        public int CompoundDrawablePadding { get; set; }
        /// <summary>The compound drawables (left, top, right, bottom) last set.</summary>
        Drawable[] compound = new Drawable[4];
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => compound = new[] { left, top, right, bottom };
        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom) =>
            compound = new[] { left, top, right, bottom }.Select(r => r == 0 ? null : new Drawable { ResourceId = r }).ToArray();
        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom) => compound = new[] { left, top, right, bottom };
        public Drawable[] GetCompoundDrawables() => (Drawable[])compound.Clone();

        static InputTypes ParseInputType(string s)
        {
            InputTypes r = 0;
            foreach (var p in s.Split('|'))
                switch (p.Trim())
                {
                    case "number": r |= InputTypes.ClassNumber; break;
                    case "numberDecimal": r |= InputTypes.ClassNumber | InputTypes.NumberFlagDecimal; break;
                    case "phone": r |= InputTypes.ClassPhone; break;
                    case "textPassword": r |= InputTypes.ClassText | InputTypes.TextVariationPassword; break;
                    case "textMultiLine": r |= InputTypes.ClassText | InputTypes.TextFlagMultiLine; break;
                    case "date": r |= InputTypes.ClassDatetime | InputTypes.DatetimeVariationDate; break;
                    case "time": r |= InputTypes.ClassDatetime | InputTypes.DatetimeVariationTime; break;
                    case "none": break;
                    // Any other name, such as textEmailAddress or textUri, gives plain ClassText
                    // in this stub, whereas Android also adds that name's variation flag.
                    default: r |= InputTypes.ClassText; break;
                }
            return r;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }
        /// <summary>
        /// An index above the length is clamped here ("abc" with 10 gives 3,3), a negative index is
        /// kept, and the two-argument overload stores any start and stop; Android throws
        /// IndexOutOfBoundsException for positions outside 0..length.
        /// </summary>
        public void SetSelection(int index) { SelectionStart = SelectionEnd = Math.Min(index, Length()); }
        public void SetSelection(int start, int stop) { SelectionStart = start; SelectionEnd = stop; }
        public void SetRawInputType(InputTypes type) => InputType = type;
        /// <summary>
        /// Setting the text moves the cursor to the end in this stub ("abc" gives 3,3), whereas
        /// Android's setText leaves an EditText's cursor at 0.
        /// </summary>
        internal override void OnTextSet() { SelectionStart = SelectionEnd = Length(); }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public abstract class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        bool isChecked;
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs?.GetAttributeValue(null, "checked") is string c) isChecked = ResourceTable.Resolve(c) == "true";
        }

        /// <summary>Checked state; changing it raises CheckedChange.</summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                OnCheckedSet(value);
            }
        }
        internal virtual void OnCheckedSet(bool value) { }
        public virtual void Toggle() => Checked = !Checked;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal override bool OnPerformClick() { Toggle(); return true; }
        public Drawable ButtonDrawable { get; private set; }
        public void SetButtonDrawable(int resId) => ButtonDrawable = resId == 0 ? null : new Drawable { ResourceId = resId };
        public void SetButtonDrawable(Drawable drawable) => ButtonDrawable = drawable;
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
        internal override void OnCheckedSet(bool value) { if (value) (ParentGroup as RadioGroup)?.ChildChecked(this); }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ColorStateList ThumbTintList { get; set; }
    }

    public class RadioGroup : LinearLayout
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId) { Group = group; CheckedId = checkedId; }
            public RadioGroup Group { get; }
            public int CheckedId { get; }
        }

        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int CheckedRadioButtonId { get; private set; } = -1;
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void Check(int id)
        {
            var b = FindViewById<RadioButton>(id);
            // Check(-1) here only sets CheckedRadioButtonId to -1 and raises CheckedChange, and
            // the checked button stays checked; Android's Check(-1) also unchecks it and clears
            // the group.
            if (b != null) b.Checked = true; else SetChecked(id);
        }
        internal void ChildChecked(RadioButton button)
        {
            foreach (var b in Android.App.DeviceHost.Views(this).OfType<RadioButton>()) if (b != button) b.Checked = false;
            SetChecked(button.Id);
        }
        void SetChecked(int id)
        {
            if (CheckedRadioButtonId == id) return;
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
        }
        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            if (child is RadioButton r && r.Checked) ChildChecked(r);
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var src = attrs?.GetAttributeValue(null, "src") ?? attrs?.GetAttributeValue(null, "srcCompat");
            if (src != null && src.StartsWith("@")) ImageResource = ResourceTable.ParseReference(src);
        }
        /// <summary>The image resource id last set (0 when the image came from a drawable or bitmap).</summary>
        public int ImageResource { get; private set; }
        public Drawable Drawable { get; private set; }
        public Bitmap ImageBitmap { get; private set; }
        public void SetImageResource(int resId) { ImageResource = resId; Drawable = new Drawable { ResourceId = resId }; ImageBitmap = null; }
        public virtual void SetImageDrawable(Drawable drawable) { Drawable = drawable; ImageResource = drawable?.ResourceId ?? 0; ImageBitmap = null; }
        public enum ScaleType { Center, CenterCrop, CenterInside, FitCenter, FitEnd, FitStart, FitXy, Matrix }
        /// <summary>
        /// Empty in this stub: the scale type is not kept, whereas Android changes how the image is
        /// scaled.
        /// </summary>
        public void SetScaleType(ScaleType scaleType) { }
        public void SetImageBitmap(Bitmap bm) { ImageBitmap = bm; Drawable = bm == null ? null : new BitmapDrawable(bm); ImageResource = 0; }
        public ColorStateList ImageTintList { get; set; }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public bool Indeterminate { get; set; } = true;
    }

    public class NumberPicker : LinearLayout
    {
        int value;
        public NumberPicker(Context context) : base(context) { }
        public NumberPicker(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public void SetDisplayedValues(string[] values) => displayed = values;
        string[] displayed;
        /// <summary>
        /// The value is stored as given in this stub, so Value = 50 with MaxValue 10 reads back 50;
        /// Android keeps it within MinValue..MaxValue, clamping or wrapping it.
        /// </summary>
        public int Value { get => value; set => this.value = value; }
    }

    // ---------------------------------------------------------------- layouts

    public class LinearLayout : ViewGroup
    {
        public const int Horizontal = 0, Vertical = 1;
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public float Weight { get; set; }
            public GravityFlags Gravity { get; set; }
        }

        public LinearLayout(Context context) : base(context) { }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p == null ? null : new LayoutParams(p);
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            if (attrs?.GetAttributeValue(null, "orientation") == "vertical") Orientation = Orientation.Vertical;
        }
        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; set; }
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            readonly Dictionary<LayoutRules, int> rules = new Dictionary<LayoutRules, int>();
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public void AddRule(LayoutRules verb) => rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => rules[verb] = subject;
            public int[] GetRules() => Enum.GetValues(typeof(LayoutRules)).Cast<LayoutRules>().Select(r => rules.TryGetValue(r, out var v) ? v : 0).ToArray();
        }

        public RelativeLayout(Context context) : base(context) { }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p == null ? null : new LayoutParams(p);
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public GravityFlags Gravity { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public LayoutParams(ViewGroup.LayoutParams source) : base(source) { }
            public GravityFlags Gravity { get; set; }
        }

        public FrameLayout(Context context) : base(context) { }
        protected internal override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => p == null ? null : new LayoutParams(p);
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TableLayout : LinearLayout
    {
        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height, weight) { }
        }
        public TableLayout(Context context) : base(context) { Orientation = Orientation.Vertical; }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { Orientation = Orientation.Vertical; }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    // ---------------------------------------------------------------- adapters

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        int GetItemViewType(int position);
        bool HasStableIds { get; }
        bool IsEmpty { get; }
        void RegisterDataSetObserver(Android.Database.DataSetObserver observer);
        void UnregisterDataSetObserver(Android.Database.DataSetObserver observer);
    }
    public interface IListAdapter : IAdapter { bool IsEnabled(int position); }
    public interface ISpinnerAdapter : IAdapter { View GetDropDownView(int position, View convertView, ViewGroup parent); }
    public interface IFilterable : Android.Runtime.IJavaObject { Filter Filter { get; } }

    public abstract class Filter : Java.Lang.Object
    {
        public abstract void InvokeFilter(string constraint);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<Android.Database.DataSetObserver> observers = new List<Android.Database.DataSetObserver>();
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual bool IsEnabled(int position) => true;
        public void RegisterDataSetObserver(Android.Database.DataSetObserver observer) { if (!observers.Contains(observer)) observers.Add(observer); }
        public void UnregisterDataSetObserver(Android.Database.DataSetObserver observer) => observers.Remove(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in observers.ToList()) o.OnChanged(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        protected BaseAdapter() { }
        public abstract T this[int position] { get; }
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(this[position]);
    }

    public class ArrayAdapter : BaseAdapter, IFilterable
    {
        internal List<object> original;
        internal List<object> objects;
        readonly Context context;
        readonly int resource, dropDownResource, textViewResourceId;
        int dropDown;

        public ArrayAdapter(Context context, int resource) : this(context, resource, 0, new List<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : this(context, resource, textViewResourceId, new List<object>()) { }
        internal ArrayAdapter(Context context, int resource, int textViewResourceId, IEnumerable<object> items)
        {
            this.context = context; this.resource = resource; this.textViewResourceId = textViewResourceId;
            dropDownResource = resource;
            original = items.ToList(); objects = original.ToList();
        }

        public Context Context => context;
        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => Java.Lang.Object.Wrap(objects[position]);
        public override long GetItemId(int position) => position;
        public void SetDropDownViewResource(int resource) => dropDown = resource;
        /// <summary>
        /// Each read gives a new filter, and its InvokeFilter filters at once on the calling
        /// thread; Android's filter runs on a background thread and publishes its result later.
        /// </summary>
        public Filter Filter => new PrefixFilter(this);


        /// <summary>Keeps the items whose text, or a word of it, starts with the prefix (case-insensitive); null or "" keeps all.</summary>
        internal void ApplyFilter(string prefix)
        {
            if (string.IsNullOrEmpty(prefix)) objects = original.ToList();
            else
            {
                var p = prefix.ToLowerInvariant();
                objects = original.Where(o =>
                {
                    var s = (o?.ToString() ?? "").ToLowerInvariant();
                    return s.StartsWith(p) || s.Split(' ').Any(w => w.StartsWith(p));
                }).ToList();
            }
            NotifyDataSetChanged();
        }

        sealed class PrefixFilter : Filter
        {
            readonly ArrayAdapter a;
            public PrefixFilter(ArrayAdapter a) { this.a = a; }
            public override void InvokeFilter(string constraint) => a.ApplyFilter(constraint);
        }

        /// <summary>
        /// convertView is ignored in this stub, so every call makes a new row view, whereas
        /// Android's ArrayAdapter reuses convertView when one is given.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => MakeView(position, resource);
        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => MakeView(position, dropDown != 0 ? dropDown : dropDownResource);

        View MakeView(int position, int layout)
        {
            View view;
            TextView text;
            // A framework layout id gives a bare TextView with id Text1 in this stub, whereas
            // Android inflates that framework layout.
            if (layout == 0 || Android.Resource.Layout.IsFramework(layout))
                view = text = new TextView(context) { Id = Android.Resource.Id.Text1 };
            else
            {
                view = LayoutInflater.From(context).Inflate(layout, null, false);
                // With textViewResourceId 0 and a root that is not a TextView, the first TextView
                // found in the row is used here; Android's ArrayAdapter throws
                // IllegalStateException in that case.
                text = textViewResourceId != 0 ? view.FindViewById<TextView>(textViewResourceId) : view as TextView ?? Android.App.DeviceHost.Views(view).OfType<TextView>().FirstOrDefault();
            }
            if (text != null) text.Text = objects[position]?.ToString() ?? "";
            return view;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId) : base(context, textViewResourceId, 0, new List<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId) : base(context, resource, textViewResourceId, new List<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, 0, objects.Cast<object>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, 0, objects.Cast<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects) : base(context, resource, textViewResourceId, objects.Cast<object>()) { }
        public ArrayAdapter(Context context, int resource, int textViewResourceId, T[] objects) : base(context, resource, textViewResourceId, objects.Cast<object>()) { }
        public int GetPosition(T item) => objects.IndexOf(item);
    }

    // ---------------------------------------------------------------- adapter views

    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        internal abstract IAdapter RawAdapter { get; }
        public int Count => RawAdapter?.Count ?? 0;
        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter == null || position < 0 || position >= Count ? null : RawAdapter.GetItem(position);
        internal long GetItemIdAtPosition(int position) => RawAdapter == null || position < 0 || position >= Count ? long.MinValue : RawAdapter.GetItemId(position);
        public View EmptyView { get; set; }

        int selected = -1;
        public virtual int SelectedItemPosition => selected;
        public virtual Java.Lang.Object SelectedItem => GetItemAtPosition(selected);

        /// <summary>Selects a position and raises ItemSelected when it changed.</summary>
        public virtual void SetSelection(int position)
        {
            if (position < 0 || position >= Count) return;
            if (selected == position) return;
            selected = position;
            OnSelected();
            // While a new adapter's ItemSelected is pending, that one event reports this selection (as on a device).
            if (!raisePending) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(position), position, GetItemIdAtPosition(position)));
        }
        internal bool raisePending;
        internal virtual void OnSelected() { }
        /// <summary>Raises ItemSelected for the item selected now (a selection made right after the adapter was set is kept).</summary>
        internal void RaiseSelected()
        {
            if (selected >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(selected), selected, GetItemIdAtPosition(selected)));
        }
        internal void ResetSelection(bool raise)
        {
            selected = Count > 0 ? 0 : -1;
            if (!raise) return;
            if (selected >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), 0, GetItemIdAtPosition(0)));
        }

        /// <summary>Taps item N: raises ItemClick (and the item click listener).</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            bool handled = false;
            if (ItemClick != null) { ItemClick(this, new ItemClickEventArgs(this, view, position, id)); handled = true; }
            return handled;
        }
        /// <summary>Taps item N (the row view that the adapter made for it).</summary>
        public bool PerformItemClick(int position) => PerformItemClick(GetChildAt(position), position, GetItemIdAtPosition(position));

        /// <summary>Makes one child view per item (through the adapter).</summary>
        internal void Rebuild()
        {
            RemoveAllViews();
            var a = RawAdapter;
            if (a == null) { UpdateEmpty(); return; }
            for (int i = 0; i < a.Count; i++)
            {
                var v = MakeItemView(a, i) ?? new View(Context);
                (v.ParentGroup)?.RemoveView(v);
                base.AddView(v, -1);
            }
            UpdateEmpty();
        }
        internal virtual View MakeItemView(IAdapter a, int position) => a.GetView(position, null, this);
        void UpdateEmpty() { if (EmptyView != null) EmptyView.Visibility = Count == 0 ? ViewStates.Visible : ViewStates.Gone; }

        internal sealed class Observer : Android.Database.DataSetObserver
        {
            readonly AdapterView view;
            public Observer(AdapterView view) { this.view = view; }
            public override void OnChanged() => view.OnDataChanged();
        }
        internal virtual void OnDataChanged() => Rebuild();
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        T adapter;
        Observer observer;
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        internal override IAdapter RawAdapter => adapter;
        /// <summary>Setting the adapter makes the item views.</summary>
        public virtual T Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null && observer != null) adapter.UnregisterDataSetObserver(observer);
                adapter = value;
                if (adapter != null) adapter.RegisterDataSetObserver(observer ??= new Observer(this));
                Rebuild();
                OnAdapterSet();
            }
        }
        internal virtual void OnAdapterSet() { }
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        readonly HashSet<int> checkedPositions = new HashSet<int>();
        protected AbsListView(Context context) : base(context) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ChoiceMode ChoiceMode { get; set; }
        public TranscriptMode TranscriptMode { get; set; }
        public bool StackFromBottom { get; set; }
        public void SetItemChecked(int position, bool value)
        {
            // In this stub, positions are recorded even when ChoiceMode is None, which Android
            // ignores. In single mode the set is cleared even when value is false: with 1 checked,
            // SetItemChecked(2, false) unchecks 1 here, whereas Android leaves 1 checked.
            if (ChoiceMode == ChoiceMode.Single) checkedPositions.Clear();
            if (value) checkedPositions.Add(position); else checkedPositions.Remove(position);
        }
        public bool IsItemChecked(int position) => checkedPositions.Contains(position);
        /// <summary>All rows are "on screen" in the stand-in.</summary>
        public int FirstVisiblePosition => Count == 0 ? -1 : 0;
        public int LastVisiblePosition => Count - 1;
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetSelector(int resID) { }
        public void SetAdapter(IListAdapter adapter) => Adapter = adapter;
        public override void SetSelection(int position) { if (position >= 0 && position < Count) base.SetSelection(position); }
        /// <summary>Tapping a row also checks it in single/multiple choice mode.</summary>
        public new bool PerformItemClick(int position)
        {
            if (ChoiceMode == ChoiceMode.Single) SetItemChecked(position, true);
            else if (ChoiceMode == ChoiceMode.Multiple) SetItemChecked(position, !IsItemChecked(position));
            return base.PerformItemClick(position);
        }
    }

    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context) : base(context) { }
        protected AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            var entries = ResourceTable.GetStringArray(attrs?.GetAttributeValue(null, "entries"));
            if (entries != null) Adapter = new ArrayAdapter<string>(context, 0, entries);
        }
        /// <summary>As on a device, a new adapter selects its first item and ItemSelected follows after the current work.</summary>
        internal override void OnAdapterSet()
        {
            ResetSelection(false);
            raisePending = true;
            Android.App.DeviceHost.Post(() => { raisePending = false; if (Count > 0) RaiseSelected(); });
        }
        internal override View MakeItemView(IAdapter a, int position) => ((ISpinnerAdapter)a).GetDropDownView(position, null, this);
        internal override void OnDataChanged()
        {
            Rebuild();
            if (SelectedItemPosition >= Count) ResetSelection(true);
        }
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetSelection(int position, bool animate) => SetSelection(position);
        public Drawable PopupBackground { get; private set; }
        public void SetPopupBackgroundDrawable(Drawable background) => PopupBackground = background;
    }

    public class AutoCompleteTextView : EditText
    {
        IListAdapter adapter;
        Android.Database.DataSetObserver observer;
        readonly List<View> rows = new List<View>();
        bool showing;

        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public IListAdapter Adapter { get => adapter; set => SetAdapter(value); }
        public void SetAdapter<T>(T adapter) where T : IListAdapter, IFilterable => SetAdapter((IListAdapter)adapter);
        void SetAdapter(IListAdapter adapter)
        {
            if (this.adapter != null && observer != null) this.adapter.UnregisterDataSetObserver(observer);
            this.adapter = adapter;
            adapter?.RegisterDataSetObserver(observer ??= new RowsObserver(this));
            MakeRows();
        }
        public int Threshold { get; set; } = 2;
        public int DropDownHeight { get; set; }
        public void ShowDropDown() { showing = true; MakeRows(); }
        public void DismissDropDown() => showing = false;
        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        /// <summary>Typing filters the adapter by the text (from Threshold characters on).</summary>
        internal override void OnTextSet()
        {
            base.OnTextSet();
            if (suppressFilter || adapter == null) return;
            if (Text.Length >= Math.Max(1, Threshold)) { (adapter as IFilterable)?.Filter.InvokeFilter(Text); showing = true; }
            else showing = false;
        }
        bool suppressFilter;

        /// <summary>Taps drop-down item N: the text becomes the item's, and ItemClick is raised.</summary>
        public void SelectDropDownItem(int position)
        {
            if (adapter == null || position < 0 || position >= adapter.Count) return;
            suppressFilter = true;
            try { Text = adapter.GetItem(position)?.ToString() ?? ""; } finally { suppressFilter = false; }
            showing = false;
            var view = position < rows.Count ? rows[position] : null;
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, view, position, adapter.GetItemId(position)));
        }

        void MakeRows()
        {
            rows.Clear();
            if (adapter == null) return;
            for (int i = 0; i < adapter.Count; i++) rows.Add(adapter.GetView(i, null, null));
        }

        sealed class RowsObserver : Android.Database.DataSetObserver
        {
            readonly AutoCompleteTextView v;
            public RowsObserver(AutoCompleteTextView v) { this.v = v; }
            public override void OnChanged() => v.MakeRows();
        }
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

        readonly SearchCore core;
        public SearchView(Context context) : this(context, null) { }
        public SearchView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            core = new SearchCore(this, attrs);
            core.Changed = t => { var e = new QueryTextChangeEventArgs(false, t); QueryTextChange?.Invoke(this, e); return e.Handled; };
            core.Submitted = t => { var e = new QueryTextSubmitEventArgs(false, t); QueryTextSubmit?.Invoke(this, e); return e.Handled; };
            core.Closed = () => Close?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler Close;
        public string Query => core.Query;
        public void SetQuery(string query, bool submit) => core.SetQuery(query, submit);
        public string QueryHint { get => core.Hint; set => core.Hint = value; }
        public bool Iconified { get => core.Iconified; set => core.Iconified = value; }
        public void OnActionViewExpanded() => core.Iconified = false;
    }

    /// <summary>The shared work of the two SearchViews: a query text field, submit and close.</summary>
    internal sealed class SearchCore
    {
        readonly ViewGroup owner;
        internal readonly EditText box;
        public Func<string, bool> Changed, Submitted;
        public Action Closed;
        public SearchCore(ViewGroup owner, IAttributeSet attrs)
        {
            this.owner = owner;
            box = owner is Android.Support.V7.Widget.SearchView ? new Android.Support.V7.Widget.SearchView.SearchAutoComplete(owner.Context) : new EditText(owner.Context);
            box.Id = ResourceTable.GetId("id", "search_src_text");
            box.TextChanged += (s, e) => Changed?.Invoke(box.Text);
            box.EditorAction += (s, e) => Submitted?.Invoke(box.Text);
            owner.AddView(box);
            // The close ("x") button a SearchView lays beside its text: it clears the query.
            var close = new ImageView(owner.Context) { Id = ResourceTable.GetId("id", "search_close_btn") };
            close.Click += (s, e) => box.Text = "";
            owner.AddView(close);
            var hint = attrs?.GetAttributeValue(null, "queryHint");
            if (hint != null) Hint = ResourceTable.Resolve(hint);
            Iconified = attrs?.GetAttributeValue(null, "iconifiedByDefault") != "false";
        }
        public string Query => box.Text;
        public string Hint { get => box.Hint; set => box.Hint = value; }
        public bool Iconified { get; set; }
        public void SetQuery(string query, bool submit)
        {
            box.Text = query ?? "";
            if (submit && !string.IsNullOrEmpty(box.Text)) Submitted?.Invoke(box.Text);
        }
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
    }
}

namespace Android.Webkit
{
    public static class URLUtil
    {
        public static bool IsValidUrl(string url) =>
            !string.IsNullOrEmpty(url) && System.Uri.TryCreate(url, UriKind.Absolute, out var u) && u.Scheme.Length > 0 &&
            (url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("file://") || url.StartsWith("about:") || url.StartsWith("data:") || url.StartsWith("javascript:") || url.StartsWith("content:"));
    }
}

namespace Android
{
    /// <summary>The framework's own resource ids (android.R).</summary>
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
            public const int Text1 = 16908308;
            public const int Content = 16908290;
        }
        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleListItemSingleChoice = 17367055;
            public const int SimpleSpinnerItem = 17367048;
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleDropDownItem1Line = 17367050;
            public const int SelectDialogItem = 17367057;
            internal static bool IsFramework(int id) => id >= 17367040 && id < 17367100;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string CallPhone = "android.permission.CALL_PHONE";
        }
    }
}
