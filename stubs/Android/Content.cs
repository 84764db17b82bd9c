// Stand-in for Mono.Android's Android.Content and Android.Content.PM namespaces, not the real thing:
// Context resolves resources through ResourceTable, Intent carries its extras in a Bundle, and
// PackageManager answers from the app's AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";

        public virtual Resources Resources => Resources.Instance;
        public virtual Resources.Theme Theme { get; } = new Resources.Theme();
        public virtual string PackageName => AppManifest.Package;
        public virtual PackageManager PackageManager { get; } = new PackageManager();
        public virtual Context ApplicationContext => (Context)Android.App.Application.Current ?? this;
        public virtual Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();

        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        /// <summary>
        /// Any name other than these two gives null in this stub, whereas Android also returns
        /// other system services such as the window or connectivity managers.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case LayoutInflaterService: return LayoutInflater.From(this);
                default: return null;
            }
        }

        public virtual void StartActivity(Intent intent) => DeviceHost.StartActivity(this as Activity, intent, -1, null);
        /// <summary>
        /// Does nothing in this stub, unlike Android, which applies the given theme resource to the
        /// context.
        /// </summary>
        public virtual void SetTheme(int resId) { }
        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// Returns this wrapper itself, unlike Android, where it returns the context being wrapped.
        /// </summary>
        public virtual Context BaseContext => this;
    }

    [Flags]
    public enum ActivityFlags
    {
        ForwardResult = 0x02000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionView = "android.intent.action.VIEW";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// The context argument is ignored here, and Component is a Type rather than the
        /// ComponentName that Mono.Android uses.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(Intent other)
        {
            if (other == null) return;
            Component = other.Component; Action = other.Action; Data = other.Data; Flags = other.Flags;
            if (other.extras != null) extras = new Bundle(other.extras);
        }

        /// <summary>The activity class this intent starts.</summary>
        public Type Component { get; set; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }
        public Bundle Extras => extras;

        Bundle E => extras ??= new Bundle();

        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

        public Intent PutExtra(string name, string value) { E.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { E.PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { E.PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { E.PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, double value) { E.PutDouble(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { E.PutBundle(name, value); return this; }
        public Intent PutExtra(string name, int[] value) { E.PutIntArray(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { E.PutStringArray(name, value); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public Bundle GetBundleExtra(string name) => extras?.GetBundle(name);
        public int[] GetIntArrayExtra(string name) => extras?.GetIntArray(name);

        public override string ToString() => $"Intent {{ {(Component != null ? "cmp=" + Component.FullName : "act=" + Action)}{(Data != null ? " dat=" + Data : "")} }}";
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Cancel();
        void Dismiss();
    }

    public interface IDialogInterfaceOnShowListener : Android.Runtime.IJavaObject
    {
        void OnShow(IDialogInterface dialog);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    /// <summary>What the app's manifest says (package, versionName, application, activities).</summary>
    public static class AppManifest
    {
        static XDocument doc;
        static readonly XNamespace A = "http://schemas.android.com/apk/res/android";

        static XDocument Doc
        {
            get
            {
                if (doc != null) return doc;
                var path = Android.App.Application.ManifestPath;
                doc = path != null && File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("manifest"));
                return doc;
            }
        }

        internal static void Reset() => doc = null;

        public static string Package => (string)Doc.Root.Attribute("package") ?? "welvevo.droid";
        public static string VersionName => (string)Doc.Root.Attribute(A + "versionName") ?? "1.0";
        public static int VersionCode => int.TryParse((string)Doc.Root.Attribute(A + "versionCode"), out var v) ? v : 1;
        public static string ApplicationName => (string)Doc.Root.Element("application")?.Attribute(A + "name");

        /// <summary>The android:name of the activity whose intent filter has the LAUNCHER category, or null.</summary>
        public static string LauncherActivityName =>
            (string)Doc.Root.Element("application")?.Elements("activity")
                .FirstOrDefault(a => a.Descendants("category").Any(c => ((string)c.Attribute(A + "name") ?? "").EndsWith(".LAUNCHER")))
                ?.Attribute(A + "name");
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400, KeyboardHidden = 0x20, Keyboard = 0x10 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
    [Flags]
    public enum PackageInfoFlags { Activities = 1 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Neither argument is checked in this stub: every name gets the app's own manifest
        /// version, whereas Android throws NameNotFoundException for a package that is not
        /// installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            new PackageInfo { PackageName = packageName, VersionName = AppManifest.VersionName, VersionCode = AppManifest.VersionCode };
        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);
    }
}

namespace Android.Content.Res
{
    public class AssetManager : Java.Lang.Object
    {
        /// <summary>The app's Assets folder (beside Resources by default).</summary>
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public string Path => System.Uri.TryCreate(text, UriKind.Absolute, out var u) ? u.AbsolutePath : text;
        public override string ToString() => text;
    }
}
