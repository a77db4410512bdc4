/*
 * Implements ISDKImplementation on the GOG Galaxy API and keeps stats and achievements in the
 * inherited ILocalCache dictionaries as a local mirror. Init builds that cache from the parent's
 * settings, initializes Galaxy and starts sign-in. It also registers listeners for stat storing,
 * stat retrieval and game invitations. Update calls ProcessData each frame, which is where Galaxy
 * dispatches those callbacks. A successful sign-in requests the user's stats, and the retrieve
 * callback copies server values into the cache for the keys it already holds. Auth may be called
 * before or after sign-in ends, because it stores the callback and replays a result already known.
 * While not signed in, ID falls back to a persistent locally generated id.
 */
using FullInspector;
using Galaxy.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalaxyInstance = Galaxy.Api.GalaxyInstance;

namespace SDK
{
    public class GoGSDK : ILocalCache, ISDKImplementation
    {

        #region Variables

        /// <summary>
        /// The owning SDK; its Settings seed the cache again in ResetStats.
        /// </summary>
        private SDK SDK;

        private string ClientId;
        private string ClientSecret;

        private IInviteReciever InviteReciever;

        #endregion Variables

        #region Constants

        public const string GOG_ID_Real_Prefix = "GOG";
        public const string GOG_ID_Generated_Prefix = "GENGOG";
        /// <summary>
        /// PlayerPrefs key under which the local id is kept, read by LocalId and overwritten by
        /// OnLinkedCustomID.
        /// </summary>
        public const string GOG_Local_ID_Saved = "GOGLIS";

        #endregion Constants

        #region Private Methods

        public bool LockCloudUpdate()
        {
            return false;
        }

        private Action<AuthValues> OnAuthCompletedAction;
        AuthenticationListener AuthListener;

        /// <summary>
        /// Reached from the auth listener on sign-in success, or directly from Auth when already
        /// signed in; the stats request passes no listener, so its result goes to the registered
        /// retrieve listener.
        /// </summary>
        void OnAuthSuccess()
        {
            Log.i("Request user stats and achievements");
            GalaxyInstance.Stats().RequestUserStatsAndAchievements();
            var authValues = new AuthValues()
            {
                Platform = Platform.GoG,
                Id = ID()
            };
            OnAuthCompletedAction.SafeInvoke(authValues);
        }

        /// <summary>
        /// Remembers a failed sign-in so a later Auth call can report it at once instead of waiting
        /// for a callback that has already happened.
        /// </summary>
        bool AuthorizationFailed;

        /// <summary>
        /// Reports completion in the same shape as success; ID() returns LocalId whenever
        /// IsSignedIn is false.
        /// </summary>
        void OnAuthFailed()
        {
            AuthorizationFailed = true;
            var authValues = new AuthValues()
            {
                Platform = Platform.GoG,
                Id = ID()
            };
            OnAuthCompletedAction.SafeInvoke(authValues);
        }

        /// <summary>
        /// Any Galaxy error during the check is logged and treated as not signed in.
        /// </summary>
        public bool IsSignedIn()
        {
            bool retVal = false;

            try
            {
                retVal = GalaxyInstance.User().SignedIn();
            }
            catch (GalaxyInstance.Error exception)
            {
                Log.e("Could not check user signed in status for reason " + exception);
            }
            return retVal;
        }

        /// <summary>
        /// Requires sign-in first, and any exception from the logged-on query is logged and
        /// reported as false.
        /// </summary>
        public bool IsLoggedOn()
        {
            if (!IsSignedIn())
                return false;

            bool retVal = false;

            try
            {
                retVal = GalaxyInstance.User().IsLoggedOn();
            }
            catch (Exception exception)
            {
                Log.e("Could not check user logged in status for reason " + exception);
            }
            return retVal;
        }

        #endregion Private Methods

        #region Unit Methods

        string CachedLocalId;

        /// <summary>
        /// Resolves lazily: the in-memory copy first, then PlayerPrefs, and only if both are empty
        /// a new id of "GENGOG" followed by a 36-character GUID, saved at once so later runs reuse
        /// it.
        /// </summary>
        string LocalId
        {
            get
            {
                if (string.IsNullOrEmpty(CachedLocalId))
                {
                    CachedLocalId = PlayerPrefs.GetString(GOG_Local_ID_Saved, null);

                    if (string.IsNullOrEmpty (CachedLocalId))
                    {
                        CachedLocalId = string.Format ("{0}{1}", GOG_ID_Generated_Prefix, Guid.NewGuid ().ToString ());
                        Log.i("Local id was generated = {0}. Miss previous id", CachedLocalId);
                        PlayerPrefs.SetString (GOG_Local_ID_Saved, CachedLocalId);
                        PlayerPrefs.Save ();
                    }
                    else
                    {
                        Log.i("Use last cached Id = {0} as Local ID ", CachedLocalId);
                    }
                }

                return CachedLocalId;
            }
        }

        #endregion

        #region Interface Implementation

        public bool Init(SDK parent)
        {
            SDK = parent;
            // The parent also serves as invite receiver, so invitations reach the owning SDK
            // object.
            InviteReciever = parent;
            // The cache is built before Galaxy initialization, so the stat and achievement
            // dictionaries exist even when Init fails below.
            CreateCache(parent.Settings);
            try
            {
                GalaxyInstance.Init(new InitParams(ClientId, ClientSecret));
            }
            catch (GalaxyInstance.Error exception)
            {
                Log.e("Failed to initialize GOG Galaxy: Error = " + exception);
                return false;
            }

            

            // Created before SignIn so sign-in outcomes are routed into OnAuthSuccess and
            // OnAuthFailed.
            AuthListener = new AuthenticationListener()
            {
                SuccessAction = OnAuthSuccess,
                FailAction = OnAuthFailed
            };


            // A sign-in exception is only logged; Init still registers listeners and returns true.
            try
            {
                GalaxyInstance.User().SignIn();
            }
            catch (Exception exception)
            {
                Log.e("GalaxyInstance.User ().SignIn failed due to = {0}", exception);
            }

            StatsRetrieve = new UserStatsAndAchievementsRetrieveListener()
            {
                SucessAction = UserStatsRecieved
            };

            StatsStore = new UserStatsAndAchievementsStoreHandler();
            RecieveInvitation = new RecieveInvitationListener() { SDK = this };
            GalaxyInstance.ListenerRegistrar().Register(ListenerType.STATS_AND_ACHIEVEMENTS_STORE, StatsStore);
            GalaxyInstance.ListenerRegistrar().Register(ListenerType.USER_STATS_AND_ACHIEVEMENTS_RETRIEVE, StatsRetrieve);
            GalaxyInstance.ListenerRegistrar().Register(ListenerType.GAME_INVITATION_RECEIVED_LISTENER, RecieveInvitation);

            GalaxyInstance.Friends().SetDefaultAvatarCriteria(2);

            return true;
        }

        /// <summary>
        /// Held in fields so the listener objects registered in Init stay referenced by this object
        /// after Init returns.
        /// </summary>
        UserStatsAndAchievementsRetrieveListener StatsRetrieve;
        UserStatsAndAchievementsStoreHandler StatsStore;
        RecieveInvitationListener RecieveInvitation;

        public void Update()
        {
            // Must run every frame; without it Galaxy's pending work and listener callbacks are
            // not processed.
            GalaxyInstance.ProcessData();
        }

        public void Focus()
        {

        }

        public bool GetAchievement(Achievement ach)
        {
            // ach must be one of the settings' achievements; for any other key the dictionary
            // indexer throws KeyNotFoundException.
            return achievements != null && achievements[ach];
        }

        public void SetAchievement(Achievement ach)
        {
            // The local flag is set even when not signed in, but only a signed-in call sends it to
            // Galaxy; UpdateStats later pushes stats only, not achievements.
            if (achievements != null)
            {
                achievements[ach] = true;
                if (IsSignedIn())
                {
                    try
                    {
                        GalaxyInstance.Stats().SetAchievement(ach.name);
                        GalaxyInstance.Stats().StoreStatsAndAchievements();
                    }
                    catch (Exception exception)
                    {
                        Log.e("[SetAchievement] failed {0}", exception);
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 both for an unknown stat and before the cache exists.
        /// </summary>
        public int GetStat(string stat)
        {
            if (stats == null)
                return 0;

            int value;

            if (stats.TryGetValue(stat, out value))
                return value;
            return 0;
        }

        public Dictionary<string, int> Stats => stats;

        public void SetStat(string stat, int value)
        {
            // The old value is read before overwriting so Galaxy is contacted only on a change,
            // e.g. writing 5 over 5 sends nothing.
            int oldValue = stats.TryGetOrDefault(stat);
            stats[stat] = value;
            if (oldValue != value && IsSignedIn())
            {
                try
                {
                    GalaxyInstance.Stats().SetStatInt(stat, value);
                    GalaxyInstance.Stats().StoreStatsAndAchievements();
                }
                catch (Exception exception)
                {
                    Log.e("[SetStat] failed {0}", exception);
                }
            }
        }

        /// <summary>
        /// Sends every cached stat, then stores them all with one call.
        /// </summary>
        public void UpdateStats()
        {
            if (IsSignedIn())
            {
                try
                {
                    foreach (var v in stats)
                    {
                        GalaxyInstance.Stats().SetStatInt(v.Key, v.Value);
                    }
                    GalaxyInstance.Stats().StoreStatsAndAchievements();
                }
                catch (Exception excpeption)
                {
                    Log.e("[UpdateStats] failed {0}", excpeption);
                }
            }
        }

        public void ResetStats()
        {
            // Zeroes the local cache from settings, resets the server copy, then requests fresh
            // values with StatsRetrieve so UserStatsRecieved overwrites the zeros when the request
            // completes.
            CreateCache(SDK.Settings);
            GalaxyInstance.Stats().ResetStatsAndAchievements();
            GalaxyInstance.Stats().RequestUserStatsAndAchievements(GalaxyInstance.User().GetGalaxyID(), StatsRetrieve);
        }

        public void Destroy()
        {

        }

        /// <summary>
        /// friendID must be a decimal 64-bit number, the form RequestFriendsInfo puts in friendID;
        /// anything else is logged and ignored.
        /// </summary>
        public void Invite(string friendID, string connectMessage)
        {
            if (!IsLoggedOn())
                return;

            ulong u64;

            if (!UInt64.TryParse(friendID, out u64))
            {
                Debug.Log("Could not find UINT64 in steamFriend");
                return;
            }
            try
            {
                GalaxyInstance.Friends().SendInvitation(new Galaxy.Api.GalaxyID(u64), connectMessage);
            }
            catch (Exception exception)
            {
                Log.e("[Invite] failed {0}", exception);
            }
          
        }


        public void AddFriend(string friendID)
        {
            if (!IsLoggedOn())
                return;
            ulong u64;

            if (!UInt64.TryParse(friendID, out u64))
            {
                Debug.Log("Could not find UINT64 in steamFriend");
                return;
            }
            GalaxyInstance.Friends().SendFriendInvitation(new Galaxy.Api.GalaxyID(u64));
        }

        /// <summary>
        /// Falls back to the operating-system account name when not signed in.
        /// </summary>
        public string Nickname()
        {
            if (IsSignedIn())
            {
                return GalaxyInstance.Friends().GetPersonaName();
            }
            else
                return Environment.UserName;
        }

        /// <summary>
        /// A failed lookup gives "User_" plus the id, e.g. "User_123"; without sign-in the result
        /// is just "User".
        /// </summary>
        public string FriendName(ulong ID)
        {
            if (IsSignedIn())
            {
                var v = new Galaxy.Api.GalaxyID(ID);
                try
                {
                    return GalaxyInstance.Friends().GetFriendPersonaName(v);
                }
                catch (Exception)
                {
                    return "User_" + ID.ToString();
                }
            }

            return "User";
        }

        /// <summary>
        /// When signed in, the id is "GOG" followed by the Galaxy id; otherwise it is the
        /// persistent LocalId.
        /// </summary>
        public string ID()
        {
            if (IsSignedIn())
            {
                return string.Format ("{0}{1}", GOG_ID_Real_Prefix, GalaxyInstance.User().GetGalaxyID().ToString());
            }
            else
                return LocalId;
        }

        /// <summary>
        /// Unlike ID, this has no prefix and is empty when not signed in.
        /// </summary>
        public string FriendID()
        {
            if (IsSignedIn())
            {
                return GalaxyInstance.User().GetGalaxyID().ToString();
            }

            return string.Empty;
        }

        public FriendInfo[] FriendsInfo()
        {
            if (IsLoggedOn())
            {
               
                var count = GalaxyInstance.Friends().GetFriendCount();

                var friends = new FriendInfo[count];

                for (uint i = 0; i < count; i++)
                {
                    var friendGalaxyID = GalaxyInstance.Friends().GetFriendByIndex(i);

                    friends[i] = new FriendInfo();
                    friends[i].name = FriendName(friendGalaxyID.ToUint64());
                    // Here friendID is GalaxyID.ToString(), whereas RequestFriendsInfo uses the
                    // ToUint64 decimal form.
                    friends[i].friendID = friendGalaxyID.ToString();
                    friends[i].status = Status(friendGalaxyID);
                    friends[i].avatar = Avatar(friendGalaxyID);
                }

                return friends;
            }

            return null;
        }

        /// <summary>
        /// Any persona state other than offline counts as online; a failed query leaves the offline
        /// default.
        /// </summary>
        string Status(Galaxy.Api.GalaxyID friendGalaxyId)
        {
            if (IsLoggedOn())
            {
                var state = Galaxy.Api.PersonaState.PERSONA_STATE_OFFLINE;

                try
                {
                    state = GalaxyInstance.Friends().GetFriendPersonaState(friendGalaxyId);
                }
                catch (Exception)
                {
                }

                if (state == Galaxy.Api.PersonaState.PERSONA_STATE_OFFLINE)
                    return "Coop_PlayerStatus_Offline";

                else
                    return "Coop_PlayerStatus_Online";
            }

            return "Coop_PlayerStatus_Offline";
        }

        Texture2D Avatar(Galaxy.Api.GalaxyID galaxyID)
        {
            Texture2D avatar = null;

            if (!IsLoggedOn())
                return avatar;

            try
            {
                // If the medium avatar is not yet available, user information is requested and
                // null returned; a later call may find the image ready.
                if (!GalaxyInstance.Friends().IsFriendAvatarImageRGBAAvailable(galaxyID, Galaxy.Api.AvatarType.AVATAR_TYPE_MEDIUM))
                {
                    GalaxyInstance.Friends().RequestUserInformation(galaxyID, 2);
                    return avatar;
                }

                var friendAvatarGalaxyId = GalaxyInstance.Friends().GetFriendAvatarImageID(galaxyID, Galaxy.Api.AvatarType.AVATAR_TYPE_MEDIUM);
                var avatarWidth = -1;
                var avatarHeight = -1;
                GalaxyInstance.Utils().GetImageSize(friendAvatarGalaxyId, ref avatarWidth, ref avatarHeight);
                // A zero or negative size means no image, so null is returned before allocating.
                if (avatarHeight <= 0 || avatarWidth <= 0)
                {
                    return avatar;
                }
                // Four bytes per pixel, so a 64 by 64 avatar needs 16384 bytes.
                byte[] rgbaPicture = new byte[avatarWidth * avatarHeight * 4];
                GalaxyInstance.Utils().GetImageRGBA(friendAvatarGalaxyId, rgbaPicture, (uint)(avatarWidth * avatarHeight * 4));
                avatar = new Texture2D(avatarWidth, avatarHeight, TextureFormat.RGBA32, false, true);
                // Rows are reversed in place because Unity's raw texture data starts with the
                // bottom row; k is bytes per row. For height 64, rows 0 and 63 swap, then 1 and
                // 62, down to 31 and 32; an odd height leaves the middle row alone.
                int is2 = avatarHeight;
                int k = avatarWidth * 4;
                for (int i = 0; i < is2 / 2; i++)
                {
                    for (int j = 0; j < k; j++)
                    {
                        byte buffer = rgbaPicture[i * k + j];
                        rgbaPicture[i * k + j] = rgbaPicture[(is2 - i - 1) * k + j];
                        rgbaPicture[(is2 - i - 1) * k + j] = buffer;
                    }
                }

                avatar.LoadRawTextureData(rgbaPicture);
                avatar.Apply();
            }
            catch (Exception)
            {
            }
            // Any exception above is swallowed and whatever avatar holds at that point is
            // returned.
            return avatar;
        }

        public void QuitSDK()
        {
            GalaxyInstance.Shutdown(true);
        }

        /// <summary>
        /// Builds the same per-friend data as FriendsInfo() synchronously and reports ACTUAL;
        /// without login the out array is null and NONE is returned.
        /// </summary>
        public SDKFriendsInfo RequestFriendsInfo(FriendsReporter reporter, out FriendInfo[] friendsData)
        {
            if (!IsLoggedOn())
            {
                friendsData = null;
                return SDKFriendsInfo.NONE;
            }

            uint count;

            count = GalaxyInstance.Friends().GetFriendCount();

            friendsData = new FriendInfo[count];

            for (uint i = 0; i < count; i++)
            {
                var friendGalaxyID = GalaxyInstance.Friends().GetFriendByIndex(i);

                friendsData[i] = new FriendInfo();
                friendsData[i].name = FriendName(friendGalaxyID.ToUint64());
                friendsData[i].friendID = friendGalaxyID.ToUint64().ToString();
                friendsData[i].status = Status(friendGalaxyID);
                friendsData[i].avatar = Avatar(friendGalaxyID);
            }

            return SDKFriendsInfo.ACTUAL;
        }

        /// <summary>
        /// id must be the decimal form; a non-numeric id gives null.
        /// </summary>
        public FriendInfo FriendsInfo(string id)
        {
            if (!IsLoggedOn())
                return null;

            ulong result = 0;

            if (UInt64.TryParse(id, out result))
            {
                var friendGalaxyID = new Galaxy.Api.GalaxyID(result);
                var friend = new FriendInfo();
                friend.name = FriendName(result);
                friend.friendID = id;
                friend.status = Status(friendGalaxyID);
                friend.avatar = Avatar(friendGalaxyID);

                return friend;
            }

            return null;
        }

        public string FilterWords(string words)
        {
            return words;
        }

        /// <summary>
        /// The callback is stored first so both immediate replay and later listener calls use it;
        /// if sign-in has neither succeeded nor failed yet, the result arrives when it ends.
        /// </summary>
        public void Auth(Action<AuthValues> onCompleted)
        {
            OnAuthCompletedAction = onCompleted;

            if (IsSignedIn())
            {
                OnAuthSuccess();
            }
            else if (AuthorizationFailed)
            {
                OnAuthFailed();
            }
        }

        public void CancelAuthTicket()
        {

        }

        void UserStatsRecieved()
        {
            if (IsSignedIn())
            {
                // Keys are copied to a list because assigning through the indexer while
                // enumerating the same dictionary invalidates the enumerator. Only entries already
                // in the cache are refreshed, and one that fails to load keeps its previous value.
                var achievementArray = achievements.Keys.ToList();

                foreach (var achievement in achievementArray)
                {
                    var achieved = false;
                    uint unlockTime = 0;

                    try
                    {
                        GalaxyInstance.Stats().GetAchievement(achievement.name, ref achieved, ref unlockTime);
                        achievements[achievement] = achieved;
                    }
                    catch (GalaxyInstance.Error error)
                    {
                        Log.e("Can't get achievement = {0} for reason: {1}", achievement.name, error);
                    }
                }


                var statArray = stats.Keys.ToList ();

                foreach (var stat in statArray)
                {
                    try
                    {
                        stats[stat] = GalaxyInstance.Stats().GetStatInt(stat);
                    }
                    catch (GalaxyInstance.Error error)
                    {
                        Log.e("Can't get stat = {0} for reason: {1}", stat, error);
                    }
                }
            }
        }

        /// <summary>
        /// Bridges Galaxy's sign-in callbacks to the two actions set in Init; losing authorization
        /// is only logged.
        /// </summary>
        class AuthenticationListener : Galaxy.Api.GlobalAuthListener
        {
            public Action SuccessAction;
            public Action FailAction;

            public override void OnAuthSuccess()
            {
                Log.i("Sign in: successfully");
                SuccessAction.SafeInvoke();
            }

            public override void OnAuthFailure(FailureReason failureReason)
            {
                Log.e("Sign in: failed. " + failureReason);
                FailAction.SafeInvoke();
            }

            public override void OnAuthLost()
            {
                Log.e("Sign in: authorization lost");
            }
        }

        class UserStatsAndAchievementsStoreHandler : IStatsAndAchievementsStoreListener
        {
            public override void OnUserStatsAndAchievementsStoreSuccess()
            {
                Log.i("Stats and achievements: successfully stored");
            }

            public override void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason)
            {
                Log.e("Stats and achievements: store failed. {0}", failureReason);
            }
        }

        class UserStatsAndAchievementsRetrieveListener : IUserStatsAndAchievementsRetrieveListener
        {
            public Action SucessAction;

            public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason)
            {
                Log.e("Stats and achievements: retrieve fail. {0}", failureReason);
            }

            public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
            {
                Log.i("Stats and achievements: successfully retrieved");
                SucessAction.SafeInvoke();
            }
        }

        /// <summary>
        /// Forwards a received game invitation to the owning SDK's invite receiver, passing the
        /// sender's Galaxy id as a string.
        /// </summary>
        class RecieveInvitationListener : Galaxy.Api.IGameInvitationReceivedListener
        {
            public GoGSDK SDK;

            public override void OnGameInvitationReceived(GalaxyID userID, string connectionString)
            {
                if (SDK != null && SDK.InviteReciever != null)
                {
                    Log.i("Friend GogID: {0} ask you to connect with message {1}", userID.ToString(), connectionString);
                    SDK.InviteReciever.RecieveInvite(userID.ToString(), connectionString, false);
                }
            }
        }

        /// <summary>
        /// Only PlayerPrefs is updated; CachedLocalId keeps any value already read, so LocalId
        /// returns the new id only once the in-memory copy is empty, as on the next run.
        /// </summary>
        public void OnLinkedCustomID (string newId)
        {
            SaveLocalLastId (newId);
        }

        void SaveLocalLastId (string newId)
        {
            PlayerPrefs.SetString (GOG_Local_ID_Saved, newId);
            PlayerPrefs.Save ();
        }

        [InspectorDropdownName("GoG")]
        public class Creator : ISDKImplementationCreator
        {
            [SerializeField]
            private string ClientId;
            [SerializeField]
            private string ClientSecret;

            public string Name => "GoG";

            public bool SupportAddFriends => false;

            public bool SupportFriends => true;

            public bool SupportAchievements => true;

            /// <summary>
            /// Copies the serialized credentials into a new instance, and Init passes them to
            /// Galaxy.
            /// </summary>
            public ISDKImplementation GetSDK()
            {
                return new GoGSDK() { ClientId = ClientId, ClientSecret = ClientSecret };
            }

            public void OnValidate()
            {

            }
        }

        #endregion Interface Methods
    }
}
