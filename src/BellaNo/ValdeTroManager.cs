/*
 * Starts the ValdeTro SDK, authenticates the session, optionally checks it against a web server,
 * and shows status, version and balance in UI text. Start hooks the init events to
 * ValdeTroApi.IsInited and calls ManagerInit, which reads the server URL and calls InitSdk. If
 * init succeeds, DoAuth takes a session key and starts AsyncVerifySession, which stores the
 * returned token; MakeJsonRequest then sends that token on later requests. Update retries a failed
 * init on a timer, watches for a key sequence that toggles Console, and empties a static action
 * queue so that SDK event handlers can schedule coroutines.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BellaNo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace BellaNo
{
    public class ValdeTroManager : MonoBehaviour
    {
        /// <summary>
        /// Replaced by the first line of webserver.txt when that file can be read; paths such as
        /// "public/auth" are appended directly, so it needs a trailing slash.
        /// </summary>
        public string WebserverUrl = "http://gs.demo-gameserver.example/";

        /// <summary>
        /// When false, AsyncVerifySession ends at once, so no AuthToken is stored and no balance is
        /// fetched after auth.
        /// </summary>
        public bool UseServerSide = true;

        /// <summary>
        /// Shape of the server's reply to public/auth: the JSON fields user_uuid and token.
        /// </summary>
        public class AuthJson
        {
            [JsonProperty("user_uuid")]
            public string UserUuid { get; set; }

            [JsonProperty("token")]
            public string Token { get; set; }
        }

        public Text ApiStatus;
        public Text Version;
        public Text ButtonText;
        public Text BalanceText;

        /// <summary>
        /// Applied to ApiStatus and Version by PaintThemRed when Init throws, and by PaintThemGreen
        /// after DoAuth succeeds.
        /// </summary>
        public Color DisconnectedColor = new Color(1f, 0.7f, 0.7f);
        public Color ConnectedColor = new Color(0.7f, 1f, 0.7f);

        public UnityEvent OnInited = new UnityEvent();
        public UnityEvent OnFailedInit = new UnityEvent();

        /// <summary>
        /// Shown or hidden by CheckPassword when the last five key presses match Password.
        /// </summary>
        public GameObject Console;

        /// <summary>
        /// Retries left after the first init attempt; Update counts it down from 3 to 0, then
        /// raises OnFailedInit.
        /// </summary>
        private int TryingConnectCount = 3;
        /// <summary>
        /// Seconds until the next retry, counted with unscaled time and reset to 5 after each
        /// attempt.
        /// </summary>
        private float TryingConnectTimer = 5f;

        private KeyCode[] Password = new KeyCode[5] { KeyCode.A, KeyCode.B, KeyCode.Y, KeyCode.S, KeyCode.S };

        /// <summary>
        /// The most recent key presses, oldest first, never more than Password.Length.
        /// </summary>
        private Queue<KeyCode> CurrentPassword = new Queue<KeyCode>();

        /// <summary>
        /// Set by ManagerInit to enable retries in Update and cleared only when they run out. If a
        /// session is later shut down, any retries still left start again.
        /// </summary>
        bool TryingFlag = false;

        /// <summary>
        /// Set by AsyncVerifySession; once it is non-null, MakeJsonRequest adds it as a Bearer
        /// header.
        /// </summary>
        private string AuthToken; // received from game server

        /// <summary>
        /// Replaces the status text, while ApiStatusAdd appends to it; both do nothing if no Text
        /// is assigned.
        /// </summary>
        private void ApiStatusSet(string log)
        {
            if (ApiStatus != null)
            {
                ApiStatus.text = log;
            }
        }

        private void ApiStatusAdd(string log)
        {
            if (ApiStatus != null)
            {
                ApiStatus.text += log;
            }
        }

        /// <summary>
        /// Asks the SDK for the session key and user details, starts server verification of the
        /// key, and reports success. If any SDK call throws, OnInited and the green colours are
        /// skipped and only the error is shown.
        /// </summary>
        private void DoAuth()
        {
            try
            {
                string sessionKey = ValdeTroApi.Instance.BeginGameSession();

                ulong userId = ValdeTroApi.Instance.GetUserId();

                ulong appId = ValdeTroApi.Instance.GetAppId();

                string nickname = ValdeTroApi.Instance.GetUserNickname();

                string locale = ValdeTroApi.Instance.GetUiLocale();

                Debug.Log("DoAuth:<br>" + userId + "<br>" + appId + "<br>");

                // AsyncVerifySession appends its results only after its request returns, so they
                // come after the status line set below.
                StartCoroutine(AsyncVerifySession(sessionKey));

                ApiStatusSet("Session: " + sessionKey + ".\nUser: #" + userId + " (" + nickname + ")\nApp " + appId);

                // The listener added in Start sets ValdeTroApi.IsInited to true.
                OnInited?.Invoke();

                PaintThemGreen();
            }
            catch (System.Exception e)
            {
                ApiStatusSet("Failed: " + e);
            }

        }

        public void Close()
        {
            // Has no effect when running in the Unity editor.
            Application.Quit();
        }

        public void Fullscreen()
        {
            Screen.fullScreen = !Screen.fullScreen;
        }

        void PaintThemRed()
        {
            if (ApiStatus != null)
            {
                ApiStatus.color = DisconnectedColor;
            }

            if (Version != null)
            {
                Version.color = DisconnectedColor;
            }
        }
        void PaintThemGreen()
        {

            if (ApiStatus != null)
            {
                ApiStatus.color = ConnectedColor;
            }
            if (Version != null)
            {
                Version.color = ConnectedColor;
            }
        }

        void Start()
        {
            // Listeners are added before ManagerInit so that an OnInited raised during the first
            // init already reaches them.
            OnInited.AddListener(() =>
            {
                ValdeTroApi.IsInited = true;
            });

            OnFailedInit.AddListener(() =>
            {
                ValdeTroApi.IsInited = false;
            });
            // Keeps the manager's GameObject alive across scene loads.
            DontDestroyOnLoad(this);
            ManagerInit();
        }

        /// <summary>
        /// Runs once from Start. If the SDK is already initialized it returns before setting
        /// TryingFlag, so no retries and no version text are added.
        /// </summary>
        void ManagerInit()
        {
            if (ValdeTroApi.Instance.IsInitialized) return;

            TryingFlag = true;

            try
            {
                // A relative path, resolved against the process's working directory; on failure
                // the default URL is kept and the error is appended to the status.
                using (StreamReader sr = new StreamReader("webserver.txt"))
                    WebserverUrl = sr.ReadLine();
            }
            catch (System.Exception e)
            {
                ApiStatusAdd(e.ToString());
                Debug.Log(e);
            }

            if (Version != null)
            {
                Version.text += "\nVersion:" + ValdeTroApi.GetLibraryVersion();
                Version.text += "\nAPI:" + WebserverUrl;
            }

            Debug.Log("ValdeTroSDK Version: " + ValdeTroApi.GetLibraryVersion());

            InitSdk();
        }

        /// <summary>
        /// Called from ManagerInit, from each retry in Update and from ToggleSession. If Init
        /// throws it shows the error in red and returns; otherwise it updates the button,
        /// authenticates, and subscribes the event handlers.
        /// </summary>
        private void InitSdk()
        {
            try
            {
                ValdeTroApi.Instance.Init(Application.isEditor);
            }
            catch (System.Exception e)
            {
                ApiStatusSet("Connection failed... : " + e);
                PaintThemRed();
                return;
            }

            UpdateSessionButtonText();

            if (ValdeTroApi.Instance.IsInitialized)
            {
                DoAuth();

                ValdeTroApi.Instance.OverlayStatusChanged +=
                     (bool visible) =>
                     {
                         Debug.Log("[Event] OverlayStatusChanged(" + visible + ")");
                         ApiStatusSet("[Event] OverlayStatusChanged(" + visible + ")");
                     };
                ValdeTroApi.Instance.InvoiceStatusChanged +=
                    (Uuid64 orderId, bool visible) =>
                    {
                        Debug.Log("[Event] InvoiceStatusChanged (" + orderId + ", " + visible + ")");
                        ApiStatusSet("[Event] InvoiceStatusChanged (" + orderId + ", " + visible + ")");
                        // Waits 0.2 s, then fetches the balance again; the run goes through the
                        // queue that Update empties.
                        Enqueue(AsyncUpdateBalance(0.2f));
                    };
            }
            else
            {
                ApiStatusSet("Connection failed...");
            }

            // Appended whether or not init succeeded; a 4-byte pointer size reports x86, any other
            // size x64.
            ApiStatusAdd(
                "\n" +
                SystemInfo.graphicsDeviceVersion +
                "\nRuntime: " +
                (System.IntPtr.Size != 4 ? "x64" : "x86") +
                "\nDevelopment: " +
                Application.isEditor
             );
        }

        public void GetSdkAuthToken()
        {
            try
            {
                ApiStatusSet("Sdk Auth Token = " + ValdeTroApi.Instance.GetSdkAuthorizationToken());
                return;
            }
            catch (System.Exception e)
            {
                ApiStatusSet("Failed: " + e);
            }

        }
        /// <summary>
        /// Shuts the SDK down if it is running, or starts it if not, and then updates the button
        /// label. Errors from either path are shown in the status text.
        /// </summary>
        public void ToggleSession()
        {
            try
            {
                if (ValdeTroApi.Instance.IsInitialized == true)
                {
                    ValdeTroApi.Instance.Shutdown();

                    ApiStatusSet("Api shutdown success");
                }
                else
                {
                    InitSdk();
                }

                UpdateSessionButtonText();
            }
            catch (System.Exception e)
            {
                ApiStatusSet("Failed: " + e);
            }
        }

        private void UpdateSessionButtonText()
        {
            if (ButtonText != null)
            {
                ButtonText.text = ValdeTroApi.Instance.IsInitialized == false
                    ? "Begin Session"
                    : "End Session";
            }
        }

        public void GetOpenIdConnectToken()
        {
            string oidc = ValdeTroApi.Instance.GetOpenIdConnectToken();

            ApiStatusSet("OpenId JWT Token is " + oidc);
        }

        public void OpenOverlay()
        {
            if (Application.isEditor == true)
            {
                ApiStatusSet("Running overlay in editor will cause UnityEditor to glitch, since overlay is rendered natively through DirectX");
            }
            else
            {

                // Used only when overlay.txt cannot be read; otherwise its first line is the
                // overlay address.
                string overlay = "https://portal.example";

                Debug.Log("Opening overlay");

                try
                {
                    using (StreamReader sr = new StreamReader("overlay.txt"))
                        overlay = sr.ReadLine();
                }
                catch (System.Exception e)
                {
                    Debug.Log(e);
                }

                ValdeTroApi.Instance.OpenOverlay(overlay);
            }
        }

        /// <summary>
        /// Only sends the order. The balance is refreshed later by the InvoiceStatusChanged
        /// handler, not here.
        /// </summary>
        public void IngamePurchase()
        {
            if (Application.isEditor == true)
            {
                ApiStatusSet("Running overlay in editor will cause UnityEditor to glitch, since overlay is rendered natively through DirectX");
                return;
            }

            StartCoroutine(AsyncIngamePurchase());
        }

        protected static byte[] GetBytes(string str)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
            return bytes;
        }

        /// <summary>
        /// Posts the session key to public/auth. Only a network-level failure stops at the first
        /// check; any other response goes to the parser.
        /// </summary>
        IEnumerator AsyncVerifySession(string sessionKey)
        {
            if (UseServerSide == false)
            {
                yield break;
            }

            UnityWebRequest www = MakeJsonRequest("public/auth", "{\"session_key\":\"" + sessionKey + "\"}");

            yield return www.Send();

            if (www.isNetworkError)
            {
                ApiStatusAdd("\nServer-side session check unavailable. Run faux game server to enable it.");
                www.Dispose();
                yield break;
            }

            AuthJson rawData;

            try
            {
                // A null result is turned into an exception, so the single catch handles empty
                // replies as well as invalid JSON; the request is disposed on every path.
                rawData = JsonConvert.DeserializeObject<AuthJson>(www.downloadHandler.text) ?? throw new JsonException("Empty response");
            }
            catch
            {
                Debug.LogError("Bad response from server:");
                Debug.LogError(www.downloadHandler.text);
                www.Dispose();
                yield break;
            }
            www.Dispose();

            ApiStatusAdd("\nServer-side session validation passed. User is " + rawData.UserUuid);

            AuthToken = rawData.Token;

            // Runs the balance coroutine inside this one, so AuthToken is already set when
            // protected/balance is requested.
            yield return AsyncUpdateBalance();
        }

        /// <summary>
        /// Waits f seconds, shows "..." while it waits for the reply, then shows the raw response
        /// body. With the default f of 0 the wait is the shortest one possible.
        /// </summary>
        IEnumerator AsyncUpdateBalance(float f = 0)
        {
            yield return new WaitForSeconds(f);
            if (BalanceText != null)
            {
                // show some indication while we wait
                BalanceText.text = "...";
            }

            UnityWebRequest www2 = MakeJsonRequest("protected/balance", null, "GET");

            yield return www2.Send();

            if (BalanceText != null)
            {
                BalanceText.text = "PLAYER BALANCE: \n" + www2.downloadHandler.text + ">";
            }
            www2.Dispose();
        }

        /// <summary>
        /// Builds an unsent request to WebserverUrl plus the given path, always with a JSON content
        /// type and a buffer download handler so the reply's text can be read. The body, if there
        /// is one, is sent as UTF-8.
        /// </summary>
        UnityWebRequest MakeJsonRequest(string url, string body = null, string verb = "POST")
        {
            UnityWebRequest www = new UnityWebRequest(WebserverUrl + url, verb);

            www.SetRequestHeader("Content-Type", "application/json");

            if (AuthToken != null)
            {
                www.SetRequestHeader("Authorization", "Bearer " + AuthToken);
            }

            if (body != null)
            {
                UploadHandlerRaw uploadHandler = new UploadHandlerRaw(GetBytes(body));
                uploadHandler.contentType = "application/json";
                www.uploadHandler = uploadHandler;
            }

            www.downloadHandler = new DownloadHandlerBuffer();

            return www;
        }

        IEnumerator AsyncIngamePurchase(float i = 0)
        {
            ApiStatusSet("...");

            // Has the AuthToken header only if server verification has already passed.
            UnityWebRequest www = MakeJsonRequest("protected/order_pack",
                "{\"pack_name\":\"pack10\"}");

            www.SetRequestHeader("Content-Type", "application/json");

            // Request and wait for the desired page.
            yield return www.Send();

            // Only network errors are reported; any other result is not shown.
            if (www.isNetworkError)
            {
                ApiStatusAdd("\nNETWORK ERROR");
            }
            www.Dispose();
        }

        /// <summary>
        /// Runs every frame in this order: key-sequence check, init retry, queue drain. Example:
        /// after the first attempt fails, retries come at about 5, 10 and 15 s, logged as 1, 2 and
        /// 3; if the SDK is still not initialized, the next frame raises OnFailedInit once.
        /// </summary>
        public void Update()
        {
            CheckPassword();
            if (TryingFlag)
            {
                if (!ValdeTroApi.Instance.IsInitialized)
                {
                    if (TryingConnectCount > 0)
                    {
                        TryingConnectTimer -= Time.unscaledDeltaTime;

                        if (TryingConnectTimer < 0)
                        {
                            TryingConnectTimer = 5f;
                            TryingConnectCount--;
                            Debug.Log("<color=blue>Try init ValdeTroSDK: " + (3 - TryingConnectCount) + " </color>");
                            InitSdk();
                        }
                    }
                    else
                    {
                        OnFailedInit?.Invoke();
                        TryingFlag = false;
                    }
                }
            }
            // Runs every queued action on the main thread in order, including any that are added
            // while the loop runs.
            lock (_executionQueue)
            {
                while (_executionQueue.Count > 0)
                {
                    _executionQueue.Dequeue().Invoke();
                }
            }
        }

        /// <summary>
        /// Static, so every instance of this manager shares the one queue and its lock.
        /// </summary>
        private readonly static Queue<Action> _executionQueue = new Queue<Action>();

        /// <summary>
        /// Defers the StartCoroutine call, on this instance, until the next drain in Update.
        /// </summary>
        public void Enqueue(IEnumerator action)
        {
            lock (_executionQueue)
            {
                _executionQueue.Enqueue(() =>
                {
                    StartCoroutine(action);
                });
            }
        }

        public void Enqueue(Action action)
        {
            Enqueue(ActionWrapper(action));
        }

        /// <summary>
        /// Turns a plain action into a coroutine that runs it as soon as it starts, during the
        /// drain, and then ends one frame later.
        /// </summary>
        IEnumerator ActionWrapper(Action a)
        {
            a();
            yield return null;
        }

        /// <summary>
        /// Checks every KeyCode each frame and enqueues each one that was pressed. A sixth press
        /// drops the oldest, so the comparison always uses the last five presses in order.
        /// </summary>
        private void CheckPassword()
        {
            foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
                if (Input.GetKeyDown(code))
                {
                    CurrentPassword.Enqueue(code);
                    // Trimmed to the last five keys, which are compared once there are five.
                    if (CurrentPassword.Count > Password.Length)
                        CurrentPassword.Dequeue();
                    if (CurrentPassword.Count == Password.Length)
                    {
                        if (ComparePassword(Password, CurrentPassword.ToArray()))
                        {
                            if (Console != null)
                                Console.SetActive(!Console.activeSelf);
                        }
                    }
                }
        }

        /// <summary>
        /// Compares the arrays element by element over pass1's length, so pass2 must be at least
        /// that long; CheckPassword calls it only when both have five.
        /// </summary>
        private bool ComparePassword(KeyCode[] pass1, KeyCode[] pass2)
        {
            string log1 = string.Empty;
            string log2 = string.Empty;

            for (int i = 0; i < pass1.Length; i++)
                log1 += pass1[i];
            for (int i = 0; i < pass2.Length; i++)
                log2 += pass2[i];

            for (int i = 0; i < pass1.Length; i++)
                if (pass1[i] != pass2[i])
                    return false;

            return true;
        }
    }
}
