/*
 * Puts one platform implementation behind a scene object that survives scene loads, and routes
 * stats, achievements, identity, friends and invites to it. GetOrCreate loads SDKSettings from
 * Resources, creates the object, takes the implementation from the settings' creator and calls
 * Init. Init switches to TempSDK when no implementation was chosen or its Init fails. Most public
 * methods return a default when impl is null, but Update calls impl directly. Setting a stat
 * re-checks every achievement. Invites that arrive through the explicit IInviteReciever method are
 * passed to each subscribed receiver.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SDK
{
    /// <summary>
    /// Logging entry point for this namespace, configured by the LogModuleConfigs.SDK type.
    /// </summary>
    public class Log : LogModule<LogModuleConfigs.SDK>
    {
    }

    public class SDK : MonoBehaviour, IInviteReciever
    {
        public SDKSettings Settings { get; private set; }

        private ISDKImplementation impl;

        /// <summary>
        /// Shared instance. It is set by GetOrCreate, or by Init on a component placed in a scene,
        /// and cleared by Destroy.
        /// </summary>
        private static SDK Instance;
        /// <summary>
        /// The list is static, so subscriptions outlive any SDK instance. This class never removes
        /// entries, and a receiver subscribed twice gets each invite twice.
        /// </summary>
        static List<IInviteReciever> InviteRecievers = new List<IInviteReciever>();

        /// <summary>
        /// False when there is no instance, settings or creator. Otherwise the flag comes from the
        /// creator rather than from impl, so after a TempSDK fallback it still reports the
        /// creator's value.
        /// </summary>
        public static bool SupportAchievements
        {
            get
            {
                return Instance != null && Instance.Settings != null && Instance.Settings.SDK != null ? Instance.Settings.SDK.SupportAchievements : false;
            }
        }
        public static bool SupportFriends
        {
            get
            {
                return Instance != null && Instance.Settings != null && Instance.Settings.SDK != null ? Instance.Settings.SDK.SupportFriends : false;
            }
        }

        public static void Subscribe(IInviteReciever inviteReciever)
        {
            InviteRecievers.Add(inviteReciever);
        }

        /// <summary>
        /// Unity's bool test on Instance treats a destroyed object as missing, so a new object is
        /// built in that case. Without an SDKSettings resource this logs and returns null.
        /// </summary>
        public static SDK GetOrCreate()
        {
            if (!Instance)
            {
                var settings = Resources.Load<SDKSettings>("SDKSettings");
                if (settings)
                {
                    var go = new GameObject("SDK");
                    DontDestroyOnLoad(go);
                    Instance = go.AddComponent<SDK>();
                    Instance.Settings = settings;
                    // Settings.SDK must be set before Init runs, because Init only falls back to
                    // TempSDK when impl is null or its Init fails.
                    Instance.impl = settings.SDK != null ? settings.SDK.GetSDK() : null;
                    Instance.Init();
                }
                else
                {
                    Log.e("SDKSettings not found in Resource folder");
                }
            }
            return Instance;
        }

        /// <summary>
        /// Ensures impl is filled in: a TempSDK replaces it when none was chosen or when its Init
        /// returns false.
        /// </summary>
        protected void Init()
        {
            // An existing Instance is kept. A second SDK placed in a scene still initializes its
            // own impl but does not become the shared one.
            if (Instance == null)
                Instance = this;

            if (impl == null)
            {
                Log.e("Please choose some sdk before start!");
                impl = new TempSDK();
            }

            bool success = impl.Init(this);

            if (!success)
            {
                impl = new TempSDK();
                success = impl.Init(this);
            }
        }

        /// <summary>
        /// Runs from OnDestroy. Clearing Instance makes the next GetOrCreate build a new object.
        /// </summary>
        protected void Destroy()
        {
            if (impl != null)
                impl.Destroy();
            Instance = null;
        }

        void Start()
        {
            // An SDK component placed in a scene directly has no impl until it starts here.
            if (impl == null)
                Init();
        }

        void Update()
        {
            // This has no null check, unlike the other calls. It relies on Init always assigning
            // impl, from GetOrCreate or from Start.
            impl.Update();
        }

        void OnApplicationFocus(bool focus)
        {
        }

        void OnDestroy()
        {
            Destroy();
        }

        void OnApplicationQuit()
        {
            QuitSDK();
        }

        /// <summary>
        /// Pushes stats through impl, then re-checks achievements against them.
        /// </summary>
        void UpdateStats()
        {
            if (impl == null)
                return;

            impl.UpdateStats();
            UpdateAchievements();
        }

        /// <summary>
        /// Reports locked (true) when there is no impl.
        /// </summary>
        public bool LockCloudUpdate()
        {
            if (impl == null)
                return true;

            return impl.LockCloudUpdate();
        }

        /// <summary>
        /// Without an impl the callback still runs with an empty AuthValues, so every caller gets a
        /// reply.
        /// </summary>
        public void Auth(Action<AuthValues> onCompleted)
        {
            if (impl != null)
                impl.Auth(onCompleted);
            else
                onCompleted.Invoke(new AuthValues());
        }

        public void CancelAuthTicket()
        {
            if (impl == null)
                return;

            impl.CancelAuthTicket();
        }

        public void ResetStats()
        {
            if (impl == null)
                return;

            impl.ResetStats();
        }

        public void OnLinkedCustomID(string newId)
        {
            if (impl != null)
            {
                impl.OnLinkedCustomID(newId);
            }
        }

        /// <summary>
        /// Writes every stat and the state of each configured achievement to the error log, one per
        /// line.
        /// </summary>
        public static void LogStatsMenu()
        {
            if (Instance)
            {
                string s = string.Empty;
                foreach (var pair in Instance.Stats)
                {
                    s += pair.Key + " " + pair.Value + "\n";
                }
                Log.e(s);

                s = "Achievelents\n";
                foreach (var pair in Instance.Settings.Achievements)
                {
                    s += pair.name + " " + Instance.GetAchievement(pair) + "\n";
                }
                Log.e(s);

            }
            else
            {
                Log.e("SDK not found");
            }
        }

        /// <summary>
        /// Skips achievements already granted and grants any whose conditions all hold. All returns
        /// true for an empty condition list, so an achievement with no conditions is granted on the
        /// first pass.
        /// </summary>
        public void UpdateAchievements()
        {
            if (impl == null)
            {
                return;
            }

            foreach (var complexAchievement in Settings.Achievements)
            {
                if (complexAchievement != null)
                    Debug.LogFormat("UpdateAchievement [{0}]", complexAchievement.name);

                if (GetAchievement(complexAchievement))
                    continue;

                if (complexAchievement.Conditions.All(c => c.IsCompleted(this)))
                    SetAchievement(complexAchievement);
            }
        }

        public int GetStat(string stat)
        {
            // Without an impl, any stat reads as 0.
            return impl != null ? impl.GetStat(stat) : 0;
        }

        public void SetStat(string stat, int value)
        {
            if (impl == null)
                return;

            impl.SetStat(stat, value);
            // Each stat change triggers a full achievement pass, so conditions that read this stat
            // see the new value at once.
            UpdateAchievements();
        }

        public Dictionary<string, int> Stats
        {
            get
            {
                return impl != null ? impl.Stats : null;
            }
        }

        public bool GetAchievement(Achievement ach)
        {
            return impl != null && impl.GetAchievement(ach);
        }

        public void SetAchievement(Achievement ach)
        {
            if (impl == null)
                return;

            Log.i("Achieved {0}!", ach.name);
            impl.SetAchievement(ach);
        }

        public void InviteFriend(string friendID, string connectMessage)
        {
            if (impl == null)
                return;

            impl.Invite(friendID, connectMessage);
        }

        public void AddFriend(string friendID)
        {
            if (impl == null)
                return;

            impl.AddFriend(friendID);
        }

        public string NickName()
        {
            // Random.Range with int bounds excludes the maximum, so the placeholder runs from
            // Player1000 to Player99998 and differs on each call.
            if (impl == null)
                return "Player" + UnityEngine.Random.Range(1000, 99999);

            return impl.Nickname();
        }

        public FriendInfo FriendInfo(string ID)
        {
            if (impl == null)
                return null;
            return impl.FriendsInfo(ID);
        }

        /// <summary>
        /// Only ids that parse as ulong go to impl: "123" is looked up as 123, while "abc" or an
        /// empty string is returned unchanged.
        /// </summary>
        public string FriendName(string ID)
        {
            if (impl == null)
                return "No impl friendname";

            ulong gid = 0;
            if(ulong.TryParse(ID, out gid))
                return impl.FriendName(gid);
            return ID;
        }

        /// <summary>
        /// Falls back to the stored network GUID when impl is absent or reports an empty id or "0",
        /// so the result is never empty.
        /// </summary>
        public string ID()
        {
            if (impl == null)
                return GetNetworkGUID();

            var id = impl.ID();

            return string.IsNullOrEmpty(id) || id == "0" ? GetNetworkGUID() : id;
        }

        public string FriendId()
        {
            if (impl == null)
                return GetNetworkGUID();

            var id = impl.FriendID();
            return string.IsNullOrEmpty(id) || id == "0" ? GetNetworkGUID() : id;
        }

        /// <summary>
        /// Filtering runs only when the settings enable it and impl exists; otherwise the text is
        /// returned as given.
        /// </summary>
        public string FilterWords(string words)
        {
            if (!Settings.FilterChatWords || impl == null)
                return words;

            return impl.FilterWords(words);
        }

        public FriendInfo[] FriendsInfo()
        {
            Log.i("Requested Friedns Info from SDK");
            return impl == null ? null : impl.FriendsInfo();
        }

        public void QuitSDK()
        {
            if (impl == null)
                return;

            impl.QuitSDK();
        }

        #region Timer System

        /// <summary>
        /// An iterator method: nothing runs until it is enumerated, and then it yields a single
        /// null.
        /// </summary>
        public IEnumerable StartTimer()
        {
            yield return null;
        }

        #endregion

        public SDKFriendsInfo RequestFriendsInfo(FriendsReporter reporter, out FriendInfo[] friendsDetails)
        {
            if (impl == null)
            {
                friendsDetails = null;
                return SDKFriendsInfo.NONE;
            }

            return impl.RequestFriendsInfo(reporter, out friendsDetails);
        }


#region NetworkID
        /// <summary>
        /// Creates a GUID once and stores it under the "NetworkID" PlayerPrefs key, so later calls
        /// and later sessions return the same id.
        /// </summary>
        string GetNetworkGUID()
        {
            string id = PlayerPrefs.GetString("NetworkID");
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString();
                PlayerPrefs.SetString("NetworkID", id);
            }
            return id;
        }
#endregion


#region IInviteReciever
        /// <summary>
        /// Explicit implementation, so it is reached only through an IInviteReciever reference, as
        /// LocalSDKSettings does. Receivers are called in subscription order.
        /// </summary>
        void IInviteReciever.RecieveInvite(string friendId, string sessionId, bool forceAccept)
        {
            foreach(var item in InviteRecievers)
            {
                item.RecieveInvite(friendId, sessionId, forceAccept);
            }
        }

#endregion

        /// <summary>
        /// Returns the implementation's class name, for example MobileSDK, or TempSDK after a
        /// fallback.
        /// </summary>
        public string PlatfromName()
        {
            if (impl == null)
                return "NONE";
            return impl.GetType().Name;
        }
    }
}
