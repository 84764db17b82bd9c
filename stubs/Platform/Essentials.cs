// Stand-in for Xamarin.Essentials (the served package throws NotImplementedInReferenceAssemblyException
// off a device). Preferences and SecureStorage persist in a JSON file in FileSystem.AppDataDirectory,
// which the app's start sets; Connectivity, MainThread and Browser do the plain work for a console device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string appDataDirectory;

        public static string AppDataDirectory
        {
            get { return appDataDirectory ??= Path.Combine(Directory.GetCurrentDirectory(), "data"); }
            // Xamarin.Essentials makes this read-only and gives the platform's app data folder;
            // here it can be set, and setting it drops the cached preferences so the next read
            // loads the new folder's file.
            set { appDataDirectory = value; Preferences.Reload(); }
        }
    }

    public static class Preferences
    {
        static readonly object sync = new object();
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        internal static void Reload()
        {
            lock (sync) values = null;
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }
                return values;
            }
        }

        static void Save()
        {
            Directory.CreateDirectory(FileSystem.AppDataDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out var value) && value != null ? parse(value) : defaultValue;
            }
        }

        static void Write(string key, string value)
        {
            lock (sync)
            {
                Values[key] = value;
                Save();
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (sync) return Values.ContainsKey(key);
        }

        public static void Remove(string key)
        {
            lock (sync)
            {
                if (Values.Remove(key))
                    Save();
            }
        }

        public static void Clear()
        {
            lock (sync)
            {
                Values.Clear();
                Save();
            }
        }

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, v => v);
        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Read(key, defaultValue, v => int.Parse(v, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue) => Read(key, defaultValue, v => long.Parse(v, CultureInfo.InvariantCulture));
        public static double Get(string key, double defaultValue) => Read(key, defaultValue, v => double.Parse(v, CultureInfo.InvariantCulture));
        public static float Get(string key, float defaultValue) => Read(key, defaultValue, v => float.Parse(v, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue) => Read(key, defaultValue, v => DateTime.FromBinary(long.Parse(v, CultureInfo.InvariantCulture)));

        public static void Set(string key, string value) => Write(key, value);
        public static void Set(string key, bool value) => Write(key, value.ToString());
        public static void Set(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Write(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void Set(string key, float value) => Write(key, value.ToString("R", CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Write(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>Kept beside the preferences under a prefix of its own; a device stand-in has no keystore.</summary>
    public static class SecureStorage
    {
        const string Prefix = "SecureStorage.";

        public static Task<string> GetAsync(string key) => Task.FromResult(Preferences.Get(Prefix + key, (string)null));

        /// <summary>
        /// A null value is stored rather than rejected, unlike Xamarin.Essentials, which throws
        /// ArgumentNullException for it.
        /// </summary>
        public static Task SetAsync(string key, string value)
        {
            Preferences.Set(Prefix + key, value);
            return Task.CompletedTask;
        }
    }

    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    /// <summary>The device stand-in is online unless it is told otherwise.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    }

    /// <summary>Runs work on the context of the thread that set it as the main thread (the device's UI thread).</summary>
    public static class MainThread
    {
        public static SynchronizationContext Context { get; set; }

        /// <summary>
        /// With no Context set, every thread counts as the main thread, so BeginInvokeOnMainThread
        /// runs the action at once on the caller; Xamarin.Essentials checks the platform's UI
        /// thread instead.
        /// </summary>
        public static bool IsMainThread => Context == null || SynchronizationContext.Current == Context;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Context.Post(_ => action(), null);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1
    }

    /// <summary>A console device has no browser: the opened address is recorded for the device to show.</summary>
    public static class Browser
    {
        public static Uri LastOpened { get; private set; }

        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            LastOpened = uri;
            Console.WriteLine("[browser] " + uri);
            return Task.FromResult(true);
        }
    }
}
