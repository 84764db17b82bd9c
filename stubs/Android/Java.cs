// Stand-in for Mono.Android's Java.* bindings (Java.Lang, Java.Util, Java.Interop, ...), not the real thing:
// plain .NET classes with the members the app calls. There is no Java VM; Handle is always IntPtr.Zero.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Runtime;

namespace Java.Lang
{
    /// <summary>Base of the bound types. Holds no Java peer.</summary>
    public class Object : IDisposable, IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
        public virtual Class Class => Class.FromType(GetType());

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Boxed(value);

        /// <summary>Wraps any .NET value as a Java object (returns it as is when it already is one).</summary>
        public static Object Wrap(object value) => value == null ? null : value as Object ?? (value is string s ? new String(s) : new Boxed(value));
    }

    /// <summary>A .NET value carried as a Java object (what JavaObject wrappers do in Xamarin).</summary>
    public sealed class Boxed : Object
    {
        public Boxed(object value) { Value = value; }
        public object Value { get; }
        public override string ToString() => Value?.ToString();
        public override bool Equals(object obj) => obj is Boxed b ? Equals(Value, b.Value) : Equals(Value, obj);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
        public static object Unwrap(Object o) => o is Boxed b ? b.Value : o is String s ? s.ToString() : o;
    }

    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }
        public Type Type { get; }
        public static Class FromType(Type type) => new Class(type);
    }

    public interface ICharSequence : IEnumerable<char>, IJavaObject
    {
        int Length();
        string ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;
        public String(string value) { this.value = value ?? ""; }
        public int Length() => value.Length;
        public override string ToString() => value;
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => value.GetEnumerator();
        public override bool Equals(object obj) => obj is String s ? s.value == value : obj is string t && t == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public static class Character
    {
        public static bool IsWhitespace(char c) => char.IsWhiteSpace(c);
        public static bool IsLetterOrDigit(char c) => char.IsLetterOrDigit(c);
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
    public class ClassCastException : Exception
    {
        public ClassCastException() { }
        public ClassCastException(string message) : base(message) { }
    }

}

namespace Java.Util
{
    /// <summary>Present because the app imports the namespace.</summary>
    public class ArrayList : Java.Lang.Object { }
}

namespace Java.Util.Jar
{
    /// <summary>Present because the app imports it statically (unused there).</summary>
    public class Attributes : Java.Lang.Object { }
}

namespace Java.Util.Logging
{
    /// <summary>Present because the app imports the namespace.</summary>
    public class Logger : Java.Lang.Object { }
}

namespace Java.Text
{
    /// <summary>Present because the app imports the namespace.</summary>
    public class SimpleDateFormat : Java.Lang.Object { }
}

namespace Java.Interop
{
    /// <summary>Present because the app imports the namespace.</summary>
    public static class JavaObjectExtensions
    {
    }
}
