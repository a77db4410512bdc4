/*
 * Adapts the KartridgeBindings native calls to ISDKImplementation, and most platform features
 * return fixed values or do nothing. Init stores the single live instance in a static field and
 * hands a static delegate to the native event listener. Native events therefore reach
 * HandleKongregateEvent only while Instance is set. A "user" event sets OnEventUserFired, which
 * gates ID, Nickname and auth. Auth only queues a polling check. Update pumps the native API and
 * then tests the head of that queue once per frame, so the auth callback fires from Update on the
 * first frame after the user event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using static Kongregate.KartridgeBindings;

namespace LogModuleConfigs
{
    /// <summary>
    /// Empty configuration type that shares the SDK class's name; the nested Log class inside
    /// SDK.KartridgeSDK uses it as its type argument.
    /// </summary>
    public class KartridgeSDK : LogModuleConfigFromLogSettings<KartridgeSDK>
    { }
}

namespace SDK
{
    public class KartridgeSDK : ISDKImplementation
    {
        #region Constants

        public const string Kartridge_ID_Prefix = "Kartridge";

        #endregion Constants

        #region Callback Actions

        /// <summary>
        /// Set by Init and cleared by Destroy; the static callback forwards to it, and a non-null
        /// value makes a second Init fail.
        /// </summary>
        static KartridgeSDK Instance;
        Action<AuthValues> OnAuthCompleted;

        #endregion Callback Actions

        #region Variables

        /// <summary>
        /// Polled commands that return true when finished; only the head runs, at most once per
        /// Update, so one returning false blocks those behind it.
        /// </summary>
        Queue<Func<bool>> Commands = new Queue<Func<bool>>();

        bool OnEventUserFired;

        #endregion Variables

        #region Methods

        bool IsRunning()
        {
            return KongregateAPI_IsReady() && KongregateAPI_IsConnected();
        }

        /// <summary>
        /// Queued by Auth; returns false until the user event arrives, then reports an id such as
        /// "Kartridge42" for user id 42 and lets Update dequeue it.
        /// </summary>
        bool AuthCompleted ()
        {
            if (OnEventUserFired)
            {
                var auth = new AuthValues()
                {
                    Id = ID(),
                    Platform = Platform.Kartridge
                };
                OnAuthCompleted.SafeInvoke(auth);
                return true;
            }
            return false;
        }

        #endregion Methods

        #region Implementation

        public uint appID { get; private set; }

        public bool LockCloudUpdate ()
        {
            return false;
        }

        public Dictionary<string, int> Stats => null;

        public void AddFriend(string friendID)
        {

        }

        /// <summary>
        /// Calling Auth twice queues two checks that both invoke the most recently stored callback,
        /// on consecutive frames after the user event.
        /// </summary>
        public void Auth(Action<AuthValues> onCompleted)
        {
            Commands.Enqueue(AuthCompleted);
            OnAuthCompleted = onCompleted;
        }

        public void CancelAuthTicket()
        {

        }

        public void Destroy()
        {
            // Clearing Instance lets a later Init pass its single-instance check and makes
            // OnKongregateEvent drop further native events.
            KongregateAPI_Shutdown();
            Instance = null;
        }
        
        public string FilterWords(string words)
        {
            return null;
        }

        public void Focus()
        {

        }

        public string FriendName(ulong id)
        {
            string ID = this.ID();
            // id is the bare numeric user id; it matches only the current user, e.g. 42 becomes
            // "Kartridge42" and is compared with ID().
            if ((Kartridge_ID_Prefix + id).Equals(ID))
                return Nickname();
            return null;
        }

        public FriendInfo[] FriendsInfo()
        {
            return null;
        }

        public FriendInfo FriendsInfo(string id)
        {
            string ID = this.ID();

            // Unlike FriendName, this compares the full prefixed form, so only the current user's
            // own "Kartridge..." id yields an entry.
            if (string.Equals(id, ID))
            {
                var friend = new FriendInfo();
                friend.name = Nickname();
                friend.friendID = id;

                return friend;
            }

            return null;
        }

        public bool GetAchievement(Achievement ach)
        {
            return false;
        }

        public int GetStat(string stat)
        {
            return -1;
        }

        public string ID()
        {
            if (!OnEventUserFired)
                return null;

            return string.Format ("{0}{1}", Kartridge_ID_Prefix, KongregateServices_GetUserId().ToString());
        }

        public string FriendID()
        {
            return ID();
        }

        public bool Init(SDK parent)
        {
            // When a restart is requested the process quits and Init reports failure.
            if (KongregateAPI_RestartWithKartridgeIfNeeded(appID))
            {
                Log.e("Kartridge not started. Request lauch Kartridge");
                Application.Quit();
                return false;
            }

            if (!KongregateAPI_Initialize(null))
            {
                Log.e("Could not initialize Kartridge API");
                return false;
            }

            // This check follows native initialization, so a repeated call still reaches
            // KongregateAPI_Initialize before returning false.
            if (Instance != null)
            {
                Log.e("Already initialized");
                return false;
            }
            Instance = this;

            // Kept in a static field so the delegate stays reachable while native code holds it; a
            // delegate passed to native code can be collected once nothing managed refers to it.
            if (ik == null)
            {
                ik = OnKongregateEvent;
            }

            KongregateAPI_SetEventListener(ik);

            return true;
        }

        static KongregateEventListener ik;

        /// <summary>
        /// On ahead-of-time compiled platforms native code can only call a static method carrying
        /// this attribute, so events are forwarded from here to the instance.
        /// </summary>
        [MonoPInvokeCallback(typeof(KongregateEventListener))]
        public static void OnKongregateEvent(string eventName, string eventPayload)
        {
            if (Instance != null)
            {
                Instance.HandleKongregateEvent(eventName, eventPayload);
            }
        }

        void HandleKongregateEvent(string eventName, string eventPayload)
        {
            switch (eventName)
            {
                case "user":
                    OnEventUser(eventPayload);
                    break;

            }
        }


        void OnEventUser(string eventPayLoad)
        {
            OnEventUserFired = true;
        }

        public void Invite(string friendID, string connectMessage)
        {

        }

        public string Nickname()
        {
            if (!OnEventUserFired)
                return "loading...";

            return KongregateServices_GetUsername();
        }

        public void QuitSDK()
        {

        }

        public SDKFriendsInfo RequestFriendsInfo(FriendsReporter reporter, out FriendInfo[] friendsData)
        {
            friendsData = null;
            return SDKFriendsInfo.NONE;
        }

        public void ResetStats()
        {

        }

        public void SetAchievement(Achievement ach)
        {

        }

        public void SetStat(string stat, int value)
        {

        }

        public void Update()
        {
            KongregateAPI_Update();

            if (Commands.Any())
            {
                // Peeking before dequeuing keeps an unfinished command at the head so it is
                // retried next frame.
                if (Commands.Peek().Invoke())
                {
                    Commands.Dequeue();
                }
            }
        }

        public void UpdateStats()
        {

        }

        public void OnLinkedCustomID(string newId)
        {
            
        }



        #endregion Implementation

        [InspectorDropdownName(Kartridge_ID_Prefix)]
        public class Creator : ISDKImplementationCreator
        {
            [SerializeField]
            private uint appID;

            public string Name => Kartridge_ID_Prefix;

            public bool SupportAddFriends => false;

            public bool SupportFriends => false;

            public bool SupportAchievements => false;

            public ISDKImplementation GetSDK()
            {
                // appID has a private setter, reachable here because Creator is nested inside
                // KartridgeSDK.
                return new KartridgeSDK() { appID = appID };
            }

            public void OnValidate()
            {
                
            }
        }

        class Log : LogModule<LogModuleConfigs.KartridgeSDK>
        { }
    }
}
