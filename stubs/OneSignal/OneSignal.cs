// Stand-in for the OneSignal Xamarin SDK (Com.OneSignal, Com.OneSignal.Abstractions), not the real thing.
// There is no push service: StartInit and the builder record the app id and the handlers, SetSubscription
// records the choice, and IdsAvailable keeps the callback. EndInit registers the device as the service
// would: a player id and a push token are made once for this device and kept in onesignal.json in the
// app's data folder (FileSystem.AppDataDirectory), so the next start gets the same ones; then the
// IdsAvailable callbacks run with them.
//
// DEVICE API (static, in Com.OneSignal.OneSignal):
//   OneSignal.DeliverPush(title, body, additionalData)          a push arrives: the received handler runs
//                                                                 (the device's `push` command)
//   OneSignal.OpenPush()                                        the newest push is tapped: the opened handler runs
//                                                                 (the device's `notification` command)
//   OneSignal.AdditionalData(json)                              a push's data (a JSON object) as the payload's
//                                                                 additionalData: strings, numbers, bools, nested
//                                                                 objects as dictionaries and arrays as lists
//   OneSignal.AppId / OneSignal.Subscribed                      what the app set up
//   OneSignal.PlayerId / OneSignal.PushToken                    the ids of this device's registration
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Com.OneSignal.Abstractions;
using Xamarin.Essentials;

namespace Com.OneSignal.Abstractions
{
    public delegate void NotificationReceived(OSNotification notification);
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void IdsAvailableCallback(string playerID, string pushToken);

    public enum OSInFocusDisplayOption { None = 0, InAppAlert = 1, Notification = 2 }

    public class OSNotificationPayload
    {
        public string notificationID;
        public string title;
        public string body;
        public Dictionary<string, object> additionalData;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationOpenedResult
    {
        public OSNotification notification;
    }

    /// <summary>The chain StartInit begins: handlers and options, then EndInit.</summary>
    public class Builder
    {
        internal Builder(string appId) { AppId = appId; }
        internal string AppId { get; }
        internal NotificationReceived Received { get; private set; }
        internal NotificationOpened Opened { get; private set; }
        internal OSInFocusDisplayOption Display { get; private set; } = OSInFocusDisplayOption.InAppAlert;

        public Builder HandleNotificationReceived(NotificationReceived handler) { Received = handler; return this; }
        public Builder HandleNotificationOpened(NotificationOpened handler) { Opened = handler; return this; }
        public Builder InFocusDisplaying(OSInFocusDisplayOption display) { Display = display; return this; }
        public void EndInit() => OneSignal.Init(this);
    }

    public interface IOneSignal
    {
        Builder StartInit(string appId);
        void SetSubscription(bool enable);
        void IdsAvailable(IdsAvailableCallback callback);
    }
}

namespace Com.OneSignal
{
    public sealed class OneSignal : IOneSignal
    {
        static readonly object gate = new object();
        static Builder setup;
        static string playerId, pushToken;
        static readonly List<IdsAvailableCallback> idsCallbacks = new List<IdsAvailableCallback>();
        static readonly List<OSNotification> pushes = new List<OSNotification>();

        OneSignal() { }

        public static IOneSignal Current { get; } = new OneSignal();

        public Builder StartInit(string appId) => new Builder(appId);

        public void SetSubscription(bool enable) { lock (gate) Subscribed = enable; }

        /// <summary>Keeps the callback; it runs once the ids are known (at once when they already are).</summary>
        public void IdsAvailable(IdsAvailableCallback callback)
        {
            if (callback == null) return;
            string id, token;
            lock (gate) { id = playerId; token = pushToken; if (id == null) { idsCallbacks.Add(callback); return; } }
            callback(id, token);
        }

        /// <summary>Registers the device: this device's ids, made at its first registration and kept in its data folder.</summary>
        internal static void Init(Builder builder)
        {
            var file = Path.Combine(FileSystem.AppDataDirectory, "onesignal.json");
            var ids = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : null;
            if (ids == null || !ids.ContainsKey("PlayerId"))
            {
                ids = new Dictionary<string, string> { ["PlayerId"] = Guid.NewGuid().ToString(), ["PushToken"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant() };
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllText(file, JsonSerializer.Serialize(ids));
            }
            List<IdsAvailableCallback> waiting;
            lock (gate) { setup = builder; playerId = ids["PlayerId"]; pushToken = ids["PushToken"]; waiting = idsCallbacks.ToList(); idsCallbacks.Clear(); }
            foreach (var c in waiting) c(ids["PlayerId"], ids["PushToken"]);
        }

        // ---- device API ----

        /// <summary>The app id given to StartInit, once EndInit ran (null before).</summary>
        public static string AppId { get { lock (gate) return setup?.AppId; } }
        /// <summary>The last SetSubscription choice (null when the app has not made one).</summary>
        public static bool? Subscribed { get; private set; }
        /// <summary>The player id and push token of the last registration (null before one).</summary>
        public static string PlayerId { get { lock (gate) return playerId; } }
        public static string PushToken { get { lock (gate) return pushToken; } }

        /// <summary>Delivers a push to the app's received handler (OpenPush taps it).
        /// Returns false when the app has not initialised OneSignal (the push is dropped) or has unsubscribed.</summary>
        public static bool DeliverPush(string title, string body, IDictionary<string, object> additionalData = null)
        {
            Builder b;
            OSNotification notification;
            lock (gate)
            {
                b = setup;
                if (b == null || Subscribed == false) return false;
                notification = new OSNotification
                {
                    payload = new OSNotificationPayload
                    {
                        notificationID = Guid.NewGuid().ToString(),
                        title = title,
                        body = body,
                        additionalData = additionalData == null ? null : new Dictionary<string, object>(additionalData)
                    }
                };
                pushes.Add(notification);
            }
            b.Received?.Invoke(notification);
            return true;
        }

        /// <summary>The user taps the newest push: the app's opened handler runs. False when there is none to open.</summary>
        public static bool OpenPush()
        {
            Builder b;
            OSNotification notification;
            lock (gate)
            {
                b = setup;
                notification = pushes.LastOrDefault();
            }
            if (b == null || notification == null) return false;
            b.Opened?.Invoke(new OSNotificationOpenedResult { notification = notification });
            return true;
        }

        /// <summary>A push's data (a JSON object) as the payload's additionalData; null for no data.</summary>
        public static Dictionary<string, object> AdditionalData(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return null;
            using var document = JsonDocument.Parse(json);
            if (document.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("a push's data is a JSON object: " + json);
            return (Dictionary<string, object>)Value(document.RootElement);
        }

        static object Value(JsonElement e) => e.ValueKind switch
        {
            JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Value(p.Value)),
            JsonValueKind.Array => e.EnumerateArray().Select(Value).ToList(),
            JsonValueKind.String => e.GetString(),
            JsonValueKind.Number => e.TryGetInt64(out var n) ? n : e.GetDouble(),
            JsonValueKind.True => true,
            JsonValueKind.False => false,
            _ => null
        };
    }
}
