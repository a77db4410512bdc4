/*
 * Connects the game to the ValdeTro platform, which here provides only identity and
 * authentication. Init adds a listener to the scene's ValdeTroManager; once its OnInited event
 * fires, a flag turns on and ID and Nickname begin returning platform values. Auth queues a
 * command that Update polls on each call until that flag is set, after which it reports the
 * prefixed user ID. Friend, stat and achievement calls return empty results, and a static field
 * means only the first instance can be initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BellaNo;
using UnityEngine;
using UnityEngine.Events;
using FullInspector;

namespace SDK
{
    public class ValdeTroSDK : ISDKImplementation
    {
        /// <summary>
        /// Set by the first Init; any later Init call fails while it is set.
        /// </summary>
        static ValdeTroSDK Instance;

        public bool LockCloudUpdate()
        {
            return false;
        }

        [InspectorDropdownName("ValdeTro")]
        public class Creator : ISDKImplementationCreator
        {
            [SerializeField]
            uint appID;

            /// <summary>
            /// The backend name is the same prefix that ID() puts before the user number.
            /// </summary>
            public string Name { get { return ValdeTro_ID_Prefix; } }

            public bool SupportAddFriends { get { return false; } }

            public bool SupportFriends { get { return false; } }

            public bool SupportAchievements { get { return false; } }

            public ISDKImplementation GetSDK()
            {
                var sdk = new ValdeTroSDK();
                sdk.appID = appID;
                return sdk;
            }

            public void OnValidate() { }
        }
        
        public uint appID
        {
            get; private set;
        }

        public Dictionary<string, int> Stats
        {
            get
            {
                return null;
            }
        }

        public const string ValdeTro_ID_Prefix = "ValdeTro";
        

        public void AddFriend(string friendID)
        {
        }

        /// <summary>
        /// Callback used by AuthCompleted. A second Auth call replaces it, and every queued
        /// AuthCompleted then reports to the newest callback.
        /// </summary>
        Action<AuthValues> OnAuthCompleted;
        Queue<Func<bool>> Commands = new Queue<Func<bool>>();
        /// <summary>
        /// Does not complete right away: the callback runs from a later Update once the user event
        /// has fired.
        /// </summary>
        public void Auth(Action<AuthValues> onCompleted)
        {
            Commands.Enqueue(AuthCompleted);
            OnAuthCompleted = onCompleted;
        }

        /// <summary>
        /// Set by OnEventUser and never cleared here.
        /// </summary>
        bool OnEventUserFired = false;

        public void CancelAuthTicket()
        {
        }

        bool IsRunning()
        {
            return ValdeTroApi.IsInited;
        }

        /// <summary>
        /// Queued command for Auth: it returns false to stay queued until the user event, then
        /// invokes the callback and returns true so Update removes it.
        /// </summary>
        bool AuthCompleted()
        {
            if (OnEventUserFired)
            {
                OnAuthCompleted.SafeInvoke(new AuthValues { Id = ID(), Platform = Platform.ValdeTro });
                return true;
            }

            return false;
        }

        public void Destroy()
        {
        }

        public string FilterWords(string words)
        {
            return null;
        }

        public void Focus()
        {
        }

        /// <summary>
        /// Only the player's own number resolves: if ID() is "ValdeTro12345", id 12345 returns
        /// Nickname(), and any other id returns null.
        /// </summary>
        public string FriendName(ulong id)
        {
            string myid = ID();
            if (object.Equals(ValdeTro_ID_Prefix + id, myid))
                return Nickname();

            return null;
        }

        public FriendInfo[] FriendsInfo()
        {
            return null;
        }

        /// <summary>
        /// Resolves only the player's own prefixed ID; any other id returns null.
        /// </summary>
        public FriendInfo FriendsInfo(string id)
        {
            string myid = ID();
            if (string.Equals(id, myid))
            {
                var res = new FriendInfo();
                res.name = Nickname();
                res.friendID = id;
                return res;
            }

            return null;
        }

        public bool GetAchievement(Achievement ach)
        {
            return false;
        }

        /// <summary>
        /// No stats are tracked here; every name reads as -1.
        /// </summary>
        public int GetStat(string stat)
        {
            return -1;
        }

        /// <summary>
        /// Returns null on an API exception or before the user event; otherwise the prefixed ID,
        /// e.g. "ValdeTro12345".
        /// </summary>
        public string ID()
        {
            string res = "-1";

            try
            {
                res = ValdeTroApi.Instance.GetUserId().ToString();
            }
            catch (Exception)
            {
                return null;
            }

            if (!OnEventUserFired)
            {
                return null;
            }
            return string.Format("{0}{1}", ValdeTro_ID_Prefix, res);
        }

        public string FriendID()
        {
            return ID();
        }
        
        class Log : LogModule<LogModuleConfigs.ValdeTroSDK>
        {

        }

        public bool Init(SDK parent)
        {
            if (Instance != null)
            {
                LogModule<LogModuleConfigs.ValdeTroSDK>.e("Already initialized");
                return false;
            }

            Instance = this;

            // Throws NullReferenceException if no ValdeTroManager is in the scene, and Instance is
            // already set by then.
            UnityEngine.Object.FindObjectOfType<ValdeTroManager>().OnInited.AddListener(OnEventUser);

            return true;
        }

        private void OnEventUser()
        {
            OnEventUserFired = true;
        }

        public void Invite(string friendID, string connectMessage)
        {
        }

        /// <summary>
        /// Returns "loading..." before the user event, and "Player" if the API call throws.
        /// </summary>
        public string Nickname()
        {
            if (!OnEventUserFired)
            {
                return "loading...";
            }

            string res = "Player";

            try
            {
                res = ValdeTroApi.Instance.GetUserNickname();
            }
            catch (Exception)
            {
            }

            return res;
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

        /// <summary>
        /// Polls the head command once per call and removes it only when it returns true; the
        /// platform's initialization state is not checked here.
        /// </summary>
        public void Update()
        {
            if (Commands.Any())
            {
                if (Commands.Peek()())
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
    }
}
