/*
 * Provides two implementations of the SDK backend interface: one built on the Steamworks API and a
 * fallback that keeps stats and achievements only in a local cache. Each is built by its nested
 * Creator and started with Init(parent). For Steam, Init relaunches through Steam if needed,
 * attaches a SteamManager, registers Steam callbacks and queues a stats request. Stat and
 * achievement writes update the local cache first, then Steam, and queue StoreStats; Update runs
 * the head of a command queue once per call and removes it only when it returns true. Steam
 * callbacks copy stats back into the cache and pass game invites to the parent, and most Steam
 * calls first check that Steam is still running.
 */
#region Using Directives

using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;
using BellaNo;
using FullInspector;
using System.Collections;

#endregion

namespace SDK
{
    class SteamSDK : ILocalCache, ISDKImplementation
    {
        /// <summary>
        /// Receives game invites from both Steam invite callbacks; Init sets it to the parent SDK.
        /// </summary>
        IInviteReciever inviteReciever;

        public SteamSDK() { }

        [InspectorDropdownName("Steam")]
        public class Creator : ISDKImplementationCreator
        {
            [SerializeField]
            uint appID;

            [SerializeField] bool UseAppIdInName = true;

            /// <summary>
            /// Display name of the backend: appID 12345 gives "Steam:12345", or plain "Steam" when
            /// UseAppIdInName is false.
            /// </summary>
            public string Name { get { return "Steam" + (!UseAppIdInName ? string.Empty : ":" + appID); } }

            public bool SupportAddFriends { get { return true; } }

            public bool SupportFriends { get { return true; } }

            public bool SupportAchievements { get { return true; } }

            /// <summary>
            /// Builds a new SteamSDK that carries the configured app ID; nothing touches Steam
            /// until Init is called on it.
            /// </summary>
            public ISDKImplementation GetSDK()
            {
                var sdk = new SteamSDK();
                sdk.appID = appID;
                return sdk;
            }

            public void OnValidate() { }
        }

        /// <summary>
        /// App ID copied from the Creator; Init passes it to SteamManager and to
        /// RestartAppIfNecessary.
        /// </summary>
        uint appID;

        public bool LockCloudUpdate()
        {
            return false;
        }

        /// <summary>
        /// Calls back synchronously, either with the Steam ID and a hex session ticket or with null
        /// when the ticket comes back empty.
        /// </summary>
        public void Auth(Action<AuthValues> onCompleted)
        {
            string id;

            CSteamID user = SteamUser.GetSteamID();
            id = user.m_SteamID.ToString();

            string code = GetSteamAuthTicket();

            if (string.IsNullOrEmpty(code))
            {
                onCompleted.SafeInvoke(null);
                return;
            }

            onCompleted.SafeInvoke(new AuthValues
            {
                Platform = Platform.Steam,
                Ticket = code,
                Id = id
            });
        }

        /// <summary>
        /// Handle of the last ticket issued by the public GetSteamAuthTicket; CancelAuthTicket
        /// revokes this one.
        /// </summary>
        HAuthTicket Ticket;

        /// <summary>
        /// This app's game ID, set in Init. The stats callbacks compare it with each event's game
        /// ID to ignore events for other apps, and FriendsInfo(string) uses it to tell whether a
        /// friend is playing this game.
        /// </summary>
        CGameID gameID;

        private string GetSteamAuthTicket(out HAuthTicket hAuthTicket)
        {
            byte[] ticket = new byte[1024];
            uint t;
            hAuthTicket = SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out t);
            Array.Resize(ref ticket, (int)t);

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < t; i++)
            {
                sb.AppendFormat("{0:x2}", ticket[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the most recent ticket can be revoked, because each GetSteamAuthTicket call
        /// overwrites Ticket.
        /// </summary>
        public void CancelAuthTicket()
        {
            SteamUser.CancelAuthTicket(Ticket);
        }

        /// <summary>
        /// Requests a session ticket into a 1024-byte buffer, trims it to the length Steam reports
        /// and encodes it as lowercase hex, two characters per byte: bytes 0x0A and 0xFF become
        /// "0aff".
        /// </summary>
        public string GetSteamAuthTicket()
        {
            byte[] ticket = new byte[1024];
            uint t;
            Ticket = SteamUser.GetAuthSessionTicket(ticket, ticket.Length, out t);

            // Trimming keeps the unused buffer bytes out of the hex string; a reported length of 0
            // yields an empty string, which Auth treats as failure.
            Array.Resize(ref ticket, (int)t);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in ticket)
            {
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Steamworks.NET unregisters a Callback when its object is collected, so these fields keep
        /// the handlers alive for the life of this instance.
        /// </summary>
        Callback<UserStatsReceived_t> userStatsRecieved;
        Callback<UserStatsStored_t> userStatsStored;
        Callback<UserAchievementStored_t> userAchievementStored;
        Callback<GameRichPresenceJoinRequested_t> Callback_receiveInvite;
        Callback<GameConnectedFriendChatMsg_t> Callback_receiveFriendMessage;

        SDK SDK;

        /// <summary>
        /// Steam operations that Update runs in order. Each returns true once accepted and stays at
        /// the head of the queue until then, so later commands wait behind it.
        /// </summary>
        Queue<Func<bool>> asyncCommands = new Queue<Func<bool>>();

        /// <summary>
        /// Returns false, with no callbacks registered, when Steam relaunches the game, when
        /// SteamManager does not initialize, or when adding it throws.
        /// </summary>
        public bool Init(SDK parent)
        {          
            // SteamManager reads the app ID from this static, so it has to be set before the
            // component is added below.
            SteamManager.AppID = appID;
            // A true result means Steam will start the game itself, so this copy quits.
            if (SteamAPI.RestartAppIfNecessary(new AppId_t(appID)))
            {
                LogModule<LogModuleConfigs.SDK>.e("Steam not started");

                Application.Quit();
                return false;
            }

            SDK = parent;
            inviteReciever = parent;

            // The local cache is created before any Steam check, so it exists even when the steps
            // below return false.
            CreateCache(parent.Settings);

            try
            {
                // Adding the component lets SteamManager start the Steam API; Initialized is read
                // right afterwards to catch a failed start.
                parent.gameObject.AddComponent<SteamManager>();
                if (!SteamManager.Initialized)
                {
                    LogModule<LogModuleConfigs.SDK>.e("SteamManager is not initialized!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogModule<LogModuleConfigs.SDK>.e("Steam initialization failed with excetion {0}", ex);
                return false;
            }

            gameID = new CGameID(SteamUtils.GetAppID());

            LogModule<LogModuleConfigs.SDK>.i("AppID: {0}, user: {1}, SteamID: {2}.", gameID.AppID(), SteamFriends.GetPersonaName(), SteamUser.GetSteamID());

            userStatsRecieved = Callback<UserStatsReceived_t>.Create(UserStatsRecieved);
            userStatsStored = Callback<UserStatsStored_t>.Create(UserStatsStored);
            userAchievementStored = Callback<UserAchievementStored_t>.Create(UserAchievementStored);

            Callback_receiveInvite = Callback<GameRichPresenceJoinRequested_t>.Create(OnReceiveInvite);
            Callback_receiveFriendMessage = Callback<GameConnectedFriendChatMsg_t>.Create(OnReceiveFriendMessage);

            // First queued command: once Steam answers the request, UserStatsRecieved copies
            // Steam's values into the cache.
            asyncCommands.Enqueue(SteamUserStats.RequestCurrentStats);

            return true;
        }

        /// <summary>
        /// Returns true while Steam is running. On false or an exception, it destroys the
        /// SteamManager and the parent SDK component, then shows a prompt whose Yes button quits
        /// the game; every later check that fails repeats this.
        /// </summary>
        bool CheckSteamRunning()
        {
            bool res = false;
            try
            {
                res = SteamAPI.IsSteamRunning();
            }
            catch (Exception ex)
            {
                LogModule<LogModuleConfigs.SDK>.e("CheckSteamRunning steam exception {0}", ex);
                res = false;
            }

            if (res == false)
            {
                LogModule<LogModuleConfigs.SDK>.e("STEAM DISCONNECTED! TempSDK created.");

                UnityEngine.Object.DestroyImmediate(SDK.GetComponent<SteamManager>());
                UnityEngine.Object.DestroyImmediate(SDK);

                MessageBoxUI.Show(LC.T("SteamNotRunningMessage"), string.Empty, LC.T("Yes_Button_Text"), LC.T("No_Button_Text"),
                    () => Application.Quit(), () => { });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs at most one queued command per call, and only while Steam is running and
        /// SteamManager is initialized; a command that returns false is tried again on the next
        /// call.
        /// </summary>
        public void Update()
        {
            if (CheckSteamRunning() == false)
                return;

            if (!SteamManager.Initialized)
                return;

            if (asyncCommands.Any())
            {
                if (asyncCommands.Peek()())
                    asyncCommands.Dequeue();
            }
        }

        /// <summary>
        /// Checking on focus notices a closed Steam client as soon as the player returns to the
        /// game.
        /// </summary>
        public void Focus()
        {
            CheckSteamRunning();
        }

        /// <summary>
        /// Reads only the local cache; for an achievement that is not in the cache, the indexer
        /// throws KeyNotFoundException.
        /// </summary>
        public bool GetAchievement(Achievement ach)
        {
            return achievements[ach];
        }

        /// <summary>
        /// The cache is updated before the Steam check, so the unlock is kept locally even when
        /// Steam is down; the queued StoreStats uploads it later.
        /// </summary>
        public void SetAchievement(Achievement ach)
        {
            achievements[ach] = true;

            if (CheckSteamRunning() == false)
                return;

            bool res = SteamUserStats.SetAchievement(ach.name);
            asyncCommands.Enqueue(SteamUserStats.StoreStats);
        }

        /// <summary>
        /// A stat that is not in the cache reads as 0.
        /// </summary>
        public int GetStat(string stat)
        {
            int retVal;
            if (stats.TryGetValue(stat, out retVal))
                return retVal;
            return 0;
        }

        /// <summary>
        /// Follows the same order as SetAchievement: cache first, then Steam, then a queued
        /// StoreStats.
        /// </summary>
        public void SetStat(string stat, int value)
        {
            stats[stat] = value;

            if (CheckSteamRunning() == false)
                return;

            bool res = SteamUserStats.SetStat(stat, value);
            asyncCommands.Enqueue(SteamUserStats.StoreStats);
        }

        public Dictionary<string, int> Stats
        {
            get
            {
                return stats;
            }
        }

        /// <summary>
        /// Pushes every cached stat to Steam and queues a single StoreStats; ToList copies the
        /// pairs before the loop.
        /// </summary>
        public void UpdateStats()
        {
            if (CheckSteamRunning() == false)
                return;

            foreach (var stat in stats.ToList())
            {
                SteamUserStats.SetStat(stat.Key, stat.Value);
            }
            asyncCommands.Enqueue(SteamUserStats.StoreStats);
        }

        /// <summary>
        /// The cache is reset before the Steam check, so local values reset even offline. The Steam
        /// reset includes achievements (true); the queued StoreStats commits it, and the queued
        /// RequestCurrentStats then refreshes the cache through UserStatsRecieved.
        /// </summary>
        public void ResetStats()
        {
            CreateCache(SDK.Settings);

            if (CheckSteamRunning() == false)
                return;

            SteamUserStats.ResetAllStats(true);
            asyncCommands.Enqueue(SteamUserStats.StoreStats);
            asyncCommands.Enqueue(SteamUserStats.RequestCurrentStats);
        }

        public void Destroy()
        {
        }

        /// <summary>
        /// For every key already in the cache, copies Steam's achievement and stat values into it;
        /// a key Steam rejects keeps its local value and is logged. Events for another game, or
        /// with a result other than OK, are ignored.
        /// </summary>
        void UserStatsRecieved(UserStatsReceived_t userStats)
        {
            if (CheckSteamRunning() == false)
                return;

            LogModule<LogModuleConfigs.SDK>.i("UserStatsReceived_t result is {0}!", userStats.m_eResult);

            if ((ulong)gameID != userStats.m_nGameID || userStats.m_eResult != EResult.k_EResultOK)
                return;

            // The keys are copied first because assigning through the indexer while enumerating
            // the dictionary's Keys can throw InvalidOperationException.
            var achList = achievements.Keys.ToList();

            foreach (var ach in achList)
            {
                // Steam is checked again for each key, so the loop stops as soon as Steam goes
                // down.
                if (CheckSteamRunning() == false)
                    return;

                bool achieved;
                bool success = SteamUserStats.GetAchievement(ach.name, out achieved);
                if (success)
                {
                    achievements[ach] = achieved;
                }
                else
                {
                    LogModule<LogModuleConfigs.SDK>.e("SteamUserStats.GetAchievement failed for Achievement {0}! Is it registered in the Steam Partner site?", ach.name);
                }
            }

            var statsList = stats.Keys.ToList();

            foreach (var stat in statsList)
            {
                if (CheckSteamRunning() == false)
                    return;

                int achieved;
                bool success = SteamUserStats.GetStat(stat, out achieved);
                if (success)
                {
                    stats[stat] = achieved;
                }
                else
                {
                    LogModule<LogModuleConfigs.SDK>.e("SteamUserStats.GetStat failed for Stat {0}! Is it registered in the Steam Partner site?", stat);
                }
            }
        }

        /// <summary>
        /// k_EResultInvalidParam means Steam rejected some of the stored values. A synthesized OK
        /// stats-received event for this game re-runs the read-back, so the cache takes Steam's
        /// values again.
        /// </summary>
        void UserStatsStored(UserStatsStored_t userStats)
        {
            if (CheckSteamRunning() == false)
                return;

            if ((ulong)gameID != userStats.m_nGameID)
                return;

            if (userStats.m_eResult == EResult.k_EResultInvalidParam)
            {
                LogModule<LogModuleConfigs.SDK>.e("StoreStats - some failed to validate!");

                var empty = new UserStatsReceived_t();
                empty.m_eResult = EResult.k_EResultOK;
                empty.m_nGameID = (ulong)gameID;
                UserStatsRecieved(empty);
            }
        }

        /// <summary>
        /// Only logs. A max progress of 0 marks a full unlock; any other value means the event
        /// reports progress toward it.
        /// </summary>
        void UserAchievementStored(UserAchievementStored_t userAchievement)
        {
            if (CheckSteamRunning() == false)
                return;

            if ((ulong)gameID != userAchievement.m_nGameID)
                return;

            string ach = userAchievement.m_rgchAchievementName;

            if (userAchievement.m_nMaxProgress == 0)
            {
                LogModule<LogModuleConfigs.SDK>.i("Achievement {0} stored!", ach);
            }
            else
            {
                LogModule<LogModuleConfigs.SDK>.i("Achievement {0} progress callback, ({1}, {2})", ach, userAchievement.m_nCurProgress, userAchievement.m_nMaxProgress);
            }
        }

        /// <summary>
        /// Rich-presence join request: passed on with the friend's 64-bit ID as a decimal string
        /// and true as the last argument.
        /// </summary>
        void OnReceiveInvite(GameRichPresenceJoinRequested_t info)
        {
            LogModule<LogModuleConfigs.SDK>.i("Friend SteamID: {0} ask you to connect with message {1}", info.m_steamIDFriend, info.m_rgchConnect);
            inviteReciever.RecieveInvite(info.m_steamIDFriend.ToString(), info.m_rgchConnect, true);
        }

        /// <summary>
        /// friendID is expected to be a decimal 64-bit Steam ID, in the form that ID() and
        /// FriendsInfo produce.
        /// </summary>
        public void Invite(string friendID, string connectMessage)
        {
            ulong id;

            if (!ulong.TryParse(friendID, out id))
            {
                Debug.Log("Could not find UINT64 in steamFriend");
            }

            CSteamID steamOwned = new CSteamID(id);
            bool value = SteamFriends.InviteUserToGame(steamOwned, connectMessage);

        }

        /// <summary>
        /// Only chat entries of the invite-game type count as invites, and they are passed on with
        /// false as the last argument; a return of 0 means no message text was read.
        /// </summary>
        void OnReceiveFriendMessage(GameConnectedFriendChatMsg_t info)
        {
            string tempString;
            EChatEntryType chatType;

            int ret = SteamFriends.GetFriendMessage(info.m_steamIDUser, info.m_iMessageID, out tempString, 8200, out chatType);

            if ((ret != 0) && chatType == EChatEntryType.k_EChatEntryTypeInviteGame)
            {
                LogModule<LogModuleConfigs.SDK>.i("Invite from chat {0} {1}", info.m_steamIDUser, tempString);
                inviteReciever.RecieveInvite(info.m_steamIDUser.ToString(), tempString, false);
            }
        }

        /// <summary>
        /// Opens the Steam overlay's add-friend dialog for that user rather than adding the friend
        /// directly.
        /// </summary>
        public void AddFriend(string friendID)
        {
            ulong id;

            if (!ulong.TryParse(friendID, out id))
            {
                Debug.Log("Could not find UINT64 in steamFriend");
            }

            CSteamID steamOwned = new CSteamID(id);
            SteamFriends.ActivateGameOverlayToUser("friendadd", new CSteamID(id));
        }

        public string Nickname()
        {
            return SteamFriends.GetFriendPersonaName(SteamUser.GetSteamID());
        }

        public string FriendName(ulong ID)
        {
            return SteamFriends.GetFriendPersonaName(new CSteamID(ID));
        }

        /// <summary>
        /// Builds one friend's info from a decimal Steam ID and returns null when id does not
        /// parse. inGame is set only when Steam reports a game for the friend, and is true only
        /// when that game is this app.
        /// </summary>
        public FriendInfo FriendsInfo(string id)
        {
            ulong stID = 0;
            if (ulong.TryParse(id, out stID))
            {
                CSteamID uid = new CSteamID(stID);

                FriendInfo info = new FriendInfo();

                info.name = FriendName(uid);
                info.friendID = id;
                info.status = Status(uid);
                info.avatar = Avatar(uid);

                FriendGameInfo_t _friendGameInfo;

                if (SteamFriends.GetFriendGamePlayed(uid, out _friendGameInfo))
                {
                    info.inGame = _friendGameInfo.m_gameID == gameID;
                }

                return info;
            }

            return null;
        }

        public string ID()
        {
            CSteamID user = SteamUser.GetSteamID();
            return user.m_SteamID.ToString();
        }

        public string FriendID()
        {
            return ID();
        }

        /// <summary>
        /// GetFriendCount returns -1 when the user is not logged on; that is clamped to 0, so an
        /// empty array comes back.
        /// </summary>
        public FriendInfo[] FriendsInfo()
        {
            int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

            if (friendCount == -1)
                friendCount = 0;

            FriendInfo[] result = new FriendInfo[friendCount];
            for (int i = 0; i < friendCount; i++)
            {
                CSteamID friendSteamId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                result[i] = new FriendInfo();
                result[i].name = FriendName(friendSteamId);
                result[i].friendID = friendSteamId.m_SteamID.ToString();
                result[i].status = Status(friendSteamId);
                result[i].avatar = Avatar(friendSteamId);
            }

            return result;
        }

        /// <summary>
        /// Fetches the friend's medium avatar as RGBA pixels and returns it as a texture, or null
        /// when Steam gives no size or no pixels for it.
        /// </summary>
        Texture2D Avatar(CSteamID friendSteamId)
        {
            int friendAvatar = SteamFriends.GetMediumFriendAvatar(friendSteamId);
            uint width, height;
            bool success = SteamUtils.GetImageSize(friendAvatar, out width, out height);
            Texture2D userImage = null;

            if (success)
            {
                // Uses four bytes per pixel, so a 64×64 avatar needs 16384 bytes.
                byte[] image = new byte[(int)(width * height * 4)];
                success = SteamUtils.GetImageRGBA(friendAvatar, image, (int)(width * height * 4));

                if (success)
                {
                    // Created without mipmaps and with linear color (last argument true).
                    userImage = new Texture2D((int)width, (int)height, TextureFormat.RGBA32, false, true);
                    int h = (int)height;
                    int w = (int)width * 4;
                    // Steam delivers rows top to bottom, while Unity's raw texture data starts at
                    // the bottom row, so rows of w bytes are swapped in place: row 0 with row h-1,
                    // row 1 with row h-2, and so on; for an odd h the middle row stays put.
                    for (int y = 0; y < h / 2; y++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            var tm = image[y * w + x];
                            image[y * w + x] = image[(h - y - 1) * w + x];
                            image[(h - y - 1) * w + x] = tm;
                        }
                    }
                    userImage.LoadRawTextureData(image);
                    userImage.Apply();
                }
            }
            return userImage;
        }

        string FriendName(CSteamID friendSteamId)
        {
            return SteamFriends.GetFriendPersonaName(friendSteamId);
        }

        /// <summary>
        /// Maps a persona state to a localization key: offline gives the offline key, every other
        /// listed state gives the online key, and any unlisted state gives an empty string.
        /// </summary>
        string Status(CSteamID friendSteamId)
        {
            EPersonaState state = SteamFriends.GetFriendPersonaState(friendSteamId);
            string result = string.Empty;
            switch (state)
            {
                case EPersonaState.k_EPersonaStateOffline:
                    result = "Coop_PlayerStatus_Offline";
                    break;
                case EPersonaState.k_EPersonaStateAway:
                    result = "Coop_PlayerStatus_Online";
                    break;
                case EPersonaState.k_EPersonaStateBusy:
                    result = "Coop_PlayerStatus_Online";
                    break;
                case EPersonaState.k_EPersonaStateLookingToPlay:
                    result = "Coop_PlayerStatus_Online";
                    break;
                case EPersonaState.k_EPersonaStateLookingToTrade:
                    result = "Coop_PlayerStatus_Online";
                    break;
                case EPersonaState.k_EPersonaStateMax:
                    result = "Coop_PlayerStatus_Online";
                    break;
                case EPersonaState.k_EPersonaStateOnline:
                    result = "Coop_PlayerStatus_Online";
                    break;
                case EPersonaState.k_EPersonaStateSnooze:
                    result = "Coop_PlayerStatus_Online";
                    break;
            }

            return result;
        }

        public void QuitSDK()
        {
        }

        /// <summary>
        /// Fills friendsData synchronously with the same data as FriendsInfo() and reports it as
        /// current.
        /// </summary>
        public SDKFriendsInfo RequestFriendsInfo(FriendsReporter reporter, out FriendInfo[] friendsData)
        {
            int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);

            if (friendCount == -1)
                friendCount = 0;

            friendsData = new FriendInfo[friendCount];
            for (int i = 0; i < friendCount; i++)
            {
                CSteamID friendSteamId = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                friendsData[i] = new FriendInfo();
                friendsData[i].name = FriendName(friendSteamId);
                friendsData[i].friendID = friendSteamId.m_SteamID.ToString();
                friendsData[i].status = Status(friendSteamId);
                friendsData[i].avatar = Avatar(friendSteamId);
            }
            return SDKFriendsInfo.ACTUAL;
        }

        public string FilterWords(string words)
        {
            return words;
        }

        public void OnLinkedCustomID(string newId)
        {
            
        }
    }

    /// <summary>
    /// Fallback backend with no platform behind it: stats and achievements live only in the local
    /// cache, friend calls return nothing, and Update shows the Steam-not-running prompt.
    /// </summary>
    class TempSDK : ILocalCache, ISDKImplementation
    {
        [InspectorDropdownName(null)]
        public class Creator : ISDKImplementationCreator
        {
            public string Name { get { return "Temp"; } }

            public string Prefix { get { return string.Empty; } }

            public bool SupportAddFriends { get { return false; } }

            public bool SupportFriends { get { return false; } }

            public bool SupportAchievements { get { return false; } }

            public ISDKImplementation GetSDK()
            {
                return new TempSDK();
            }

            public void OnValidate()
            {
            }
        }

        /// <summary>
        /// Set on the first Update, so the prompt appears only once per instance.
        /// </summary>
        bool ShowMessage = false;

        public bool Init(SDK parent)
        {
            CreateCache(parent.Settings);
            return true;
        }

        public void Update()
        {
            if (!ShowMessage)
            {
                ShowMessage = true;
                MessageBoxUI.Show(LC.T("SteamNotRunningMessage"), string.Empty, LC.T("Yes_Button_Text"), LC.T("No_Button_Text"),
                    () => Application.Quit(), () => { });
            }
        }

        public void Focus()
        {
        }

        /// <summary>
        /// Returns false when the cache is null; an achievement that is missing from a non-null
        /// cache still makes the indexer throw.
        /// </summary>
        public bool GetAchievement(Achievement ach)
        {
            return achievements != null && achievements[ach];
        }

        public void SetAchievement(Achievement ach)
        {
            if (achievements != null)
                achievements[ach] = true;
        }

        public int GetStat(string stat)
        {
            // A null cache, or a stat that is not in it, reads as 0.
            if (stats == null)
                return 0;

            int retVal;
            if (stats.TryGetValue(stat, out retVal))
                return retVal;

            return 0;
        }

        public Dictionary<string, int> Stats
        {
            get
            {
                return stats;
            }
        }

        public void SetStat(string stat, int value)
        {
            if (stats != null) stats[stat] = value;
        }

        public void UpdateStats()
        {
        }

        public void ResetStats()
        {
        }

        public void Destroy()
        {
        }

        public void Invite(string friendID, string connectMessage)
        {
        }

        public void AddFriend(string friendID)
        {
        }

        /// <summary>
        /// Uses the operating-system account name as the nickname.
        /// </summary>
        public string Nickname()
        {
            return System.Environment.UserName;
        }

        public string FriendName(ulong ID)
        {
            return "Friend";
        }

        public string ID()
        {
            return string.Empty;
        }

        public string FriendID()
        {
            return ID();
        }

        public FriendInfo[] FriendsInfo()
        {
            return null;
        }

        public void QuitSDK()
        {
        }

        public SDKFriendsInfo RequestFriendsInfo(FriendsReporter reporter, out FriendInfo[] friendsData)
        {
            friendsData = null;
            return SDKFriendsInfo.NONE;
        }

        public FriendInfo FriendsInfo(string id)
        {
            return null;
        }

        public string FilterWords(string words)
        {
            return words;
        }

        /// <summary>
        /// Completes at once with the Local platform and with no ticket or ID.
        /// </summary>
        public void Auth(Action<AuthValues> onCompleted)
        {
            onCompleted.SafeInvoke(new AuthValues { Platform = Platform.Local });
        }

        public void CancelAuthTicket()
        {
        }

        public bool LockCloudUpdate()
        {
            return false;
        }

        public void OnLinkedCustomID(string newId)
        {
        }
    }
}
