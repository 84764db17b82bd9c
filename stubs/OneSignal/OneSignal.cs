// Stand-in for the OneSignal Xamarin SDK (Com.OneSignal, Com.OneSignal.Abstractions), not the real thing.
// There is no push service: StartInit and the builder record the app id and the handlers, SetSubscription
// records the choice, and IdsAvailable keeps the callback. Nothing registers the device, so no player id
// exists until the device supplies one.
//
// DEVICE API (static, in Com.OneSignal.OneSignal):
//   OneSignal.DeliverPush(title, body, additionalData, opened)   a push arrives: the received handler runs, and
//                                                                 the opened handler too when opened is true
//                                                                 (the device's `push` command)
//   OneSignal.SupplyIds(playerId, pushToken)                    registration ids arrive: the IdsAvailable
//                                                                 callbacks run
//   OneSignal.AppId / OneSignal.Subscribed / OneSignal.Pushes   what the app set up, and the pushes delivered
using System;
using System.Collections.Generic;
using System.Linq;
using Com.OneSignal.Abstractions;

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

        internal static void Init(Builder builder) { lock (gate) setup = builder; }

        // ---- device API ----

        /// <summary>The app id given to StartInit, once EndInit ran (null before).</summary>
        public static string AppId { get { lock (gate) return setup?.AppId; } }
        /// <summary>The last SetSubscription choice (null when the app has not made one).</summary>
        public static bool? Subscribed { get; private set; }
        public static IReadOnlyList<OSNotification> Pushes { get { lock (gate) return pushes.ToList(); } }

        /// <summary>Delivers a push to the app's handlers: received always, opened too when opened is true.
        /// Returns false when the app has not initialised OneSignal (the push is dropped) or has unsubscribed.</summary>
        public static bool DeliverPush(string title, string body, IDictionary<string, object> additionalData = null, bool opened = false)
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
            if (opened) b.Opened?.Invoke(new OSNotificationOpenedResult { notification = notification });
            return true;
        }

        /// <summary>Supplies the registration ids a push service would give, and runs the waiting IdsAvailable callbacks.</summary>
        public static void SupplyIds(string playerID, string pushToken)
        {
            List<IdsAvailableCallback> waiting;
            lock (gate) { playerId = playerID; OneSignal.pushToken = pushToken; waiting = idsCallbacks.ToList(); idsCallbacks.Clear(); }
            foreach (var c in waiting) c(playerID, pushToken);
        }
    }
}
