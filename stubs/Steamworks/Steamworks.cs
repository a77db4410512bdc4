// Stand-in for the Steamworks API: one local Steam client kept in memory. The host sets the user,
// friends, known stats and achievements, join requests and chat invites (SteamClient); callbacks
// are delivered on SteamAPI.RunCallbacks. A steam_appid.txt in the working folder stands for a
// game started through the client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    /// <summary>
    /// SteamClient's static fields hold the whole simulated Steam client. The host defines stats,
    /// achievements and friends and queues join requests and chats, and the API classes read and
    /// change that state. A queued value reaches each handler registered through
    /// Callback&lt;T&gt;.Create whose type matches, but only when RunCallbacks runs while the
    /// client is Running and initialized after a successful Init. Shutdown drops both the handlers
    /// and the queue. Stats have two copies: RequestCurrentStats copies the stored values into
    /// working ones, and StoreStats writes them back.
    /// </summary>
    public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultInvalidParam = 8 }

    public enum EChatEntryType { k_EChatEntryTypeInvalid = 0, k_EChatEntryTypeChatMsg = 1, k_EChatEntryTypeInviteGame = 3 }

    [Flags]
    public enum EFriendFlags { k_EFriendFlagNone = 0, k_EFriendFlagImmediate = 4 }

    public enum EPersonaState
    {
        k_EPersonaStateOffline, k_EPersonaStateOnline, k_EPersonaStateBusy, k_EPersonaStateAway, k_EPersonaStateSnooze,
        k_EPersonaStateLookingToTrade, k_EPersonaStateLookingToPlay, k_EPersonaStateInvisible, k_EPersonaStateMax
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;
        public HAuthTicket(uint value) { m_HAuthTicket = value; }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
        public AppId_t AppID() { return new AppId_t((uint)m_GameID); }
        public static explicit operator ulong(CGameID id) { return id.m_GameID; }
        public static bool operator ==(CGameID a, CGameID b) { return a.m_GameID == b.m_GameID; }
        public static bool operator !=(CGameID a, CGameID b) { return !(a == b); }
        public override bool Equals(object other) { return other is CGameID && this == (CGameID)other; }
        public override int GetHashCode() { return m_GameID.GetHashCode(); }
        public override string ToString() { return m_GameID.ToString(); }
    }

    public struct FriendGameInfo_t { public CGameID m_gameID; }
    public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
    public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
    public struct UserAchievementStored_t { public ulong m_nGameID; public string m_rgchAchievementName; public uint m_nCurProgress; public uint m_nMaxProgress; }
    public struct GameRichPresenceJoinRequested_t { public CSteamID m_steamIDFriend; public string m_rgchConnect; }
    public struct GameConnectedFriendChatMsg_t { public CSteamID m_steamIDUser; public int m_iMessageID; }

    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        readonly DispatchDelegate func;

        Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            SteamClient.handlers.Add(value => { if (value is T) callback.func((T)value); });
            return callback;
        }
    }

    /// <summary>A friend of the local user, as the host sets it.</summary>
    public class SteamFriend
    {
        public ulong Id;
        public string Name;
        public EPersonaState State;
        public uint GamePlayed;
        /// <summary>The medium avatar, rows top first, 4 bytes a pixel; null while it is not loaded.</summary>
        public byte[] Avatar;
        public int AvatarWidth;
        public int AvatarHeight;
    }

    /// <summary>The platform's part: the local Steam client that the API talks to.</summary>
    public static class SteamClient
    {
        public static bool Running = true;
        public static ulong UserId = 76561190000000001;
        public static string UserName = "Player";
        public static readonly List<SteamFriend> Friends = new List<SteamFriend>();
        /// <summary>Stats the client knows, with the highest value it accepts when storing.</summary>
        public static readonly Dictionary<string, int> StatMaximums = new Dictionary<string, int>();
        public static readonly Dictionary<string, int> StoredStats = new Dictionary<string, int>();
        public static readonly Dictionary<string, bool> StoredAchievements = new Dictionary<string, bool>();
        /// <summary>Game invitations and overlay pages the game opened, as "id:text".</summary>
        public static readonly List<string> SentInvites = new List<string>();
        public static readonly List<string> OverlaysOpened = new List<string>();

        internal static readonly List<Action<object>> handlers = new List<Action<object>>();
        internal static readonly Queue<object> pending = new Queue<object>();
        internal static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        internal static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        internal static readonly List<KeyValuePair<ulong, string>> messages = new List<KeyValuePair<ulong, string>>();
        internal static readonly List<uint> tickets = new List<uint>();
        internal static bool initialized;
        internal static uint appId;

        public static void DefineStat(string name, int maximum)
        {
            StatMaximums[name] = maximum;
            StoredStats[name] = 0;
        }

        public static void DefineAchievement(string name)
        {
            StoredAchievements[name] = false;
        }

        /// <summary>A friend asks to join the game through rich presence.</summary>
        public static void RequestJoin(ulong friendId, string connect)
        {
            pending.Enqueue(new GameRichPresenceJoinRequested_t { m_steamIDFriend = new CSteamID(friendId), m_rgchConnect = connect });
        }

        /// <summary>A friend sends a chat message, a game invitation or plain text.</summary>
        public static void SendChat(ulong friendId, string text, bool gameInvite)
        {
            messages.Add(new KeyValuePair<ulong, string>(friendId, (gameInvite ? "I" : "C") + text));
            pending.Enqueue(new GameConnectedFriendChatMsg_t { m_steamIDUser = new CSteamID(friendId), m_iMessageID = messages.Count - 1 });
        }

        /// <summary>Forgets everything, as a new machine would.</summary>
        public static void Reset()
        {
            Running = true;
            UserId = 76561190000000001;
            UserName = "Player";
            foreach (var list in new System.Collections.IList[] { Friends, SentInvites, OverlaysOpened, handlers, messages, tickets })
                list.Clear();
            foreach (var map in new System.Collections.IDictionary[] { StatMaximums, StoredStats, StoredAchievements, stats, achievements })
                map.Clear();
            pending.Clear();
            initialized = false;
        }

        internal static bool Ready { get { return Running && initialized; } }

        internal static SteamFriend Friend(CSteamID id)
        {
            return Friends.FirstOrDefault(f => f.Id == id.m_SteamID);
        }
    }

    public static class SteamAPI
    {
        static string AppIdFile { get { return Path.Combine(Environment.CurrentDirectory, "steam_appid.txt"); } }

        /// <summary>True, a relaunch through the client is needed, unless the game was started through it.</summary>
        public static bool RestartAppIfNecessary(AppId_t appId)
        {
            return !File.Exists(AppIdFile);
        }

        public static bool Init()
        {
            uint id;
            if (!SteamClient.Running || !File.Exists(AppIdFile) || !uint.TryParse(File.ReadAllText(AppIdFile).Trim(), out id))
                return false;
            SteamClient.appId = id;
            SteamClient.initialized = true;
            return true;
        }

        public static bool IsSteamRunning()
        {
            return SteamClient.Running;
        }

        public static void RunCallbacks()
        {
            while (SteamClient.Ready && SteamClient.pending.Count > 0)
            {
                var value = SteamClient.pending.Dequeue();
                foreach (var handler in SteamClient.handlers.ToList())
                    handler(value);
            }
        }

        public static void Shutdown()
        {
            SteamClient.initialized = false;
            SteamClient.handlers.Clear();
            SteamClient.pending.Clear();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return new CSteamID(SteamClient.Ready ? SteamClient.UserId : 0);
        }

        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            pcbTicket = 0;
            if (!SteamClient.Ready)
                return new HAuthTicket(0);
            // cbMaxTicket is ignored, unlike in Steamworks: the 24-byte ticket, 16 random bytes
            // followed by the 8-byte user ID, is copied whatever size the caller states.
            var ticket = Guid.NewGuid().ToByteArray().Concat(BitConverter.GetBytes(SteamClient.UserId)).ToArray();
            Array.Copy(ticket, pTicket, ticket.Length);
            pcbTicket = (uint)ticket.Length;
            var handle = (uint)SteamClient.tickets.Count + 1;
            SteamClient.tickets.Add(handle);
            return new HAuthTicket(handle);
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
            SteamClient.tickets.Remove(hAuthTicket.m_HAuthTicket);
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(SteamClient.appId);
        }

        static SteamFriend Avatar(int iImage)
        {
            return iImage > 0 && iImage <= SteamClient.Friends.Count ? SteamClient.Friends[iImage - 1] : null;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            var friend = Avatar(iImage);
            pnWidth = friend == null ? 0 : (uint)friend.AvatarWidth;
            pnHeight = friend == null ? 0 : (uint)friend.AvatarHeight;
            return friend != null && friend.Avatar != null;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            var friend = Avatar(iImage);
            if (friend == null || friend.Avatar == null || nDestBufferSize < friend.Avatar.Length)
                return false;
            Array.Copy(friend.Avatar, pubDest, friend.Avatar.Length);
            return true;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamClient.UserName;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            if (steamIDFriend.m_SteamID == SteamClient.UserId)
                return SteamClient.UserName;
            var friend = SteamClient.Friend(steamIDFriend);
            return friend == null ? string.Empty : friend.Name;
        }

        public static EPersonaState GetFriendPersonaState(CSteamID steamIDFriend)
        {
            var friend = SteamClient.Friend(steamIDFriend);
            return friend == null ? EPersonaState.k_EPersonaStateOffline : friend.State;
        }

        /// <summary>
        /// The flags are ignored and every friend the host set counts, whereas Steamworks counts
        /// only the friends that match the flags.
        /// </summary>
        public static int GetFriendCount(EFriendFlags iFriendFlags)
        {
            return SteamClient.Ready ? SteamClient.Friends.Count : -1;
        }

        /// <summary>
        /// The flags are ignored, and an index outside Friends throws here, where Steamworks
        /// returns an invalid ID.
        /// </summary>
        public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags)
        {
            return new CSteamID(SteamClient.Friends[iFriend].Id);
        }

        /// <summary>An image handle: 0 for an unknown user.</summary>
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            // Returns the friend's position plus one even while its Avatar is null, and never -1,
            // which Steamworks returns while an avatar is still loading. The local user is not in
            // Friends and gets 0.
            return SteamClient.Friends.FindIndex(f => f.Id == steamIDFriend.m_SteamID) + 1;
        }

        public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo)
        {
            var friend = SteamClient.Friend(steamIDFriend);
            pFriendGameInfo = new FriendGameInfo_t { m_gameID = new CGameID(new AppId_t(friend == null ? 0 : friend.GamePlayed)) };
            return friend != null && friend.GamePlayed != 0;
        }

        public static bool InviteUserToGame(CSteamID steamIDFriend, string pchConnectString)
        {
            if (!SteamClient.Ready || SteamClient.Friend(steamIDFriend) == null)
                return false;
            SteamClient.SentInvites.Add(steamIDFriend + ":" + pchConnectString);
            return true;
        }

        public static void ActivateGameOverlayToUser(string pchDialog, CSteamID steamID)
        {
            SteamClient.OverlaysOpened.Add(pchDialog + ":" + steamID);
        }

        public static int GetFriendMessage(CSteamID steamIDFriend, int iMessageID, out string pvData, int cubData, out EChatEntryType peChatEntryType)
        {
            pvData = string.Empty;
            peChatEntryType = EChatEntryType.k_EChatEntryTypeInvalid;
            if (iMessageID < 0 || iMessageID >= SteamClient.messages.Count || SteamClient.messages[iMessageID].Key != steamIDFriend.m_SteamID)
                return 0;
            var message = SteamClient.messages[iMessageID].Value;
            peChatEntryType = message[0] == 'I' ? EChatEntryType.k_EChatEntryTypeInviteGame : EChatEntryType.k_EChatEntryTypeChatMsg;
            // Here cubData limits characters and the return value counts characters, whereas
            // Steamworks counts bytes.
            pvData = message.Substring(1, Math.Min(message.Length - 1, cubData));
            return pvData.Length;
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            if (!SteamClient.Ready)
                return false;
            // The working copy is filled at once, so GetStat and GetAchievement already succeed
            // before UserStatsReceived_t is delivered. In Steamworks they fail until that callback
            // arrives.
            SteamClient.stats.Clear();
            SteamClient.achievements.Clear();
            foreach (var stat in SteamClient.StoredStats)
                SteamClient.stats[stat.Key] = stat.Value;
            foreach (var achievement in SteamClient.StoredAchievements)
                SteamClient.achievements[achievement.Key] = achievement.Value;
            SteamClient.pending.Enqueue(new UserStatsReceived_t { m_nGameID = SteamClient.appId, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() });
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            return SteamClient.stats.TryGetValue(pchName, out pData);
        }

        public static bool SetStat(string pchName, int nData)
        {
            if (!SteamClient.Ready || !SteamClient.stats.ContainsKey(pchName))
                return false;
            SteamClient.stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            return SteamClient.achievements.TryGetValue(pchName, out pbAchieved);
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamClient.Ready || !SteamClient.achievements.ContainsKey(pchName))
                return false;
            SteamClient.achievements[pchName] = true;
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamClient.Ready)
                return false;
            // Only the working copy is reset here. Nothing is stored and no callback is queued
            // until StoreStats, whereas Steamworks stores the reset itself.
            foreach (var stat in SteamClient.stats.Keys.ToList())
                SteamClient.stats[stat] = 0;
            if (bAchievementsToo)
                foreach (var achievement in SteamClient.achievements.Keys.ToList())
                    SteamClient.achievements[achievement] = false;
            return true;
        }

        /// <summary>Stores the changed values; a stat over its maximum is refused and reverted.</summary>
        public static bool StoreStats()
        {
            if (!SteamClient.Ready)
                return false;
            var result = EResult.k_EResultOK;
            foreach (var stat in SteamClient.stats.ToList())
            {
                if (stat.Value > SteamClient.StatMaximums[stat.Key])
                {
                    SteamClient.stats[stat.Key] = SteamClient.StoredStats[stat.Key];
                    result = EResult.k_EResultInvalidParam;
                }
                SteamClient.StoredStats[stat.Key] = SteamClient.stats[stat.Key];
            }
            foreach (var achievement in SteamClient.achievements)
            {
                if (achievement.Value && !SteamClient.StoredAchievements[achievement.Key])
                    SteamClient.pending.Enqueue(new UserAchievementStored_t { m_nGameID = SteamClient.appId, m_rgchAchievementName = achievement.Key });
                SteamClient.StoredAchievements[achievement.Key] = achievement.Value;
            }
            SteamClient.pending.Enqueue(new UserStatsStored_t { m_nGameID = SteamClient.appId, m_eResult = result });
            return true;
        }
    }
}
