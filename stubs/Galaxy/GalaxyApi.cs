// Stand-in for the GOG Galaxy API: one local Galaxy client kept in memory (GalaxyClient). The host
// sets whether the client runs, whether sign-in succeeds, the user, friends and invitations;
// listeners are called on GalaxyInstance.ProcessData.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galaxy.Api
{
    public enum ListenerType { AUTH, STATS_AND_ACHIEVEMENTS_STORE, USER_STATS_AND_ACHIEVEMENTS_RETRIEVE, GAME_INVITATION_RECEIVED_LISTENER }

    public enum PersonaState { PERSONA_STATE_OFFLINE, PERSONA_STATE_ONLINE }

    public enum AvatarType { AVATAR_TYPE_NONE = 0, AVATAR_TYPE_SMALL = 1, AVATAR_TYPE_MEDIUM = 2, AVATAR_TYPE_LARGE = 4 }

    public enum FailureReason { FAILURE_REASON_UNDEFINED, FAILURE_REASON_GALAXY_SERVICE_NOT_AVAILABLE, FAILURE_REASON_CONNECTION_FAILURE }

    public class GalaxyID
    {
        readonly ulong value;

        public GalaxyID(ulong value) { this.value = value; }

        public ulong ToUint64() { return value; }

        public override string ToString() { return value.ToString(); }
    }

    public class InitParams
    {
        /// <summary>
        /// Both arguments are ignored in this stub, while the Galaxy SDK uses the client ID and
        /// secret to identify the game.
        /// </summary>
        public InitParams(string clientID, string clientSecret)
        {
        }
    }

    public abstract class IGalaxyListener
    {
    }

    /// <summary>Made once, it hears every sign-in result.</summary>
    public abstract class GlobalAuthListener : IGalaxyListener
    {
        protected GlobalAuthListener()
        {
            GalaxyClient.Listen(ListenerType.AUTH, this);
        }

        public abstract void OnAuthSuccess();
        public abstract void OnAuthFailure(FailureReason failureReason);
        public abstract void OnAuthLost();
    }

    public abstract class IStatsAndAchievementsStoreListener : IGalaxyListener
    {
        public abstract void OnUserStatsAndAchievementsStoreSuccess();
        public abstract void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason);
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener : IGalaxyListener
    {
        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);
        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }

    public abstract class IGameInvitationReceivedListener : IGalaxyListener
    {
        public abstract void OnGameInvitationReceived(GalaxyID userID, string connectionString);
    }

    /// <summary>A friend of the signed-in user, as the host sets it.</summary>
    public class GalaxyFriend
    {
        public ulong Id;
        public string Name;
        public PersonaState State;
        /// <summary>The medium avatar, rows top first, 4 bytes a pixel.</summary>
        public byte[] Avatar;
        public int AvatarWidth;
        public int AvatarHeight;
        internal bool avatarRequested;
        internal bool avatarLoaded;
    }

    /// <summary>The platform's part: the local Galaxy client.</summary>
    public static class GalaxyClient
    {
        public static bool Running = true;
        public static bool SignInSucceeds = true;
        public static bool LoggedOn = true;
        public static ulong UserId = 48000000000000001;
        public static string PersonaName = "GalaxyPlayer";
        public static readonly List<GalaxyFriend> Friends = new List<GalaxyFriend>();
        public static readonly Dictionary<string, int> StoredStats = new Dictionary<string, int>();
        public static readonly Dictionary<string, bool> StoredAchievements = new Dictionary<string, bool>();
        /// <summary>Game invitations ("id:text") and friend invitations ("id") the game sent.</summary>
        public static readonly List<string> SentInvitations = new List<string>();
        public static readonly List<string> SentFriendInvitations = new List<string>();
        public static bool Initialized { get; internal set; }

        internal static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        internal static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        internal static readonly List<KeyValuePair<ListenerType, IGalaxyListener>> listeners = new List<KeyValuePair<ListenerType, IGalaxyListener>>();
        internal static readonly Queue<Action> pending = new Queue<Action>();
        internal static bool signedIn;

        /// <summary>A friend invites the user to a game.</summary>
        public static void ReceiveInvitation(ulong friendId, string connectionString)
        {
            pending.Enqueue(() => Each<IGameInvitationReceivedListener>(ListenerType.GAME_INVITATION_RECEIVED_LISTENER, l => l.OnGameInvitationReceived(new GalaxyID(friendId), connectionString)));
        }

        public static void Reset()
        {
            Running = SignInSucceeds = LoggedOn = true;
            UserId = 48000000000000001;
            PersonaName = "GalaxyPlayer";
            Friends.Clear();
            StoredStats.Clear();
            StoredAchievements.Clear();
            SentInvitations.Clear();
            SentFriendInvitations.Clear();
            Shutdown();
        }

        internal static void Shutdown()
        {
            Initialized = signedIn = false;
            listeners.Clear();
            pending.Clear();
            stats.Clear();
            achievements.Clear();
        }

        internal static void Listen(ListenerType type, IGalaxyListener listener)
        {
            listeners.Add(new KeyValuePair<ListenerType, IGalaxyListener>(type, listener));
        }

        internal static void Each<T>(ListenerType type, Action<T> call) where T : class
        {
            foreach (var listener in listeners.Where(l => l.Key == type).Select(l => l.Value as T).Where(l => l != null).ToList())
                call(listener);
        }

        internal static void Check()
        {
            if (!Initialized)
                throw new GalaxyInstance.Error("Galaxy is not initialized");
        }

        internal static GalaxyFriend Friend(GalaxyID id)
        {
            var friend = Friends.FirstOrDefault(f => f.Id == id.ToUint64());
            if (friend == null)
                throw new GalaxyInstance.Error("Unknown user " + id);
            return friend;
        }
    }

    public static class GalaxyInstance
    {
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        public static void Init(InitParams initParams)
        {
            if (!GalaxyClient.Running)
                throw new Error("Galaxy client is not running");
            GalaxyClient.Initialized = true;
        }

        public static IUser User() { GalaxyClient.Check(); return new IUser(); }
        public static IStats Stats() { GalaxyClient.Check(); return new IStats(); }
        public static IFriends Friends() { GalaxyClient.Check(); return new IFriends(); }
        public static IUtils Utils() { GalaxyClient.Check(); return new IUtils(); }
        public static IListenerRegistrar ListenerRegistrar() { GalaxyClient.Check(); return new IListenerRegistrar(); }

        /// <summary>Calls the listeners of everything that has happened since the last call.</summary>
        public static void ProcessData()
        {
            GalaxyClient.Check();
            foreach (var friend in GalaxyClient.Friends)
                friend.avatarLoaded |= friend.avatarRequested;
            while (GalaxyClient.Initialized && GalaxyClient.pending.Count > 0)
                GalaxyClient.pending.Dequeue()();
        }

        /// <summary>
        /// unloadModule is ignored here; in the Galaxy SDK, true also unloads the Galaxy module.
        /// </summary>
        public static void Shutdown(bool unloadModule)
        {
            GalaxyClient.Shutdown();
        }
    }

    public class IListenerRegistrar
    {
        public void Register(ListenerType listenerType, IGalaxyListener listener)
        {
            GalaxyClient.Listen(listenerType, listener);
        }
    }

    public class IUser
    {
        public void SignIn()
        {
            GalaxyClient.pending.Enqueue(() =>
            {
                GalaxyClient.signedIn = GalaxyClient.SignInSucceeds;
                GalaxyClient.Each<GlobalAuthListener>(ListenerType.AUTH, l =>
                {
                    if (GalaxyClient.signedIn)
                        l.OnAuthSuccess();
                    else
                        l.OnAuthFailure(FailureReason.FAILURE_REASON_GALAXY_SERVICE_NOT_AVAILABLE);
                });
            });
        }

        public bool SignedIn() { return GalaxyClient.signedIn; }

        public bool IsLoggedOn() { return GalaxyClient.signedIn && GalaxyClient.LoggedOn; }

        public GalaxyID GetGalaxyID() { return new GalaxyID(GalaxyClient.signedIn ? GalaxyClient.UserId : 0); }
    }

    public class IStats
    {
        public void RequestUserStatsAndAchievements()
        {
            RequestUserStatsAndAchievements(new IUser().GetGalaxyID(), null);
        }

        public void RequestUserStatsAndAchievements(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener listener)
        {
            GalaxyClient.pending.Enqueue(() =>
            {
                GalaxyClient.stats.Clear();
                GalaxyClient.achievements.Clear();
                foreach (var stat in GalaxyClient.StoredStats)
                    GalaxyClient.stats[stat.Key] = stat.Value;
                foreach (var achievement in GalaxyClient.StoredAchievements)
                    GalaxyClient.achievements[achievement.Key] = achievement.Value;
                if (listener != null)
                    listener.OnUserStatsAndAchievementsRetrieveSuccess(userID);
                else
                    GalaxyClient.Each<IUserStatsAndAchievementsRetrieveListener>(ListenerType.USER_STATS_AND_ACHIEVEMENTS_RETRIEVE, l => l.OnUserStatsAndAchievementsRetrieveSuccess(userID));
            });
        }

        public int GetStatInt(string name)
        {
            int value;
            if (!GalaxyClient.stats.TryGetValue(name, out value))
                throw new GalaxyInstance.Error("Unknown stat " + name);
            return value;
        }

        public void SetStatInt(string name, int value)
        {
            GetStatInt(name);
            GalaxyClient.stats[name] = value;
        }

        /// <summary>
        /// unlockTime is never set in this stub, while the Galaxy SDK returns the time the
        /// achievement was unlocked.
        /// </summary>
        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            if (!GalaxyClient.achievements.TryGetValue(name, out unlocked))
                throw new GalaxyInstance.Error("Unknown achievement " + name);
        }

        public void SetAchievement(string name)
        {
            bool unlocked = false;
            uint time = 0;
            GetAchievement(name, ref unlocked, ref time);
            GalaxyClient.achievements[name] = true;
        }

        public void ResetStatsAndAchievements()
        {
            foreach (var stat in GalaxyClient.StoredStats.Keys.ToList())
                GalaxyClient.StoredStats[stat] = 0;
            foreach (var achievement in GalaxyClient.StoredAchievements.Keys.ToList())
                GalaxyClient.StoredAchievements[achievement] = false;
        }

        public void StoreStatsAndAchievements()
        {
            GalaxyClient.pending.Enqueue(() =>
            {
                foreach (var stat in GalaxyClient.stats)
                    GalaxyClient.StoredStats[stat.Key] = stat.Value;
                foreach (var achievement in GalaxyClient.achievements)
                    GalaxyClient.StoredAchievements[achievement.Key] = achievement.Value;
                GalaxyClient.Each<IStatsAndAchievementsStoreListener>(ListenerType.STATS_AND_ACHIEVEMENTS_STORE, l => l.OnUserStatsAndAchievementsStoreSuccess());
            });
        }
    }

    public class IFriends
    {
        /// <summary>
        /// Does nothing in this stub; in the Galaxy SDK it sets which avatar sizes later
        /// user-information requests fetch.
        /// </summary>
        public void SetDefaultAvatarCriteria(uint defaultAvatarCriteria)
        {
        }

        public string GetPersonaName() { return GalaxyClient.PersonaName; }

        public string GetFriendPersonaName(GalaxyID userID) { return GalaxyClient.Friend(userID).Name; }

        public PersonaState GetFriendPersonaState(GalaxyID userID) { return GalaxyClient.Friend(userID).State; }

        public uint GetFriendCount() { return (uint)GalaxyClient.Friends.Count; }

        public GalaxyID GetFriendByIndex(uint index) { return new GalaxyID(GalaxyClient.Friends[(int)index].Id); }

        /// <summary>
        /// avatarType is ignored; the single Avatar serves every size, while Galaxy keeps separate
        /// small, medium and large images.
        /// </summary>
        public bool IsFriendAvatarImageRGBAAvailable(GalaxyID userID, AvatarType avatarType)
        {
            var friend = GalaxyClient.Friend(userID);
            return friend.avatarLoaded && friend.Avatar != null;
        }

        /// <summary>Asks for the user's details; the avatar is there after the next ProcessData.</summary>
        public void RequestUserInformation(GalaxyID userID, uint avatarCriteria)
        {
            GalaxyClient.Friend(userID).avatarRequested = true;
        }

        /// <summary>An image id: the friend's place in the list, from 1.</summary>
        public uint GetFriendAvatarImageID(GalaxyID userID, AvatarType avatarType)
        {
            return (uint)GalaxyClient.Friends.IndexOf(GalaxyClient.Friend(userID)) + 1;
        }

        public void SendInvitation(GalaxyID userID, string connectionString)
        {
            GalaxyClient.Friend(userID);
            GalaxyClient.SentInvitations.Add(userID + ":" + connectionString);
        }

        public void SendFriendInvitation(GalaxyID userID)
        {
            GalaxyClient.SentFriendInvitations.Add(userID.ToString());
        }
    }

    public class IUtils
    {
        public void GetImageSize(uint imageID, ref int width, ref int height)
        {
            var friend = GalaxyClient.Friends[(int)imageID - 1];
            width = friend.AvatarWidth;
            height = friend.AvatarHeight;
        }

        public void GetImageRGBA(uint imageID, byte[] buffer, uint bufferLength)
        {
            Array.Copy(GalaxyClient.Friends[(int)imageID - 1].Avatar, buffer, (int)bufferLength);
        }
    }
}
