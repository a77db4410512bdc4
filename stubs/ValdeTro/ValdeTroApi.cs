// Stand-in for the ValdeTro platform API: one local client. The host sets the user and whether the
// client runs (Init throws while it doesn't); sessions and tokens are made per call. The faux game
// server checks session keys against this client.
using System;
using System.Collections.Generic;

namespace BellaNo
{
    public struct Uuid64
    {
        public readonly ulong Value;

        public Uuid64(ulong value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString("x16");
        }
    }

    public class ValdeTroApi
    {
        /// <summary>The platform's part: whether the client runs, and who is signed in.</summary>
        public static bool ClientRunning = true;
        public static ulong UserId = 7001;
        public static string UserNickname = "ValdeTroPlayer";
        public static ulong AppId = 42;
        public static string UiLocale = "en-US";
        /// <summary>The addresses the overlay was opened at.</summary>
        public static readonly List<string> OverlaysOpened = new List<string>();

        static readonly Dictionary<string, ulong> sessions = new Dictionary<string, ulong>();

        public static ValdeTroApi Instance { get; private set; } = new ValdeTroApi();

        public static bool IsInited;

        public event Action<bool> OverlayStatusChanged;

        public event Action<Uuid64, bool> InvoiceStatusChanged;

        public bool IsInitialized { get; private set; }

        public static string GetLibraryVersion()
        {
            return "1.0.0-local";
        }

        public void Init(bool isDevelopment)
        {
            if (!ClientRunning)
                throw new InvalidOperationException("ValdeTro client is not running");
            IsInitialized = true;
        }

        public void Shutdown()
        {
            IsInitialized = false;
            lock (sessions)
                sessions.Clear();
        }

        void Check()
        {
            if (!IsInitialized)
                throw new InvalidOperationException("ValdeTro API is not initialized");
        }

        public string BeginGameSession()
        {
            Check();
            var key = Guid.NewGuid().ToString("N");
            lock (sessions)
                sessions[key] = UserId;
            return key;
        }

        public ulong GetUserId() { Check(); return UserId; }

        public ulong GetAppId() { Check(); return AppId; }

        public string GetUserNickname() { Check(); return UserNickname; }

        public string GetUiLocale() { Check(); return UiLocale; }

        public string GetSdkAuthorizationToken()
        {
            Check();
            return "sdk-" + Guid.NewGuid().ToString("N");
        }

        public string GetOpenIdConnectToken()
        {
            Check();
            Func<string, string> part = text => Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)).TrimEnd('=');
            return part("{\"alg\":\"none\"}") + "." + part("{\"sub\":\"" + UserId + "\",\"aud\":\"" + AppId + "\",\"jti\":\"" + Guid.NewGuid().ToString("N") + "\"}") + ".";
        }

        public void OpenOverlay(string url)
        {
            Check();
            OverlaysOpened.Add(url);
            var handler = OverlayStatusChanged;
            if (handler != null)
                handler(true);
        }

        /// <summary>The platform's part: the invoice overlay of an order opens or closes.</summary>
        public void ShowInvoice(Uuid64 orderId, bool visible)
        {
            var handler = InvoiceStatusChanged;
            if (handler != null)
                handler(orderId, visible);
        }

        /// <summary>The user of a session that the client began, for the game's server.</summary>
        public static bool VerifySession(string sessionKey, out ulong userId)
        {
            lock (sessions)
                return sessions.TryGetValue(sessionKey ?? string.Empty, out userId);
        }

        /// <summary>The platform's part: a fresh client, as after a restart.</summary>
        public static void Reset()
        {
            Instance = new ValdeTroApi();
            ClientRunning = true;
            IsInited = false;
            OverlaysOpened.Clear();
            lock (sessions)
                sessions.Clear();
        }
    }
}
