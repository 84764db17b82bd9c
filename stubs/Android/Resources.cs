// Stand-in for Mono.Android's resource system (Android.Content.Res), not the real thing.
//
// REGISTRATION (call once, before starting an activity):
//     Android.App.Application.RegisterResources(typeof(WelveVo.Droid.Resource), resourceFolder);
// resourceClass is the app's generated Resource class (nested classes Id, Layout, String, Color, Dimension,
// Drawable, Menu, Mipmap, Style, Attribute, Array holding `public const int` fields); resourceFolder is the
// app's Resources folder (layout/, menu/, values/ ...), by default "Resources" beside the app's binaries.
// The manifest (package, versionName, activities) is read from Application.ManifestPath, by default
// AndroidManifest.xml or Properties/AndroidManifest.xml beside the binaries.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    /// <summary>Maps resource ids to names through the app's Resource class, and reads the values files.</summary>
    public static class ResourceTable
    {
        static readonly Dictionary<string, Dictionary<string, int>> byName = new Dictionary<string, Dictionary<string, int>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<int, (string Kind, string Name)> byId = new Dictionary<int, (string, string)>();
        static readonly Dictionary<string, Dictionary<string, XElement>> values = new Dictionary<string, Dictionary<string, XElement>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, XDocument> xmlCache = new Dictionary<string, XDocument>();
        static int nextSyntheticId = 0x7f3f0000;
        static string folder;

        /// <summary>The app's Resources folder (layout/, menu/, values/ ...).</summary>
        public static string ResourceFolder
        {
            get => folder ??= System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
            set { folder = value; values.Clear(); xmlCache.Clear(); }
        }

        public static Type ResourceClass { get; private set; }

        // Xamarin's nested class names and the resource kinds (as in "@string/x") they hold.
        static readonly Dictionary<string, string> kinds = new Dictionary<string, string>
        {
            ["Id"] = "id", ["Layout"] = "layout", ["String"] = "string", ["Color"] = "color", ["Dimension"] = "dimen",
            ["Drawable"] = "drawable", ["Menu"] = "menu", ["Mipmap"] = "mipmap", ["Style"] = "style",
            ["Attribute"] = "attr", ["Array"] = "array", ["Boolean"] = "bool", ["Integer"] = "integer",
            ["Font"] = "font", ["Raw"] = "raw", ["Xml"] = "xml", ["Animation"] = "anim", ["Animator"] = "animator",
        };

        public static void Register(Type resourceClass, string resourceFolder)
        {
            ResourceClass = resourceClass;
            if (resourceFolder != null) ResourceFolder = resourceFolder;
            byName.Clear(); byId.Clear();
            if (resourceClass == null) return;
            foreach (var nested in resourceClass.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                var kind = kinds.TryGetValue(nested.Name, out var k) ? k : nested.Name.ToLowerInvariant();
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (f.FieldType != typeof(int)) continue;
                    int id = (int)f.GetValue(null);
                    Map(kind, f.Name, id);
                }
            }
        }

        static void Map(string kind, string name, int id)
        {
            if (!byName.TryGetValue(kind, out var d)) byName[kind] = d = new Dictionary<string, int>(StringComparer.Ordinal);
            d[name] = id;
            if (!byId.ContainsKey(id) || kind != "styleable") byId[id] = (kind, name);
        }

        /// <summary>The id of a named resource ("id", "x"); ids that the Resource class lacks get a new number.</summary>
        public static int GetId(string kind, string name)
        {
            if (byName.TryGetValue(kind, out var d) && d.TryGetValue(name, out var id)) return id;
            if (byName.TryGetValue(kind, out d) && d.TryGetValue(name.Replace('.', '_'), out id)) return id;
            if (kind != "id") return 0;
            id = nextSyntheticId++;
            Map(kind, name, id);
            return id;
        }

        /// <summary>The name of a resource id (without its kind), or null.</summary>
        public static string GetName(int id) => byId.TryGetValue(id, out var e) ? e.Name : null;
        public static string GetKind(int id) => byId.TryGetValue(id, out var e) ? e.Kind : null;

        /// <summary>Parses "@+id/x", "@id/x", "@android:id/x" or a number into an id.</summary>
        public static int ParseReference(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            if (value.StartsWith("@"))
            {
                var v = value.TrimStart('@', '+', '?');
                bool framework = v.StartsWith("android:");
                if (framework) v = v.Substring(8);
                int slash = v.IndexOf('/');
                if (slash < 0) return 0;
                var kind = v.Substring(0, slash); var name = v.Substring(slash + 1);
                return GetId(kind, framework ? "android_" + name : name);
            }
            return int.TryParse(value, out var n) ? n : 0;
        }

        internal static string FindFile(string subfolder, string name)
        {
            foreach (var dir in Directory.Exists(ResourceFolder) ? Directory.GetDirectories(ResourceFolder) : new string[0])
            {
                var dn = System.IO.Path.GetFileName(dir);
                if (dn != subfolder && !dn.StartsWith(subfolder + "-")) continue;
                var path = System.IO.Path.Combine(dir, name + ".xml");
                if (File.Exists(path)) return path;
            }
            return null;
        }

        /// <summary>The XML file of a layout or menu id (kind "layout" or "menu").</summary>
        public static XDocument LoadXml(string kind, int id)
        {
            var name = GetName(id) ?? throw new Resources.NotFoundException($"Resource ID #0x{id:x} ({kind}) is not in the registered Resource class");
            var path = FindFile(kind, name) ?? throw new Resources.NotFoundException($"{kind}/{name}.xml not found under {ResourceFolder}");
            if (!xmlCache.TryGetValue(path, out var doc)) xmlCache[path] = doc = XDocument.Load(path);
            return doc;
        }

        static void LoadValues()
        {
            if (values.Count > 0) return;
            values["_loaded"] = new Dictionary<string, XElement>();
            if (!Directory.Exists(ResourceFolder)) return;
            foreach (var dir in Directory.GetDirectories(ResourceFolder).Where(d => System.IO.Path.GetFileName(d) == "values"))
                foreach (var file in Directory.GetFiles(dir, "*.xml"))
                {
                    XDocument doc;
                    try { doc = XDocument.Load(file); } catch (System.Xml.XmlException) { continue; }
                    foreach (var e in doc.Root.Elements())
                    {
                        var name = (string)e.Attribute("name");
                        if (name == null) continue;
                        var kind = e.Name.LocalName;
                        if (kind == "item") kind = (string)e.Attribute("type") ?? "item";
                        if (kind == "string-array" || kind == "integer-array") kind = "array";
                        if (!values.TryGetValue(kind, out var d)) values[kind] = d = new Dictionary<string, XElement>();
                        d[name] = e;
                    }
                }
        }

        static XElement Value(string kind, string name)
        {
            LoadValues();
            return values.TryGetValue(kind, out var d) && d.TryGetValue(name, out var e) ? e : null;
        }

        static XElement Value(int id, string expectedKind)
        {
            var name = GetName(id);
            if (name == null) return null;
            return Value(GetKind(id) ?? expectedKind, name) ?? Value(expectedKind, name);
        }

        /// <summary>Resolves an attribute value: "@string/x", "@color/x", "@dimen/x" give the value's text; others are returned as they are.</summary>
        public static string Resolve(string value)
        {
            for (int depth = 0; depth < 10 && value != null && value.StartsWith("@") && !value.StartsWith("@+"); depth++)
            {
                var v = value.Substring(1);
                int slash = v.IndexOf('/');
                if (slash < 0) break;
                var kind = v.Substring(0, slash); var name = v.Substring(slash + 1);
                if (kind != "string" && kind != "color" && kind != "dimen" && kind != "integer" && kind != "bool") break;
                var e = Value(kind, name);
                if (e == null) break;
                value = Unescape(e.Value);
            }
            return value;
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"') s = s.Substring(1, s.Length - 2);
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static string GetString(int id)
        {
            var e = Value(id, "string") ?? throw new Resources.NotFoundException($"String resource ID #0x{id:x}");
            return Resolve(Unescape(e.Value));
        }

        public static string[] GetStringArray(int id)
        {
            var e = Value(id, "array") ?? throw new Resources.NotFoundException($"Array resource ID #0x{id:x}");
            return e.Elements("item").Select(i => Resolve(Unescape(i.Value))).ToArray();
        }

        /// <summary>An "@array/x" value as its items, or null.</summary>
        internal static string[] GetStringArray(string reference)
        {
            if (reference == null || !reference.StartsWith("@array/")) return null;
            var e = Value("array", reference.Substring(7));
            return e?.Elements("item").Select(i => Resolve(Unescape(i.Value))).ToArray();
        }

        public static int GetColor(int id)
        {
            var e = Value(id, "color");
            return e == null ? Color.Black.ToArgb() : ParseColor(Resolve(e.Value.Trim()));
        }

        public static int ParseColor(string text)
        {
            text = Resolve(text);
            if (string.IsNullOrEmpty(text) || text[0] != '#') return Color.Black.ToArgb();
            var hex = text.Substring(1);
            if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            uint v = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6) v |= 0xff000000;
            return unchecked((int)v);
        }

        public static float GetDimension(int id)
        {
            var e = Value(id, "dimen");
            return e == null ? 0f : ParseDimension(Resolve(e.Value.Trim()));
        }

        /// <summary>"16dp", "14sp", "10px" as pixels at the stand-in's density.</summary>
        public static float ParseDimension(string text)
        {
            text = Resolve(text);
            if (string.IsNullOrEmpty(text)) return 0f;
            var num = new string(text.TakeWhile(c => char.IsDigit(c) || c == '.' || c == '-').ToArray());
            float.TryParse(num, NumberStyles.Float, CultureInfo.InvariantCulture, out var f);
            var unit = text.Substring(num.Length);
            return unit == "dp" || unit == "dip" || unit == "sp" ? f * 2.625f : f;
        }
    }

    public class Resources : Java.Lang.Object
    {
        internal Resources() { }
        internal static Resources Instance { get; } = new Resources();

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException() { }
            public NotFoundException(string message) : base(message) { }
        }

        public sealed class Theme : Java.Lang.Object
        {
            internal Theme() { }
            /// <summary>No themes here: the attribute resolves to no resource.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                outValue.ResourceId = 0;
                return false;
            }
        }

        public string GetString(int id) => ResourceTable.GetString(id);
        public string GetString(int id, params Java.Lang.Object[] formatArgs) => Format(GetString(id), formatArgs);
        public string[] GetStringArray(int id) => ResourceTable.GetStringArray(id);
        public Color GetColor(int id) => new Color(ResourceTable.GetColor(id));
        public Color GetColor(int id, Theme theme) => new Color(ResourceTable.GetColor(id));
        public ColorStateList GetColorStateList(int id) => ColorStateList.ValueOf(new Color(ResourceTable.GetColor(id)));
        public ColorStateList GetColorStateList(int id, Theme theme) => GetColorStateList(id);
        public float GetDimension(int id) => ResourceTable.GetDimension(id);
        public Drawable GetDrawable(int id) => new Drawable { ResourceId = id };
        public Drawable GetDrawable(int id, Theme theme) => new Drawable { ResourceId = id };
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        /// <summary>Java's %s / %d / %1$s formats as .NET composite formatting.</summary>
        internal static string Format(string format, Java.Lang.Object[] args)
        {
            if (args == null || args.Length == 0) return format;
            var sb = new StringBuilder();
            int next = 0;
            for (int i = 0; i < format.Length; i++)
            {
                if (format[i] != '%' || i + 1 >= format.Length) { sb.Append(format[i]); continue; }
                if (format[i + 1] == '%') { sb.Append('%'); i++; continue; }
                int j = i + 1, index = -1;
                var digits = new string(format.Skip(j).TakeWhile(char.IsDigit).ToArray());
                if (digits.Length > 0 && j + digits.Length < format.Length && format[j + digits.Length] == '$') { index = int.Parse(digits) - 1; j += digits.Length + 1; }
                while (j < format.Length && !char.IsLetter(format[j])) j++;
                if (j >= format.Length) { sb.Append(format[i]); continue; }
                int a = index >= 0 ? index : next++;
                sb.Append(a < args.Length ? Java.Lang.Boxed.Unwrap(args[a])?.ToString() : "");
                i = j;
            }
            return sb.ToString();
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Color color) { DefaultColor = color.ToArgb(); }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }
}
