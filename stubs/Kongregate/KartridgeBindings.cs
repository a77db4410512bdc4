// Stand-in for the Kartridge (Kongregate) client bindings: one local client. The host sets the
// signed-in user and whether the game was started through the client; events such as "user"
// reach the listener on KongregateAPI_Update.
using System;
using System.Collections.Generic;

namespace Kongregate
{
    public static class KartridgeBindings
    {
        public delegate void KongregateEventListener(string eventName, string eventPayload);

        [AttributeUsage(AttributeTargets.Method)]
        public sealed class MonoPInvokeCallbackAttribute : Attribute
        {
            public MonoPInvokeCallbackAttribute(Type type)
            {
            }
        }

        /// <summary>The platform's part: the game was launched by the Kartridge client.</summary>
        public static bool StartedThroughClient;
        /// <summary>The platform's part: the client refuses to initialize.</summary>
        public static bool InitializeFails;
        /// <summary>The platform's part: the signed-in user, 0 for a guest.</summary>
        public static long UserId = 1001;
        public static string UserName = "KartridgePlayer";

        static readonly Queue<KeyValuePair<string, string>> events = new Queue<KeyValuePair<string, string>>();
        static KongregateEventListener listener;
        static bool ready;

        public static bool KongregateAPI_RestartWithKartridgeIfNeeded(uint gameId)
        {
            return !StartedThroughClient;
        }

        public static bool KongregateAPI_Initialize(string settings)
        {
            if (InitializeFails)
                return false;
            ready = true;
            events.Clear();
            events.Enqueue(new KeyValuePair<string, string>("ready", "{}"));
            if (UserId != 0)
                events.Enqueue(new KeyValuePair<string, string>("user", "{\"id\":" + UserId + "}"));
            return true;
        }

        public static void KongregateAPI_SetEventListener(KongregateEventListener eventListener)
        {
            listener = eventListener;
        }

        public static void KongregateAPI_Update()
        {
            while (ready && events.Count > 0)
            {
                var e = events.Dequeue();
                if (listener != null)
                    listener(e.Key, e.Value);
            }
        }

        public static bool KongregateAPI_IsReady()
        {
            return ready;
        }

        public static bool KongregateAPI_IsConnected()
        {
            return ready;
        }

        public static void KongregateAPI_Shutdown()
        {
            ready = false;
            listener = null;
            events.Clear();
        }

        public static long KongregateServices_GetUserId()
        {
            return ready ? UserId : 0;
        }

        public static string KongregateServices_GetUsername()
        {
            return ready ? UserName : "Guest";
        }
    }
}
