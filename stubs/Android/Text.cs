// Stand-in for Mono.Android's Android.Text namespaces (Text, Text.Style, Text.Util, Text.Method), not the real
// thing: spannable strings keep their text and spans; Linkify marks web URLs with URLSpans.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        NumberFlagSigned = 4096, NumberFlagDecimal = 8192,
        TextFlagCapSentences = 16384, TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288,
        TextVariationEmailAddress = 32, TextVariationPassword = 128, TextVariationUri = 16,
        DatetimeVariationNormal = 0, DatetimeVariationDate = 16, DatetimeVariationTime = 32,
    }

    [Flags]
    public enum SpanTypes { ExclusiveExclusive = 33, ExclusiveInclusive = 34, InclusiveExclusive = 17, InclusiveInclusive = 18 }

    public interface ISpanned : Java.Lang.ICharSequence
    {
        int GetSpanStart(Java.Lang.Object tag);
        int GetSpanEnd(Java.Lang.Object tag);
        Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type);
    }
    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
        void RemoveSpan(Java.Lang.Object what);
    }
    public interface IEditable : ISpannable { }

    public interface ITextWatcher : Android.Runtime.IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface IInputFilter : Android.Runtime.IJavaObject { }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public class SpannableString : Java.Lang.Object, ISpannable
    {
        readonly string text;
        internal readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();
        public SpannableString(string source) { text = source ?? ""; }
        public SpannableString(Java.Lang.ICharSequence source) { text = source?.ToString() ?? ""; }
        public int Length() => text.Length;
        public override string ToString() => text;
        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => text.GetEnumerator();
        /// <summary>
        /// No range check is made on start and end, whereas Android's SpannableString throws
        /// IndexOutOfBoundsException when they fall outside the text or end comes before start.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { RemoveSpan(what); spans.Add((what, start, end, flags)); }
        public void RemoveSpan(Java.Lang.Object what) => spans.RemoveAll(s => ReferenceEquals(s.What, what));
        public int GetSpanStart(Java.Lang.Object tag) => spans.Where(s => ReferenceEquals(s.What, tag)).Select(s => s.Start).DefaultIfEmpty(-1).First();
        public int GetSpanEnd(Java.Lang.Object tag) => spans.Where(s => ReferenceEquals(s.What, tag)).Select(s => s.End).DefaultIfEmpty(-1).First();
        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class type) =>
            spans.Where(s => s.Start < end && s.End > start || s.Start == start).Select(s => s.What).Where(w => type == null || type.Type.IsInstanceOfType(w)).ToArray();
    }

    /// <summary>
    /// This stub keeps its text fixed and has no editing methods, unlike Android's
    /// SpannableStringBuilder, which is mutable and supports Append, Insert, Replace and Delete.
    /// </summary>
    public class SpannableStringBuilder : SpannableString, IEditable
    {
        public SpannableStringBuilder(string text) : base(text) { }
        public SpannableStringBuilder(Java.Lang.ICharSequence text) : base(text) { }
    }

    public static class TextUtils
    {
        public enum TruncateAt { Start, Middle, End, Marquee }
        public static bool IsEmpty(string str) => string.IsNullOrEmpty(str);
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object { }

    public class ForegroundColorSpan : CharacterStyle
    {
        public ForegroundColorSpan(Android.Graphics.Color color) { ForegroundColor = color.ToArgb(); }
        public int ForegroundColor { get; }
    }

    public class UnderlineSpan : CharacterStyle { }

    public abstract class ClickableSpan : CharacterStyle
    {
        public abstract void OnClick(Android.Views.View widget);
    }

    public class URLSpan : ClickableSpan
    {
        public URLSpan(string url) { URL = url; }
        public string URL { get; }
        /// <summary>Opening a link is left to the app's override (the base opens nothing here).</summary>
        public override void OnClick(Android.Views.View widget) { }
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions { WebUrls = 1, EmailAddresses = 2, PhoneNumbers = 4, All = 15 }

    public static class Linkify
    {
        static readonly Regex web = new Regex(@"\b((https?://)|(www\.))[^\s<>""]+|\b[a-z0-9][a-z0-9-]*(\.[a-z0-9-]+)*\.(com|org|net|edu|gov|io|info|biz|co|us|uk)\b(/[^\s<>""]*)?", RegexOptions.IgnoreCase);

        /// <summary>Adds a URLSpan over each web address in the text; returns whether any was found.</summary>
        public static bool AddLinks(ISpannable text, MatchOptions mask)
        {
            // Only the WebUrls bit is honoured here, and the EmailAddresses and PhoneNumbers bits
            // are ignored, whereas Android's Linkify links those too. Android also removes
            // existing URLSpans before adding new ones, which this stub does not. Each pass makes
            // new URLSpan objects, so calling it twice leaves two spans over each address.
            if ((mask & MatchOptions.WebUrls) == 0) return false;
            bool any = false;
            foreach (Match m in web.Matches(text.ToString()))
            {
                var url = m.Value.TrimEnd('.', ',', ';', ':', ')');
                if (!url.StartsWith("http", StringComparison.OrdinalIgnoreCase)) url = "http://" + url;
                text.SetSpan(new Android.Text.Style.URLSpan(url), m.Index, m.Index + m.Value.TrimEnd('.', ',', ';', ':', ')').Length, SpanTypes.ExclusiveExclusive);
                any = true;
            }
            return any;
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        LinkMovementMethod() { }
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }
}

// Namespaces the app imports without using a type from them: each holds one placeholder so the imports resolve.
namespace Android.Provider { /// <summary>Placeholder for the imported namespace.</summary>
    public static class Settings { } }
namespace Android.Preferences { /// <summary>Placeholder for the imported namespace.</summary>
    public static class PreferenceManager { } }
namespace Android.Views.Animations { /// <summary>Placeholder for the imported namespace.</summary>
    public class Animation : Java.Lang.Object { } }
namespace Android.Nfc { /// <summary>Placeholder for the imported namespace.</summary>
    public class NfcAdapter : Java.Lang.Object { } }
namespace Android.Icu.Util { /// <summary>Placeholder for the imported namespace.</summary>
    public class Calendar : Java.Lang.Object { } }
namespace Android.Service.QuickSettings { /// <summary>Placeholder for the imported namespace.</summary>
    public class Tile : Java.Lang.Object { } }
namespace Android.Gms.Common.Apis { /// <summary>Placeholder for the imported namespace (Google Play services).</summary>
    public class ApiException : Java.Lang.Exception { } }
namespace Android.Gms.Location { /// <summary>Placeholder for the imported namespace (Google Play services).</summary>
    public class LocationServices : Java.Lang.Object { } }
namespace Android.Locations { /// <summary>Placeholder for the imported namespace.</summary>
    public class Geocoder : Java.Lang.Object { } }
